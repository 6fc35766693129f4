using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds
{
    // Team Seven fuma combo: Sasuke blinks in beside the target, awakens his eyes and hurls the fuma shuriken; the shadow
    // shuriken splits from it and the two cut through the target again and again, then he blinks in front of it and
    // drives a Chidori into it for the final blast.
    public class TeamSevenFumaTaka : KizunaPart
    {
        private static readonly Color rim = new Color(0.4f, 0.8f, 1.8f, 1f);
        private static readonly Color fill = new Color(0.02f, 0.06f, 0.18f, 0.4f);
        private const float chidoriReach = 1.5f;   // how far before the target he lands the Chidori

        private int hitCount, nextHit;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;
            hitCount = Mathf.RoundToInt(combo["hitCount"]);
            Afterimage.Spawn(gameObject, rim, fill, 0.45f);
            ShunshinBurst(Appear(Frame(combo["takaSide"], -combo["standDistance"], 0f)));
            PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate", 0.45f, 0.03f);
        }

        private void ShunshinBurst(Vector3 feet)
        {
            if (SasukeAssets.shunshinBurstEffect)
                EffectManager.SpawnEffect(SasukeAssets.shunshinBurstEffect,
                    new EffectData { origin = feet + Vector3.up, rotation = Quaternion.LookRotation(Vector3.down) }, false);
            Util.PlaySound(SasukeSounds.shunshin, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;
            Hold();
            Face(forward);
            if (Passed("eye"))
            {
                SharinganEyes.Mangekyou(gameObject, combo.duration - combo["eye"]);
                Util.PlaySound(SasukeSounds.perfectDodge, gameObject);
            }
            if (Passed("throw"))
            {
                PlayAnimation("Gesture, Override", "Amaterasu", "ThrowBomb.playbackRate", 0.65f);
                Util.PlaySound(SasukeSounds.kusanagiSwing, gameObject);
            }
            if (Passed("split"))
            {
                // The shadow shuriken leaves the fuma's shadow over the partner.
                if (SasukeAssets.hitSparkEffect)
                    EffectManager.SpawnEffect(SasukeAssets.hitSparkEffect, new EffectData { origin = PartnerCore(target + Vector3.up * 2f), scale = 2f }, false);
                Util.PlaySound(SasukeSounds.kusanagiSwing, gameObject);
            }
            // Hit k lands at hits + k * hitInterval; the loop catches up if ticks lag.
            while (nextHit < hitCount && fixedAge >= combo["hits"] + nextHit * combo["hitInterval"]) Hit(nextHit++);
            if (Passed("burst")) Burst();
        }

        // The two shurikens cut through the target, each pass from a quarter turn further round.
        private void Hit(int k)
        {
            Vector3 from = target + Vector3.up + Quaternion.AngleAxis(90f * k, Vector3.up) * forward * combo["fumaRadius"];
            if (SasukeAssets.hitSparkEffect)
                EffectManager.SpawnEffect(SasukeAssets.hitSparkEffect, new EffectData { origin = (from + target + Vector3.up) * 0.5f, scale = 1.5f }, false);
            Util.PlaySound(SasukeSounds.kusanagiHit, gameObject);
            if (!isAuthority) return;
            BlastAttack hit = FinalBlast(DamageTypeCombo.GenericSpecial);
            hit.radius = combo["hitRadius"];
            hit.baseDamage = damageStat * combo["hitDamage"];
            hit.procCoefficient = 0.5f;
            KizunaMarks.Mark(hit, KizunaMarks.sharinganCrit);
            hit.Fire();
        }

        // He blinks in front of the target and the Chidori goes in: a stunning blast over the combo radius and a shake
        // four times as wide.
        private void Burst()
        {
            Afterimage.Spawn(gameObject, rim, fill, 0.4f);
            ShunshinBurst(Appear(Frame(0f, -chidoriReach, 0f)));
            PlayCrossfade("FullBody, Override", "ChidoriHit", "Roll.playbackRate", 1f, 0.04f);
            if (isAuthority)
            {
                DamageTypeCombo type = DamageTypeCombo.GenericSpecial;
                type.damageType |= DamageType.Stun1s;
                BlastAttack blast = FinalBlast(type);
                blast.baseForce = 1200f;
                KizunaMarks.Mark(blast, KizunaMarks.sharinganCrit);
                blast.Fire();
            }
            if (SasukeAssets.lightningBurstEffect)
                EffectManager.SpawnEffect(SasukeAssets.lightningBurstEffect, new EffectData { origin = target + Vector3.up, scale = combo.radius * 0.5f }, false);
            Util.PlaySound(SasukeSounds.chidoriBlast, gameObject);
            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave { amplitude = 4f, frequency = 26f, cycleOffset = 0 },
                0.5f, combo.radius * 4f, true);
        }

        public override void OnExit()
        {
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.3f);
            base.OnExit();
        }
    }
}
