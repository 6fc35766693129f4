/*
 * Plays Hawk's side of a black-flame combo. He teleports behind and beside the target, awakens his
 * eyes, lights flames at the partner's blade, then burns two angled cuts and a closing pillar on
 * the target. FixedUpdate compares fixedAge against marks in the combo table, and the cut array
 * and flared flag make their steps fire once. onBlade holds the blade flames from Ignite until the
 * stakes mark or OnExit destroys them. Blasts come only from the authority instance, effects play
 * on every instance, and Catch is the shared helper that spawns each flame burst.
 */
using RoR2;
using UnityEngine;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using KizunaMod;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds {
    // Hawk's part of Taka - Kagutsuchi's Blade. He ignites black flames on his partner's blade,
    // then burns two cuts and a closing pillar into the target.
    public class KagutsuchiBladeTaka : KizunaPart {
        /// <summary>
        /// Delay from the eye mark to the eye flare, and also the crossfade used to clear the
        /// full-body layer.
        /// </summary>
        private const float flareAfter = 0.3f;
        /// <summary>
        /// Number of flame bursts laid along each cut line.
        /// </summary>
        private const int cutFlames = 5;
        private const float pillarFlames = 4.5f;
        private const float pillarLifetime = 1f;

        /// <summary>
        /// Local scale given to the flames lit on the partner's blade.
        /// </summary>
        private static readonly Vector3 bladeFlames = new Vector3(0.9f, 4.4f, 0.9f);
        private static readonly Color rim = new Color(1.6f, 0.2f, 0.25f, 1f);
        private static readonly Color fill = new Color(0.15f, 0f, 0.02f, 0.4f);

        /// <summary>
        /// One flag per slash so each cut fires a single time.
        /// </summary>
        private readonly bool[] cut = new bool[2];
        private GameObject onBlade;
        private bool flared;

        public override void OnEnter() {
            base.OnEnter();
            if (combo == null) {
                return;
            }
            Afterimage.Spawn(gameObject, rim, fill, 0.45f);
            // he steps in behind and off to a side.
            Vector3 origin = Appear(Frame(combo["takaSide"], -(combo["standDistance"] + combo["takaBack"]), 0f));
            if (SasukeAssets.shunshinBurstEffect) {
                EffectManager.SpawnEffect(SasukeAssets.shunshinBurstEffect,
                    new EffectData { origin = origin + Vector3.up, rotation = Quaternion.LookRotation(Vector3.down) }, false);
            }
            Util.PlaySound(SasukeSounds.shunshin, gameObject);
            PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate", 0.45f, 0.03f);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (combo == null) {
                return;
            }
            Hold();
            Face(forward);
            if (Passed("eye")) {
                // The awaken clip runs from the eye mark to 0.4 past ignite, so it spans the
                // ignition.
                PlayCrossfade("FullBody, Override", "MangekyouAwaken", "Roll.playbackRate",
                    combo["ignite"] - combo["eye"] + 0.4f, 0.08f);
                // The eyes stay lit for the rest of the combo, that is duration minus the eye
                // mark.
                SharinganEyes.Mangekyou(gameObject, combo.duration - combo["eye"]);
                Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
            }
            // Fires once, flareAfter past the eye mark: an eye mark of 0.5 flares at 0.8.
            if (!flared && fixedAge >= combo["eye"] + flareAfter) {
                flared = true;
                Transform eye = FindModelChild("EyePoint");
                if (eye && SasukeAssets.mangekyouFlashPrefab) {
                    Destroy(Instantiate(SasukeAssets.mangekyouFlashPrefab, eye.position, eye.rotation, eye), 1f);
                }
                Util.PlaySound(SasukeSounds.perfectDodge, gameObject);
            }
            if (Passed("ignite")) {
                Ignite();
            }
            for (int i = 0; i < 2; i++) {
                // Each cut lags its slash mark by cutDelay; slash1 feeds cut 0 and slash2 feeds
                // cut 1.
                if (!cut[i] && fixedAge >= combo[i == 0 ? "slash1" : "slash2"] + combo["cutDelay"]) {
                    Cut(i);
                }
            }
            if (Passed("stakes")) {
                // The blade flames are removed here, and a larger catch burst goes 2 above the
                // target.
                if (onBlade) {
                    Destroy(onBlade);
                }
                Catch(target + Vector3.up * 2f, 3f);
                Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            }
            if (Passed("burst")) {
                Burst();
            }
        }

        // lights black flames on the partner's blade, or above the partner when the blade isn't there.
        private void Ignite() {
            // When there is no partner, null is passed to Kizuna.Anchor.
            Transform anchor = Kizuna.Anchor(partner ? partner.gameObject : null, "SusanooBlade");
            // Without the anchor the flames go 3 above PartnerCore, which is given Hawk's own core
            // position.
            Vector3 at = anchor ? anchor.position : PartnerCore(characterBody.corePosition) + Vector3.up * 3f;
            Catch(at, 2.4f);
            if (TakaKizuna.blackFlamesPrefab) {
                // Kept in onBlade so the stakes step or OnExit can destroy it, since it has no
                // timed lifetime.
                onBlade = Instantiate(TakaKizuna.blackFlamesPrefab, at, Quaternion.identity);
                onBlade.transform.localScale = bladeFlames;
            }
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            PlayCrossfade("FullBody, Override", "BufferEmpty", flareAfter);
            PlayCrossfade("Gesture, Override", "AmaterasuHold", 0.15f);
        }

        private void Cut(int i) {
            // The flag is set first so the cut never repeats.
            cut[i] = true;
            // Cut 0 leans left and cut 1 right, each tilted forward by 0.45 before normalizing.
            Vector3 lean = (right * (i == 0 ? -1f : 1f) + forward * 0.45f).normalized;
            for (int k = 0; k < cutFlames; k++) {
                // t spreads the flames evenly from -1 to 1: k = 0..4 gives -1, -0.5, 0, 0.5 and 1.
                // With cutRadius 4, the offsets along lean are -3.4, -1.7, 0, 1.7 and 3.4, each
                // passed through Kizuna.Ground and lifted 1.
                float t = (k - (cutFlames - 1) * 0.5f) / ((cutFlames - 1) * 0.5f);
                Catch(Kizuna.Ground(target + lean * (t * combo["cutRadius"] * 0.85f), 3f, 6f) + Vector3.up, 2.2f);
            }
            if (MangekyouContent.executionFlashEffect) {
                EffectManager.SpawnEffect(MangekyouContent.executionFlashEffect, new EffectData {
                    origin = target + Vector3.up * 1.1f, rotation = Quaternion.LookRotation(lean) },
                    false);
            }
            // Ground flames are laid only on the first cut.
            if (i == 0 && SasukeAssets.amaterasuGroundEffect) {
                EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect, new EffectData {
                    origin = target, rotation = Quaternion.identity, scale = combo["cutRadius"] * 0.7f },
                    false);
            }
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            // Non-authority instances stop after the visuals.
            if (!isAuthority) {
                return;
            }
            BlastAttack blast = FinalBlast(DamageTypeCombo.GenericSpecial);
            blast.radius = combo["cutRadius"];
            blast.baseDamage = damageStat * combo["flameDamage"];
            // The cuts give no knockback.
            blast.baseForce = 0f;
            KizunaMarks.Mark(blast, KizunaMarks.enton);
            KizunaMarks.Mark(blast, KizunaMarks.sharinganCrit);
            blast.Fire();
        }

        // the closing pillar of black flames on the target.
        private void Burst() {
            // Ends the AmaterasuHold gesture started in Ignite.
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            if (isAuthority) {
                BlastAttack pillars = FinalBlast(DamageTypeCombo.GenericSpecial);
                pillars.baseForce = 900f;
                KizunaMarks.Mark(pillars, KizunaMarks.enton);
                KizunaMarks.Mark(pillars, KizunaMarks.sharinganCrit);
                pillars.Fire();
            }
            if (TakaKizuna.blackFlamesPrefab) {
                // The pillar is a larger scaled copy of the flames prefab, destroyed after
                // pillarLifetime.
                GameObject gout = Instantiate(TakaKizuna.blackFlamesPrefab, target + Vector3.up * 2f, Quaternion.identity);
                gout.transform.localScale = new Vector3(2.7f, 7.2f, 2.7f);
                Destroy(gout, pillarLifetime);
            }
            Catch(target + Vector3.up * 1.5f, combo.radius * 0.35f);
            if (SasukeAssets.amaterasuGroundEffect) {
                EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect, new EffectData {
                    origin = target, rotation = Quaternion.identity, scale = combo.radius * 0.6f }, false);
            }
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            Util.PlaySound(SasukeSounds.susanooForm, gameObject);
        }

        // the catch effect, falling back to the amaterasu ignite effect.
        private static void Catch(Vector3 at, float scale) {
            // Prefers the enton catch effect; if neither effect exists, nothing spawns.
            GameObject effect = TakaKizuna.entonCatchEffect ? TakaKizuna.entonCatchEffect : SasukeAssets.amaterasuIgniteEffect;
            if (effect) {
                EffectManager.SpawnEffect(effect, new EffectData { origin = at, scale = scale }, false);
            }
        }

        public override void OnExit() {
            // Covers exits before the stakes mark, when the blade flames still exist.
            if (onBlade) {
                Destroy(onBlade);
            }
            // Both layers are cleared in case the state ends mid-gesture.
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            PlayCrossfade("FullBody, Override", "BufferEmpty", flareAfter);
            base.OnExit();
        }
    }
}
