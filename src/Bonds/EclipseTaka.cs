using System.Collections.Generic;
using EntityStates;
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds
{
    // Eclipse combo: Sasuke blinks in beside the target and awakens his eyes. Black flames catch on the partner's
    // nine orbs around the target with a damaging ring blast, a ground flash follows once the ring closes, a
    // flame sun appears above the target, and a final blast clears the flames.
    public class EclipseTaka : KizunaPart
    {
        private static readonly Color rim = new Color(1.6f, 0.2f, 0.25f, 1f);
        private static readonly Color fill = new Color(0.15f, 0f, 0.02f, 0.4f);
        private const float flareAfter = 0.3f;
        // Flame scale on each orb and for the sun.
        private const float orbFlames = 1.1f;
        private const float sunFlames = 3.6f;

        private readonly List<GameObject> flames = new List<GameObject>();
        private GameObject sun;
        private bool flared;
        private bool grounded;
        /// <summary>
        /// Recomputed each read, so it follows the current target position.
        /// </summary>
        private Vector3 Sun => target + Vector3.up * combo["sunHeight"];

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;
            Afterimage.Spawn(gameObject, rim, fill, 0.45f);
            Vector3 feet = Appear(Frame(combo["standSide"], -combo["standDistance"], 0f));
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
                // The awaken pose is held until 0.4 s past the ignite mark.
                PlayCrossfade("FullBody, Override", "MangekyouAwaken", "Roll.playbackRate", combo["ignite"] - combo["eye"] + 0.4f, 0.08f);
                SharinganEyes.Mangekyou(gameObject, combo.duration - combo["eye"]);
                Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
            }
            // A one-time check on a bool, so the flare fires once even if ticks skip past the
            // exact time.
            if (!flared && fixedAge >= combo["eye"] + flareAfter) Flare();
            if (Passed("ignite")) Ignite();
            // Half a second after the ring closes, done once.
            if (!grounded && fixedAge >= combo["close"] + 0.5f)
            {
                // A ground flash once the ring has closed.
                grounded = true;
                if (SasukeAssets.amaterasuGroundEffect)
                    EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect,
                        new EffectData { origin = target, rotation = Quaternion.identity, scale = combo["ringRadius"] * 0.6f }, false);
            }
            if (Passed("dark")) Dark();
            if (Passed("burst")) Burst();
        }

        private void Flare()
        {
            flared = true;
            Transform pupils = FindModelChild("EyePoint");
            if (pupils && SasukeAssets.mangekyouFlashPrefab)
                Object.Destroy(Object.Instantiate(SasukeAssets.mangekyouFlashPrefab, pupils.position, pupils.rotation, pupils), 1f);
            Util.PlaySound(SasukeSounds.perfectDodge, gameObject);
        }

        // The nine orbs catch: a mark at each, flames parented to each orb that has an anchor, then one ring blast.
        private void Ignite()
        {
            GameObject enemy = partner ? partner.gameObject : null;
            // The orbs are numbered Orb0 to Orb8.
            for (int k = 0; k < 9; k++)
            {
                Transform orb = Kizuna.Anchor(enemy, "Orb" + k);
                // Orbs missing an anchor still get a mark at their computed ring position, but no
                // flames.
                Catch(orb ? orb.position : KizunaCombos.EclipseOrb(combo, target, forward, k, -1f), 1.4f);
                if (orb && TakaKizuna.blackFlamesPrefab)
                {
                    // Parented to the orb; the scale is divided by the orb's own scale.
                    GameObject burn = Object.Instantiate(TakaKizuna.blackFlamesPrefab, orb);
                    burn.transform.localPosition = Vector3.zero;
                    burn.transform.localRotation = Quaternion.identity;
                    // Scaled by the orb's world scale so each flame appears 1.1 in world units.
                    burn.transform.localScale = Vector3.one * orbFlames / Mathf.Max(0.001f, orb.lossyScale.x);
                    flames.Add(burn);
                }
            }
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            PlayCrossfade("FullBody, Override", "BufferEmpty", flareAfter);
            PlayCrossfade("Gesture, Override", "AmaterasuHold", 0.15f);
            if (!isAuthority) return;
            BlastAttack hit = FinalBlast(DamageTypeCombo.GenericSpecial);
            // With ringRadius 10 the blast reaches 12.
            hit.radius = combo["ringRadius"] + 2f; // the orbs count as hit at their scaled size
            hit.baseDamage = damageStat;
            hit.procCoefficient = 0.5f;
            KizunaMarks.Mark(hit, KizunaMarks.enton);
            hit.Fire();
        }

        // The sun above the target: free-standing flames and a catch mark.
        private void Dark()
        {
            if (TakaKizuna.blackFlamesPrefab)
            {
                // The sun is free-standing, not parented, so it stays fixed above where the target
                // was.
                sun = Object.Instantiate(TakaKizuna.blackFlamesPrefab, Sun, Quaternion.identity);
                sun.transform.localScale = Vector3.one * sunFlames;
            }
            Catch(Sun, 3.2f);
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
        }

        // The final blast: the flames are cleared and the effects scale with the combo radius.
        private void Burst()
        {
            // Flames are cleared before the blast so the final burst replaces them.
            ClearFlames();
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            if (isAuthority)
            {
                BlastAttack burn = FinalBlast(DamageTypeCombo.GenericSpecial);
                burn.baseForce = 1000f;
                KizunaMarks.Mark(burn, KizunaMarks.enton);
                KizunaMarks.Mark(burn, KizunaMarks.sharinganCrit);
                burn.Fire();
            }
            Catch(Sun, combo.radius * 0.4f);
            if (SasukeAssets.amaterasuGroundEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect,
                    new EffectData { origin = target, rotation = Quaternion.identity, scale = combo.radius * 0.6f }, false);
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
        }

        private static void Catch(Vector3 at, float scale)
        {
            // The Enton catch effect is preferred, with the amaterasu ignite effect as the
            // fallback; if neither exists nothing spawns.
            GameObject marking = TakaKizuna.entonCatchEffect ? TakaKizuna.entonCatchEffect : SasukeAssets.amaterasuIgniteEffect;
            if (marking)
                EffectManager.SpawnEffect(marking, new EffectData { origin = at, scale = scale }, false);
        }

        private void ClearFlames()
        {
            // Entries may already be destroyed with their orbs, so each is checked before Destroy.
            foreach (GameObject burn in flames)
                if (burn) Object.Destroy(burn);
            flames.Clear();
            if (sun) Object.Destroy(sun);
            sun = null;
        }

        public override void OnExit()
        {
            // Clearing here covers an exit before Burst, so no orb or sun flames outlive the
            // state.
            ClearFlames();
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            PlayCrossfade("FullBody, Override", "BufferEmpty", flareAfter);
            base.OnExit();
        }
    }
}
