/*
 * Runs one character's part of a timed combo: OnEnter blinks him in behind and to the side of the
 * target, and FixedUpdate compares fixedAge with the combo's named timings to fire eye, flare,
 * ignite, burst, the staggered sphere flames and the final explosion. Burst sets a flag that opens
 * the sphere-flame loop, so those flames start only after the burst has run. Damage happens only
 * on the authority, while marks, sounds and poses run on every instance.
 */
using EntityStates;
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds
{
    // Enton shuriken combo: Sasuke blinks in behind the target's side and awakens his eyes, the partner's
    // shuriken catches fire, a sphere of flames bursts around the target with a damaging blast, and a final
    // explosion finishes it.
    public class EntonRasenShurikenTaka : KizunaPart
    {
        private static readonly Color rim = new Color(1.6f, 0.2f, 0.25f, 1f);
        private static readonly Color fill = new Color(0.15f, 0f, 0.02f, 0.4f);
        /// <summary>
        /// Eight flames spaced 0.12 s apart, so the last one appears 0.84 s after the burst time.
        /// </summary>
        private const int sphereFlames = 8;
        private const float sphereFlameInterval = 0.12f;
        private const float flareAfter = 0.3f;

        private bool flared, burst;
        private int sphereLit;
        /// <summary>
        /// Computed once in OnEnter and shared by the burst blast, the ground effect and the sphere
        /// flames.
        /// </summary>
        private float sphereRadius;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;
            // Example: combo radius 10 and sphereShare 0.6 give a 6-unit sphere.
            sphereRadius = combo.radius * combo["sphereShare"];
            Afterimage.Spawn(gameObject, rim, fill, 0.45f);
            // He stands back by standDistance plus takaBack, so he is further off than
            // standDistance alone.
            Vector3 feet = Appear(Frame(combo["takaSide"], -(combo["standDistance"] + combo["takaBack"]), 0f));
            // He arrives by shunshin rather than running up.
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
            if (Passed("eye")) Eye();
            // A one-time eye flash, flareAfter (0.3 s) after the eye time.
            if (!flared && fixedAge >= combo["eye"] + flareAfter) Flare();
            if (Passed("ignite")) Ignite();
            if (Passed("burst")) Burst();
            // Fires every overdue flame in one tick, and only after Burst has set the flag. Flame
            // n appears at burst + n × 0.12.
            while (burst && sphereLit < sphereFlames && fixedAge >= combo["burst"] + sphereLit * sphereFlameInterval)
                SphereFlame(sphereLit++);
            if (Passed("explode")) Explode();
        }

        private void Eye()
        {
            // The awaken pose lasts until a little past the ignite mark.
            PlayCrossfade("FullBody, Override", "MangekyouAwaken", "Roll.playbackRate",
                combo["ignite"] - combo["eye"] + 0.4f, 0.08f);
            // The eyes stay on from the eye time to the end of the combo.
            SharinganEyes.Mangekyou(gameObject, combo.duration - combo["eye"]);
            Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
        }

        private void Flare()
        {
            flared = true;
            Transform pupils = FindModelChild("EyePoint");
            if (pupils && SasukeAssets.mangekyouFlashPrefab)
                Object.Destroy(Object.Instantiate(SasukeAssets.mangekyouFlashPrefab, pupils.position, pupils.rotation, pupils), 1f);
            Util.PlaySound(SasukeSounds.perfectDodge, gameObject);
        }

        // The shuriken catches; the body switches to the hold gesture.
        private void Ignite()
        {
            Transform shuriken = Kizuna.Anchor(partner ? partner.gameObject : null, "RasenShuriken");
            // Without the shuriken anchor, the mark goes above the partner's core.
            Catch(shuriken ? shuriken.position : PartnerCore(target) + Vector3.up * 2f, 1.6f);
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            // The full-body layer fades out over the flare delay while the gesture layer takes
            // over the hold pose.
            PlayCrossfade("FullBody, Override", "BufferEmpty", flareAfter);
            PlayCrossfade("Gesture, Override", "AmaterasuHold", 0.15f);
        }

        private void Burst()
        {
            burst = true;
            if (SasukeAssets.amaterasuGroundEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect,
                    new EffectData { origin = target, rotation = Quaternion.identity, scale = sphereRadius * 0.8f }, false);
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            // A marked blast over the sphere's radius.
            if (isAuthority)
            {
                BlastAttack hit = FinalBlast(DamageTypeCombo.GenericSpecial);
                // Uses the sphere's radius instead of the radius FinalBlast sets, at base damage
                // and half proc.
                hit.radius = sphereRadius;
                hit.baseDamage = damageStat;
                hit.procCoefficient = 0.5f;
                KizunaMarks.Mark(hit, KizunaMarks.enton);
                hit.Fire();
            }
        }

        private void SphereFlame(int index)
        {
            Vector3 offset = Random.onUnitSphere;
            // Flipping and flattening y before normalising biases the direction: (0.6, -0.8, 0)
            // becomes (0.6, 0.64, 0), about (0.68, 0.73, 0) after normalising.
            offset.y = Mathf.Abs(offset.y) * 0.8f; // Upper half of the sphere only
            // Placed 55–95% of the sphere radius out from a centre one unit above the target.
            Catch(target + Vector3.up + offset.normalized * sphereRadius * Random.Range(0.55f, 0.95f), 2f);
            // The sound plays on flames 0, 3 and 6, so three of the eight flames have one.
            if (index % 3 == 0) Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
        }

        private void Explode()
        {
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            if (isAuthority)
            {
                // The final marked blast.
                BlastAttack burn = FinalBlast(DamageTypeCombo.GenericSpecial);
                burn.baseForce = 1200f;
                KizunaMarks.Mark(burn, KizunaMarks.enton);
                burn.Fire();
            }
            // The final mark scales with the combo radius: radius 10 gives scale 4.
            Catch(target + Vector3.up * 1.5f, combo.radius * 0.4f);
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            Util.PlaySound(SasukeSounds.susanooForm, gameObject);
            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave { amplitude = 4f, frequency = 22f, cycleOffset = 0 },
                0.5f, combo.radius * 4f, true);
        }

        // The Enton catch mark, with the amaterasu ignite effect as the fallback.
        private static void Catch(Vector3 at, float scale)
        {
            // Prefers the Enton catch effect and falls back to the amaterasu ignite effect; if
            // neither is loaded, nothing spawns.
            GameObject marking = TakaKizuna.entonCatchEffect ? TakaKizuna.entonCatchEffect : SasukeAssets.amaterasuIgniteEffect;
            if (marking)
                EffectManager.SpawnEffect(marking, new EffectData { origin = at, scale = scale }, false);
        }

        public override void OnExit()
        {
            // Clears both layers so an early exit doesn't leave the hold or awaken pose playing.
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            PlayCrossfade("FullBody, Override", "BufferEmpty", flareAfter);
            base.OnExit();
        }
    }
}
