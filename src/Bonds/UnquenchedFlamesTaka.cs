/*
 * Runs one timed part of a combo as an entity state. On entry it reads the flame count and blinks
 * Sasuke beside the target, and each fixed tick fires every beat whose time in the combo table has
 * passed: eye awakening, a flash flareAfter later, ignition, the ring of flame lashes and the
 * final burst. The black flames object is created at ignition and destroyed at the burst or on
 * exit, whichever comes first. Effects and sounds play everywhere, while blasts fire only with
 * authority, and entry and ticks do nothing when combo is null.
 */
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds
{
    // Unquenched flames combo: Sasuke blinks in beside the target and awakens his eyes; Amaterasu catches the target in
    // black flames that burn on through the partner's attack, a ring of flames lashes it one by one, and a final burst
    // clears them.
    public class UnquenchedFlamesTaka : KizunaPart
    {
        private static readonly Color rim = new Color(1.6f, 0.2f, 0.25f, 1f);
        private static readonly Color fill = new Color(0.15f, 0f, 0.02f, 0.4f);
        /// <summary>
        /// Seconds after the eye beat that the flash shows; also the fade time back to an empty
        /// full-body layer at ignition and on exit.
        /// </summary>
        private const float flareAfter = 0.3f;
        /// <summary>
        /// Uniform scale of the standing flames on all three axes.
        /// </summary>
        private const float flamesScale = 2.2f;

        /// <summary>
        /// Held so both Burst and OnExit can remove it; stays null when the prefab is missing.
        /// </summary>
        private GameObject flames;
        /// <summary>
        /// One-shot guard for the flash, whose time is eye + flareAfter rather than a key of its
        /// own in the table.
        /// </summary>
        private bool flared;
        private int flameCount, nextFlame;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;
            // The table value is rounded, so 5.6 gives 6 lashes; 0 or less fires none, since the
            // lash loop needs nextFlame < flameCount.
            flameCount = Mathf.RoundToInt(combo["flameCount"]);
            Afterimage.Spawn(gameObject, rim, fill, 0.45f);
            // Appear moves him to the spot Frame gives for the combo's side and negative stand
            // distance, and its result is used as his feet for the blink effect.
            Vector3 feet = Appear(Frame(combo["takaSide"], -combo["standDistance"], 0f));
            if (SasukeAssets.shunshinBurstEffect)
                EffectManager.SpawnEffect(SasukeAssets.shunshinBurstEffect,
                    new EffectData { origin = feet + Vector3.up, rotation = Quaternion.LookRotation(Vector3.down) }, false);
            Util.PlaySound(SasukeSounds.shunshin, gameObject);
            PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate", 0.45f, 0.03f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;
            Hold();
            Face(forward);
            if (Passed("eye"))
            {
                // The playback value spans from the eye beat to ignition plus 0.4 s; for eye 0.5
                // and ignite 1.2 that is 1.1, and the eyes stay lit for the rest of the combo.
                PlayCrossfade("FullBody, Override", "MangekyouAwaken", "Roll.playbackRate", combo["ignite"] - combo["eye"] + 0.4f, 0.08f);
                SharinganEyes.Mangekyou(gameObject, combo.duration - combo["eye"]);
                Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
            }
            // For eye at 0.5 s the flash shows at 0.8 s.
            if (!flared && fixedAge >= combo["eye"] + flareAfter)
            {
                flared = true;
                Transform pupils = FindModelChild("EyePoint");
                // The flash is parented to the eye point so it follows the head and is destroyed
                // after 1 s; it is skipped when the child or prefab is missing.
                if (pupils && SasukeAssets.mangekyouFlashPrefab)
                    Object.Destroy(Object.Instantiate(SasukeAssets.mangekyouFlashPrefab, pupils.position, pupils.rotation, pupils), 1f);
                Util.PlaySound(SasukeSounds.perfectDodge, gameObject);
            }
            if (Passed("ignite")) Ignite();
            // Flame k lashes at flames + k * flameInterval; the loop catches up if ticks lag.
            while (nextFlame < flameCount && fixedAge >= combo["flames"] + nextFlame * combo["flameInterval"]) Flame(nextFlame++);
            if (Passed("burst")) Burst();
        }

        // Amaterasu catches: the enton mark sets everything the blast reaches alight.
        private void Ignite()
        {
            if (TakaKizuna.blackFlamesPrefab)
            {
                // The flames are not parented, so they stay where the target point was at
                // ignition.
                flames = Object.Instantiate(TakaKizuna.blackFlamesPrefab, target + Vector3.up, Quaternion.identity);
                flames.transform.localScale = Vector3.one * flamesScale;
            }
            if (TakaKizuna.entonCatchEffect)
                EffectManager.SpawnEffect(TakaKizuna.entonCatchEffect, new EffectData { origin = target + Vector3.up, scale = 1.6f }, false);
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            PlayCrossfade("FullBody, Override", "BufferEmpty", flareAfter);
            PlayCrossfade("Gesture, Override", "AmaterasuHold", 0.15f);
            // Everything above runs on every client; only the authority fires the blast.
            if (!isAuthority) return;
            BlastAttack hit = FinalBlast(DamageTypeCombo.GenericSpecial);
            // The ignition hits for exactly the damage stat, once.
            hit.baseDamage = damageStat;
            hit.procCoefficient = 0.5f;
            KizunaMarks.Mark(hit, KizunaMarks.enton);
            hit.Fire();
        }

        // Flame k rises on the ring round the target, a turn / flameCount further on, and lashes everything near it.
        private void Flame(int k)
        {
            // With flameCount 4 the lashes rise at 0, 90, 180 and 270 degrees around the up axis,
            // flameRadius out from the target along the turned forward and 1 m up.
            Vector3 at = target + Vector3.up + Quaternion.AngleAxis(360f * k / flameCount, Vector3.up) * forward * combo["flameRadius"];
            // The Amaterasu ignite effect stands in when the catch effect is missing; with
            // neither, no effect spawns.
            GameObject marking = TakaKizuna.entonCatchEffect ? TakaKizuna.entonCatchEffect : SasukeAssets.amaterasuIgniteEffect;
            if (marking) EffectManager.SpawnEffect(marking, new EffectData { origin = at, scale = 1.2f }, false);
            // Only even lashes play the sound, so 5 lashes give it at k 0, 2 and 4.
            if (k % 2 == 0) Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            if (!isAuthority) return;
            BlastAttack lash = FinalBlast(DamageTypeCombo.GenericSpecial);
            lash.radius = combo["flameRadius"];
            lash.baseDamage = damageStat * combo["flameDamage"];
            lash.procCoefficient = 0.4f;
            KizunaMarks.Mark(lash, KizunaMarks.enton);
            lash.Fire();
        }

        // The final marked burst; the standing flames go with it.
        private void Burst()
        {
            // The flames go with the burst; OnExit checks again in case the state ends before the
            // burst.
            if (flames) Object.Destroy(flames);
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            if (isAuthority)
            {
                BlastAttack burn = FinalBlast(DamageTypeCombo.GenericSpecial);
                burn.baseForce = 1000f;
                KizunaMarks.Mark(burn, KizunaMarks.enton);
                // The burst carries both marks, enton and sharinganCrit.
                KizunaMarks.Mark(burn, KizunaMarks.sharinganCrit);
                burn.Fire();
            }
            // The ground effect is scaled to 0.6 of the combo radius while the shake reaches four
            // times it.
            if (SasukeAssets.amaterasuGroundEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect,
                    new EffectData { origin = target, rotation = Quaternion.identity, scale = combo.radius * 0.6f }, false);
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave { amplitude = 4f, frequency = 22f, cycleOffset = 0 },
                0.5f, combo.radius * 4f, true);
        }

        public override void OnExit()
        {
            // When the burst already destroyed the flames, Unity's null check skips this.
            if (flames) Object.Destroy(flames);
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            PlayCrossfade("FullBody, Override", "BufferEmpty", flareAfter);
            base.OnExit();
        }
    }
}
