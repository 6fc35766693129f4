/*
 * Runs one boss state as a chain of blows read from the TakaBossValues tables. Next starts each
 * blow and resets its counters, and FixedUpdate times everything against the age since that blow
 * began. Each blow's cuts fire at fractions of its duration, and the last blow also fires ground
 * slashes. A 0.9 s recovery then hands control back to the main state. Damage, blasts and fire run
 * only on the server, while the forward step runs only on the authority.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // his second-phase string: heavy blows one after another, each with its own cuts,
    // and on the last blow a run of slashes along the ground ahead of him
    public class BossAwakenedCombo : BossState
    {
        /// <summary>
        /// Extra seconds added before the first blow's timings; Lead returns it only while blow is
        /// 0, so every later blow's hits count from that blow's own start.
        /// </summary>
        const float windUp = 0.65f;

        /// <summary>
        /// Starts at -1 so that the Next call in OnEnter moves it to 0; it indexes every per-blow
        /// table.
        /// </summary>
        int blow = -1;
        float blowStart;
        float duration;
        /// <summary>
        /// How much of this blow's forward step is already in root motion, so each tick adds only
        /// the difference.
        /// </summary>
        float stepped;
        int cuts;
        int slashes;
        bool recovering;

        /// <summary>
        /// True on the final entry of awakenedStates; that blow adds the slashes and leads into
        /// recovery instead of another blow.
        /// </summary>
        bool Last => blow == TakaBossValues.awakenedStates.Length - 1;

        // the first blow waits out a wind-up before its timings start
        float Lead => blow == 0 ? windUp : 0f;

        /// <summary>
        /// Seconds from the blow's start to its first cut, wind-up included; the forward step is
        /// spread over this span.
        /// </summary>
        float FirstHit => Lead + duration * TakaBossValues.awakenedHits[blow][0];

        public override void OnEnter()
        {
            base.OnEnter();
            Next();
        }

        /// <summary>
        /// Advances to the next blow: blowStart is reset so FixedUpdate's age restarts at zero, and
        /// the counters are cleared because they are now compared against the new blow's tables.
        /// </summary>
        void Next()
        {
            blow++;
            blowStart = fixedAge;
            cuts = 0;
            slashes = 0;
            stepped = 0f;
            var foe = TargetBody;
            if (foe) Turn(foe.footPosition, blow == 0 ? 180f : 30f);
            duration = TakaBossValues.awakenedDurations[blow];
            // If the first hit fraction were 0.25, the play length passed would be 0.65 / 0.25 =
            // 2.6 s, a quarter of which is the 0.65 s wind-up; later blows play at their own
            // duration and sound their swing here.
            if (blow == 0)
            {
                // played slow, so its first hit lands as the wind-up ends
                Play(TakaBossValues.awakenedStates[0], windUp / TakaBossValues.awakenedHits[0][0], 0.12f, "BufferEmpty");
            }
            else
            {
                Play(TakaBossValues.awakenedStates[blow], duration, 0.06f, "BufferEmpty");
                RoR2.Util.PlaySound(MangekyouSounds.heavySwing, gameObject);
            }
            if (Last) Say(SasukeVoiceLines.FormFinisher, false);
            else StormVoice.Say(gameObject, SasukeVoiceLines.Grunt, 0.4f, false);
            BladeTrail.Emit(gameObject, Lead + duration, BladeTrail.Style.Mangekyou);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            float age = fixedAge - blowStart;
            // After the last blow blowStart was reset, so age here counts the recovery; the
            // authority returns to the main state after 0.9 s.
            if (recovering)
            {
                Hold();
                if (isAuthority && age >= 0.9f) outer.SetNextStateToMain();
                return;
            }
            float lead = Lead;
            // True on exactly one tick, the first whose age reaches windUp, so Pace is given the
            // blow's real duration and the swing sound plays once, at the end of the wind-up.
            if (blow == 0 && age >= windUp && age - Time.fixedDeltaTime < windUp)
            {
                Pace(TakaBossValues.awakenedStates[0], duration);
                RoR2.Util.PlaySound(MangekyouSounds.heavySwing, gameObject);
            }
            if (isAuthority && characterMotor)
            {
                // planted: no walking and no rising, only the step forward up to the first hit
                characterMotor.moveDirection = Vector3.zero;
                // Horizontal speed is zeroed and only a downward vertical speed is kept, so he can
                // fall but not drift or rise.
                characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);
                // Step due by now, reaching the full awakenedSteps value at FirstHit; a 3-unit
                // step with FirstHit 0.6 s gives 1.5 at age 0.3 s. The 0.05 floor keeps the
                // division finite when the first hit is at time zero.
                float step = TakaBossValues.awakenedSteps[blow] * Mathf.Clamp01(age / Mathf.Max(0.05f, FirstHit));
                if (step > stepped)
                {
                    characterMotor.rootMotion += Forward * (step - stepped);
                    stepped = step;
                }
            }
            var hits = TakaBossValues.awakenedHits[blow];
            // A loop, so several hit times passed in one tick each fire their own Cut; cuts counts
            // those already fired so none repeats.
            while (cuts < hits.Length && age >= lead + duration * hits[cuts])
            {
                cuts++;
                Cut();
            }
            if (Last)
            {
                while (slashes < TakaBossValues.slashTimes.Length && age >= lead + duration * TakaBossValues.slashTimes[slashes])
                    Slash(slashes++);
            }
            // Once the blow, wind-up included, has run out, a non-last blow starts the next one
            // and returns, so nothing of the new blow runs on this tick.
            if (age >= lead + duration)
            {
                if (!Last)
                {
                    Next();
                    return;
                }
                recovering = true;
                blowStart = fixedAge;
            }
        }

        // a wide cut in front of him
        void Cut()
        {
            if (!NetworkServer.active) return;
            Vector3 forward = Forward;
            // The sector's apex sits 1.5 units behind his core, so foes pressed close against his
            // front fall inside the angle more easily.
            Vector3 apex = characterBody.corePosition - forward * 1.5f;
            int struck = BossStrike.Hit(characterBody, foe => BossStrike.InSector(apex, forward, 10.5f, 65f, foe, 6f),
                TakaBossValues.awakenedDamages[blow], foe => forward * 900f + Vector3.up * 300f,
                DamageTypeCombo.GenericPrimary, 1f, null, MangekyouContent.darkHitEffect);
            if (struck > 0)
                EffectManager.SimpleSoundEffect(MangekyouContent.darkHitSoundEvent.index, characterBody.corePosition, true);
        }

        // the finisher's slashes, each one further out, the last one hardest
        void Slash(int index)
        {
            // The slash sound plays before the server check, so it plays wherever this state runs,
            // not only on the server.
            RoR2.Util.PlaySound(MangekyouSounds.finisherSlash, gameObject);
            if (!NetworkServer.active) return;
            int lastSlash = TakaBossValues.slashTimes.Length - 1;
            bool final = index == lastSlash;
            Vector3 forward = Forward;
            // Each slash lands further ahead, from 4 to 8 units in even steps; with three slash
            // times the offsets are 4, 6 and 8.
            Vector3 at = characterBody.corePosition + forward * Mathf.Lerp(4f, 8f, (float)index / lastSlash);
            BossStrike.Blast(characterBody, at, 4.5f, 1.5f, final ? 2000f : 300f, 500f, DamageTypeCombo.GenericPrimary, 1f);
            if (MangekyouContent.slashMarkEffect)
            {
                EffectManager.SpawnEffect(MangekyouContent.slashMarkEffect, new EffectData
                {
                    origin = at,
                    rotation = Quaternion.LookRotation(forward) * Quaternion.Euler(0f, 0f, TakaBossValues.slashRolls[index]),
                    scale = 4.5f
                }, true);
            }
            BossStrike.GrassFire.Ignite(characterBody, BossStrike.Ground(at, 4f, 10f));
            BossStrike.Shake(at, final ? 2f : 1f, 0.2f, 30f);
        }

        public override void OnExit()
        {
            Release(0.15f);
            base.OnExit();
        }

        /// <summary>
        /// At PrioritySkill the brain's Dodged check treats this string as free, so a read blow can
        /// still break it with a counter.
        /// </summary>
        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }
}
