using System;
using RoR2;

namespace SasukeMangekyouMod.Modules
{
    // His igniting hits burn for the hit's full damage, in place of the game's ignite.
    public static class FullIgnite
    {
        static Func<CharacterBody, bool> isHim;

        public static void Init(Func<CharacterBody, bool> who)
        {
            isHim = who;
            On.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess;
        }

        static void TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            orig(self, damageInfo);
            CharacterBody attacker = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            if (damageInfo.rejected || !self.alive || (damageInfo.damageType.damageType & DamageType.IgniteOnHit) == 0 || !attacker || !isHim(attacker)) return;
            // Taken off the hit, so the on-hit ignite that follows does not burn it a second time.
            damageInfo.damageType.damageType &= ~DamageType.IgniteOnHit;
            InflictDotInfo burn = new InflictDotInfo
            {
                victimObject = self.gameObject,
                attackerObject = damageInfo.attacker,
                dotIndex = DotController.DotIndex.Burn,
                totalDamage = damageInfo.damage,
                damageMultiplier = 1f
            };
            DotController.InflictDot(ref burn);
        }
    }
}
