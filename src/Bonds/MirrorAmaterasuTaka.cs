/*
 * Stages a bond part in which mirrors appear one by one around the target. Each mirror then looses
 * a stream of black flames that travels into Heart, a point sphereHeight above target, where a
 * sphere swells and bursts. FixedUpdate runs the timeline from combo keys, and the reflected and
 * loosed counters plus each Stream's landed flag keep every mirror, beam and landing to one time.
 * Update moves the live flames and grows the sphere each frame. Stream damage and the burst fire
 * on the authority only, and OnExit destroys whatever flames or sphere remain.
 */
using System.Collections.Generic;
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds
{
    public class MirrorAmaterasuTaka : KizunaPart
    {
        const float flareAfter = 0.3f;        // eye name to kindling, whoever starts
        const int streamFlames = 5;
        const float streamSize = 0.8f;        // each flame in the stream
        const float sphereFrom = 1f;          // sphere scale when it appears, and when full
        const float sphereTo = 3.4f;

        static readonly Color rim = new Color(1.6f, 0.2f, 0.25f, 1f);
        static readonly Color fill = new Color(0.15f, 0f, 0.02f, 0.4f);

        /// <summary>
        /// Every loosed beam stays in this list until OnExit. Landed ones are skipped by Update and
        /// by the landing check.
        /// </summary>
        readonly List<Stream> streams = new List<Stream>();
        GameObject sphere;
        bool flared;
        /// <summary>
        /// Number of mirrors shown so far, which is also the index of the next one.
        /// </summary>
        int reflected;
        /// <summary>
        /// Number of beams loosed so far, which is also the index of the next beam.
        /// </summary>
        int loosed;

        /// <summary>
        /// Read fresh from target on each use, so streams, landings and the sphere follow target as
        /// it is at that moment.
        /// </summary>
        Vector3 Heart => target + Vector3.up * combo["sphereHeight"];

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;

            Afterimage.Spawn(gameObject, rim, fill, 0.45f);

            Vector3 at = Appear(Frame(combo["takaSide"], -combo["standDistance"]));

            if (SasukeAssets.shunshinBurstEffect)
                EffectManager.SpawnEffect(SasukeAssets.shunshinBurstEffect, new EffectData
                {
                    origin = at + Vector3.up,
                    rotation = Quaternion.LookRotation(Vector3.down)
                }, false);
            Util.PlaySound(SasukeSounds.shunshin, gameObject);

            PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate", 0.45f, 0.03f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;

            Hold();
            // Turns toward the target from the feet every tick.
            Face(target - characterBody.footPosition);

            // kindling and Eye name
            if (Passed("eye"))
            {
                // The awaken clip spans from eye to flareAfter past beams.
                PlayCrossfade("FullBody, Override", "MangekyouAwaken", "Roll.playbackRate", combo["beams"] - combo["eye"] + flareAfter, 0.08f);
                SharinganEyes.Mangekyou(gameObject, combo.duration - combo["eye"]);   // through the turn to Heart
                Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
            }
            if (!flared && fixedAge >= combo["eye"] + flareAfter) Flare();

            // Both loops below pass the current index through post-increment, and being while
            // loops they catch up if a tick skips several due times. Mirror i shows at reflect +
            // reflectGap × i; reflect 1 and gap 0.1 put mirror 3 at 1.3.
            int count = KizunaCombos.AmaterasuMirrorCount(combo);

            // the mirrors appear one by one, then each looses its beam
            while (reflected < count && fixedAge >= combo["reflect"] + combo["reflectGap"] * reflected) Reflect(reflected++);

            while (loosed < count && fixedAge >= KizunaCombos.AmaterasuBeam(combo, loosed)) Loose(loosed++);

            // A stream lands beamTime after the fixedAge recorded when it was loosed.
            foreach (Stream stream in streams)
                if (!stream.landed && fixedAge >= stream.start + combo["beamTime"]) Land(stream);

            if (Passed("sphere")) Sphere();
            if (Passed("burst")) Burst();
        }

        void Flare()
        {
            flared = true;

            Transform eye = FindModelChild("EyePoint");
            if (eye && SasukeAssets.mangekyouFlashPrefab)
                Destroy(Instantiate(SasukeAssets.mangekyouFlashPrefab, eye.position, eye.rotation, eye), 1f);
            Util.PlaySound(SasukeSounds.perfectDodge, gameObject);
        }

        void Reflect(int i)
        {
            // Without the effect, nothing shows, but the caller has already advanced reflected.
            if (!MangekyouForm.MangekyouContent.genjutsuBurstEffect) return;

            EffectManager.SpawnEffect(MangekyouForm.MangekyouContent.genjutsuBurstEffect, new EffectData
            {
                origin = KizunaCombos.AmaterasuMirror(combo, target, forward, i),
                scale = 1.4f
            }, false);

            // Sound plays on mirrors 0, 4, 8 and so on.
            if (i % 4 == 0) Util.PlaySound(SasukeSounds.perfectDodge, gameObject);
        }

        void Loose(int i)
        {
            // The first beam alone switches the full body to clear and the gesture layer to
            // AmaterasuHold.
            if (i == 0)
            {
                PlayCrossfade("FullBody, Override", "BufferEmpty", flareAfter);         // a clear face from here
                PlayCrossfade("Gesture, Override", "AmaterasuHold", 0.15f);             // hands open, fanned in Heart
                Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            }

            // start records fixedAge at loose; Land and Update both measure the beam's travel from
            // it.
            Stream stream = new Stream { from = KizunaCombos.AmaterasuMirror(combo, target, forward, i), start = fixedAge, flames = new GameObject[streamFlames] };

            if (TakaKizuna.blackFlamesPrefab)
                for (int k = 0; k < streamFlames; k++)
                {
                    GameObject flame = Instantiate(TakaKizuna.blackFlamesPrefab, stream.from, Quaternion.identity);
                    // Each later flame is 12% of the base smaller: 0.8 for the first, down to 0.8
                    // × 0.52 ≈ 0.42 for the fifth.
                    flame.transform.localScale = Vector3.one * streamSize * (1f - 0.12f * k);
                    flame.SetActive(true);
                    stream.flames[k] = flame;
                }

            streams.Add(stream);
        }

        void Land(Stream stream)
        {
            // Flagged first so Update stops moving these flames and this landing never repeats.
            stream.landed = true;

            // The flames are removed, and one catch spawns 1.2 from Heart on the mirror's side.
            foreach (GameObject flame in stream.flames)
                if (flame) Destroy(flame);

            // each stream lands as one catch, just short of Heart
            Catch(Heart + (stream.from - Heart).normalized * 1.2f, 1.1f);

            if (!isAuthority) return;
            BlastAttack blast = FinalBlast(DamageTypeCombo.GenericSpecial);
            blast.radius = combo["beamRadius"];                 // its own smaller catch
            blast.baseDamage = damageStat * combo["beamDamage"];
            blast.baseForce = 0f;
            // Each stream hits with beamRadius and beamDamage, no force, and proc coefficient 0.4.
            blast.procCoefficient = 0.4f;

            KizunaMarks.Mark(blast, KizunaMarks.enton);
            blast.Fire();
        }

        void Sphere()
        {
            // the sphere's black-fire look starts small at Heart and swells
            if (TakaKizuna.blackFlamesPrefab)
            {
                // The sphere starts at sphereFrom; Update grows it each frame.
                sphere = Instantiate(TakaKizuna.blackFlamesPrefab, Heart, Quaternion.identity);
                sphere.transform.localScale = Vector3.one * sphereFrom;
                sphere.SetActive(true);
            }

            Catch(Heart, 2.4f);
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
        }

        void Burst()
        {
            // Cleared after Destroy so Update no longer scales it.
            if (sphere) Destroy(sphere);
            sphere = null;

            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);

            if (isAuthority)
            {
                BlastAttack blast = FinalBlast(DamageTypeCombo.GenericSpecial);
                blast.baseForce = 1000f;

                KizunaMarks.Mark(blast, KizunaMarks.enton);
                KizunaMarks.Mark(blast, KizunaMarks.sharinganCrit);
                blast.Fire();
            }

            Catch(Heart, combo.radius * 0.4f);

            if (SasukeAssets.amaterasuGroundEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect, new EffectData
                {
                    origin = target,
                    rotation = Quaternion.identity,
                    scale = combo.radius * 0.55f
                }, false);

            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);

            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave
            {
                amplitude = 4.5f,
                frequency = 22f,
                cycleOffset = 0f
            }, 0.5f, combo.radius * 4f, true);
        }

        // each landed flame's little bling
        static void Catch(Vector3 at, float scale)
        {
            GameObject prefab = TakaKizuna.entonCatchEffect ? TakaKizuna.entonCatchEffect : SasukeAssets.amaterasuIgniteEffect;
            if (prefab)
                EffectManager.SpawnEffect(prefab, new EffectData { origin = at, scale = scale }, false);
        }

        public override void Update()
        {
            base.Update();
            if (combo == null) return;

            // Travel time of each stream, used as the span for its lerp.
            float span = combo["beamTime"];

            // each stream runs from its mirror to Heart; the flames follow where Heart stands now
            foreach (Stream stream in streams)
            {
                if (stream.landed) continue;

                for (int k = 0; k < stream.flames.Length; k++)
                {
                    GameObject flame = stream.flames[k];
                    if (!flame) continue;

                    // each flame a little behind the last, so it reads as a stream
                    float t = Mathf.Clamp01((age - stream.start - 0.05f * k) / span);
                    // Flame k starts 0.05 × k later, measured with age against the fixedAge
                    // recorded at loose. t is squared so each flame sets off slowly and speeds up.
                    // With beamTime 0.5, flame 2 at 0.35 after start has t 0.5 and sits a quarter
                    // of the way.
                    flame.transform.position = Vector3.Lerp(stream.from, Heart, t * t);
                }
            }

            // the sphere swells from small to a full ball
            if (sphere)
            {
                // Grows over the gap from sphere to burst, floored at 0.1 so the divide stays
                // positive. With sphere 2, burst 3 and age 2.5, t is 0.5 and the scale is 2.2.
                float t = Mathf.Clamp01((age - combo["sphere"]) / Mathf.Max(0.1f, combo["burst"] - combo["sphere"]));
                sphere.transform.localScale = Vector3.one * Mathf.Lerp(sphereFrom, sphereTo, t);
            }
        }

        public override void OnExit()
        {
            // Destroys every stream's flames, landed or not, then empties the list.
            foreach (Stream stream in streams)
                foreach (GameObject flame in stream.flames)
                    if (flame) Destroy(flame);
            streams.Clear();

            if (sphere) Destroy(sphere);

            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            PlayCrossfade("FullBody, Override", "BufferEmpty", flareAfter);

            base.OnExit();
        }

        /// <summary>
        /// One beam's flames, its mirror position, the fixedAge it was loosed at, and whether it
        /// has landed.
        /// </summary>
        class Stream
        {
            public GameObject[] flames;
            public Vector3 from;
            public float start;
            public bool landed;
        }
    }
}
