using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds
{
    /// <summary>
    /// Taka's gift: an ally about to take a blow that leaves them near death is covered by the
    /// ribcage instead, and a sweep follows once it fades.
    /// </summary>
    public static class TakaGift
    {
        /// <summary>
        /// Ranges and radii are in world units, guard and cooldown in seconds. The threshold is a
        /// fraction of full combined health.
        /// </summary>
        public const float range = 40, threshold = 0.3f, guard = 2.5f, cooldown = 40, sweepCoefficient = 4, sweepRadius = 8;

        public static void Init()
        {
            On.RoR2.HealthComponent.TakeDamageProcess += (orig, self, damageInfo) =>
            {
                // The guard runs before orig so that a rejected flag is already set when the hit
                // is processed. Any exception is logged and swallowed, so the hit itself always
                // still goes through.
                try { if (NetworkServer.active && self && damageInfo != null) TryGuard(self, damageInfo); }
                catch (Exception e) { Log.Error("TakaGift: " + e); }
                orig(self, damageInfo);
            };
        }

        static void TryGuard(HealthComponent health, DamageInfo damageInfo)
        {
            var ally = health.body;
            // Rejected, non-positive and BypassBlock hits are never answered.
            if (!ally || damageInfo.rejected || damageInfo.damage <= 0 || (damageInfo.damageType.damageType & DamageType.BypassBlock) != 0) return;
            // Only a hit that would leave the ally at or below the threshold is answered.
            if (health.combinedHealth - damageInfo.damage > health.fullCombinedHealth * threshold) return;

            foreach (var taka in KizunaGifts.Givers("QuaneniaSasukeMangekyouBody"))
            {
                if (!KizunaGifts.Receives(taka, ally) || !KizunaKit.Within(taka, ally, range)) continue;
                // Once per cooldown — asking again sooner does nothing.
                if (!KizunaKit.Ready(ally, "TakaRibcage", "gift", cooldown)) return;

                // The hit is taken by the ribcage, which then shows around the ally.
                damageInfo.rejected = true;
                ally.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, guard);
                ally.AddTimedBuff(TakaKizuna.lentSusanooBuff, guard);
                KizunaGifts.Give(taka, ally, guard);
                if (SasukeAssets.susanooSoundEvent) EffectManager.SimpleSoundEffect(SasukeAssets.susanooSoundEvent.index, ally.corePosition, true);
                Log.Info($"[TakaGift] {ally.name}: the ribcage took a hit of {damageInfo.damage:0}");

                var guardian = taka;
                // The sweep lands 2.1 s later, while the 2.5 s guard is still running.
                Kizuna.Later(2.1f, () => Sweep(guardian, ally));
                return;
            }
        }

        static void Sweep(CharacterBody taka, CharacterBody ally)
        {
            // Either body may be gone by the time the delay ends.
            if (!taka || !KizunaKit.Alive(ally)) return;
            var forward = ally.characterDirection ? ally.characterDirection.forward : ally.transform.forward;
            BossVfx.Arm(ally.gameObject, forward, false, sweepRadius, 0, 0.4f);
            KizunaKit.Blast(taka, ally.corePosition, sweepRadius, sweepCoefficient, Vector3.zero, DamageType.Generic, 1, 1500);
        }
    }
}
