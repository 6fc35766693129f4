/*
 * Plays Hawk's side of a cross-cut combo, with every timing and size read by key from the combo
 * table and checked against fixedAge each tick. OnEnter places him behind the target. FixedUpdate
 * then walks the timeline: odd-numbered dash cuts, the move to the end spot, the sheathe, the
 * visual cross and the final burst, each firing as its mark passes. The facing field keeps the
 * direction set by the last teleport, and every tick re-applies it. Damage is fired only where
 * isAuthority holds, while effects and sounds play on every instance.
 */
using RoR2;
using UnityEngine;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using KizunaMod;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds {
    // Hawk's part of Taka - Cross Cut.
    public class HawkCrossCutTaka : KizunaPart {
        /// <summary>
        /// Crossfade length for the entry clip and for each cut clip.
        /// </summary>
        private const float cutClipDuration = 0.45f;
        /// <summary>
        /// ToEnd fires this many seconds before the sheathe mark, so he is already in place when
        /// the sheathe clip starts.
        /// </summary>
        private const float toEndBefore = 0.15f;

        private static readonly Color rim = new Color(1.8f, 0.2f, 0.25f, 1f);
        private static readonly Color fill = new Color(0.18f, 0f, 0.02f, 0.4f);
        /// <summary>
        /// Cut k picks clip (k / 2) % 4, so k = 1, 3, 5 and 7 give the four clips in order and k =
        /// 9 wraps back to the first.
        /// </summary>
        private static readonly string[] cutClips = { "Kusanagi2", "ExecutionSlash", "Awakened3", "Awakened4" };

        /// <summary>
        /// Starts at 1 and steps by 2, so only odd cut indices are ever handled here.
        /// </summary>
        private int nextCut = 1;
        /// <summary>
        /// Set by OnEnter, Cut and ToEnd, and re-applied every tick so he keeps looking the way the
        /// last move set.
        /// </summary>
        private Vector3 facing;
        /// <summary>
        /// Guards ToEnd so it runs once.
        /// </summary>
        private bool atEnd;

        public override void OnEnter() {
            base.OnEnter();
            // Without a combo table nothing is placed, and FixedUpdate bails out the same way.
            if (combo == null) {
                return;
            }
            Afterimage.Spawn(gameObject, rim, fill, cutClipDuration);
            Vector3 start = Appear(Frame(combo["backOffset"], -combo["startBefore"], 0f));
            facing = right;
            Face(facing);
            if (SasukeAssets.shunshinBurstEffect) {
                EffectManager.SpawnEffect(SasukeAssets.shunshinBurstEffect,
                    new EffectData { origin = start + Vector3.up, rotation = Quaternion.LookRotation(Vector3.down) }, false);
            }
            Util.PlaySound(SasukeSounds.shunshin, gameObject);
            PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate", cutClipDuration, 0.03f);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (combo == null) {
                return;
            }
            Hold();
            Face(facing);
            if (Passed("flashB")) {
                Glint();
            }
            int count = Mathf.RoundToInt(combo["cutCount"]);
            // A while rather than an if, so several cuts that fall due in one tick all fire.
            // Example: cutCount 6, cuts 0.5 and cutInterval 0.1 give cuts 1, 3 and 5 at 0.6, 0.8
            // and 1.0; 7 is not below 6, so the loop stops.
            while (nextCut < count && fixedAge >= combo["cuts"] + nextCut * combo["cutInterval"]) {
                Cut(nextCut);
                nextCut += 2;
            }
            if (!atEnd && fixedAge >= combo["sheathe"] - toEndBefore) {
                ToEnd();
            }
            if (Passed("sheathe")) {
                PlayCrossfade("FullBody, Override", "KizunaSheathe", "Roll.playbackRate", 0.55f, 0.05f);
                Util.PlaySound(MangekyouSounds.executionBlink, gameObject);
            }
            if (Passed("cross")) {
                Cross();
            }
            if (Passed("burst")) {
                Burst();
            }
        }

        private void Glint() {
            SharinganEyes.Mangekyou(gameObject, 0.6f);
            Transform eye = FindModelChild("EyePoint");
            if (eye && SasukeAssets.sharinganFlashPrefab) {
                Destroy(Instantiate(SasukeAssets.sharinganFlashPrefab, eye.position, eye.rotation, eye), 1f);
            }
            Util.PlaySound(SasukeSounds.perfectDodge, gameObject);
        }

        // one cut on one side.
        private void Cut(int k) {
            // Captured before Appear moves him, so end - from is the path of this dash.
            Vector3 from = characterBody.footPosition;
            Vector3 end = KizunaCombos.HawkCutEnd(combo, target, forward, k);
            Afterimage.Spawn(gameObject, rim, fill, 0.5f);
            Appear(end);
            // The new facing follows the dash, built by Kizuna.Level from that path and forward.
            facing = Kizuna.Level(end - from, forward);
            Face(facing);
            PlayCrossfade("FullBody, Override", cutClips[(k / 2) % cutClips.Length], "Roll.playbackRate", cutClipDuration, 0.03f);
            Util.PlaySound(MangekyouSounds.executionCut, gameObject);
            // The flash sits at the dash midpoint, 1.1 up, and is aimed along the new facing.
            if (MangekyouContent.executionFlashEffect) {
                EffectManager.SpawnEffect(MangekyouContent.executionFlashEffect,
                    new EffectData { origin = (from + end) * 0.5f + Vector3.up * 1.1f, rotation = Quaternion.LookRotation(facing) }, false);
            }
            // Only the authority instance deals the hit, sized by cutReach and scaled by
            // cutDamage.
            if (isAuthority) {
                BlastAttack blast = FinalBlast(DamageTypeCombo.GenericSpecial);
                blast.radius = combo["cutReach"];
                blast.baseDamage = damageStat * combo["cutDamage"];
                blast.baseForce = 300f;
                KizunaMarks.Mark(blast, KizunaMarks.sharinganCrit);
                blast.Fire();
            }
        }

        private void ToEnd() {
            atEnd = true;
            Afterimage.Spawn(gameObject, rim, fill, 0.4f);
            Appear(Frame(combo["endSide"], -combo["endBefore"], 0f));
            // He ends facing opposite to forward.
            facing = -forward;
            Face(facing);
            PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate", 0.3f, 0.03f);
        }

        // the two crossing sweeps through the target.
        private void Cross() {
            float length = combo["cutRadius"];
            // Two diagonals, forward plus and minus right, normalized so the spacing is exact.
            // Each gets flashes at minus half, zero and plus half cutRadius from the target:
            // cutRadius 4 puts them 2 units either side, six flashes in all. No damage is dealt
            // here.
            foreach (Vector3 line in new[] { (forward + right).normalized, (forward - right).normalized }) {
                for (int k = -1; k <= 1; k++) {
                    Vector3 point = target + line * (length * 0.5f * k) + Vector3.up;
                    if (MangekyouContent.executionFlashEffect) {
                        EffectManager.SpawnEffect(MangekyouContent.executionFlashEffect,
                            new EffectData { origin = point, rotation = Quaternion.LookRotation(line) }, false);
                    }
                }
            }
            Util.PlaySound(MangekyouSounds.finisherSlash, gameObject);
        }

        private void Burst() {
            if (isAuthority) {
                DamageTypeCombo damageType = DamageTypeCombo.GenericSpecial;
                // Stun1s is OR'd onto the special damage type so the burst also stuns.
                damageType.damageType |= DamageType.Stun1s;
                // Radius and damage stay as FinalBlast returns them; only force and marks change.
                BlastAttack burst = FinalBlast(damageType);
                burst.baseForce = 800f;
                KizunaMarks.Mark(burst, KizunaMarks.longStun);
                KizunaMarks.Mark(burst, KizunaMarks.sharinganCrit);
                burst.Fire();
            }
            Vector3 at = target + Vector3.up;
            if (SasukeAssets.lightningBurstEffect) {
                EffectManager.SpawnEffect(SasukeAssets.lightningBurstEffect,
                    new EffectData { origin = at, scale = combo.radius * 0.4f }, false);
            }
            if (SasukeAssets.counterFlashEffect) {
                EffectManager.SpawnEffect(SasukeAssets.counterFlashEffect, new EffectData { origin = at }, false);
            }
            if (MangekyouContent.waveEffect) {
                EffectManager.SpawnEffect(MangekyouContent.waveEffect,
                    new EffectData { origin = target, scale = combo.radius }, false);
            }
            Util.PlaySound(SasukeSounds.chidoriBlast, gameObject);
            // The shake reaches four times the combo radius and lasts half a second.
            ShakeEmitter.CreateSimpleShakeEmitter(target,
                new Wave { amplitude = 4f, frequency = 26f, cycleOffset = 0f }, 0.5f, combo.radius * 4f, true);
        }

        public override void OnExit() {
            // Clears the full-body layer before the base exit.
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.3f);
            base.OnExit();
        }
    }
}
