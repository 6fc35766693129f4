/*
 * Provides a static helper that fires one area hit and its effects at a point. Damage is
 * coefficient × damageStat with no falloff, typed as secondary plus a one-second stun, and never
 * hits the attacker. The burst effect is scaled to the radius and the camera shake reaches three
 * radii; for example, radius 5 shakes out to 15 units.
 */
using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    internal static class ChidoriBlast
    {
        public static void Fire(GameObject attacker, TeamIndex team, float damageStat, bool crit, Vector3 position, float coefficient, float radius)
        {
            new BlastAttack
            {
                attacker = attacker,
                inflictor = attacker,
                teamIndex = team,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = position,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = coefficient * damageStat,
                baseForce = 500f,
                crit = crit,
                damageType = DamageTypeCombo.GenericSecondary | DamageType.Stun1s,
                procCoefficient = 1f
            }.Fire();
            EffectManager.SpawnEffect(SasukeAssets.lightningBurstEffect, new EffectData
            {
                origin = position,
                scale = radius
            }, true);
            EffectManager.SimpleSoundEffect(SasukeAssets.chidoriBlastSoundEvent.index, position, true);
            ShakeEmitter.CreateSimpleShakeEmitter(position, new Wave
            {
                amplitude = 2.5f,
                frequency = 25f,
                cycleOffset = 0f
            }, 0.3f, radius * 3f, true);
        }
    }
}
