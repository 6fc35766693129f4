/*
 * Runs a chain of blows, each with its own animation, on parallel arrays that subclasses supply
 * and that are indexed by blow. Next advances the blow, turns toward the target, works out its
 * timing and starts the animation. FixedUpdate, at the hit mark, slows the clip, plays the swing
 * and strikes once. At the blow's duration it calls Next again, or after the last blow waits one
 * second of recovery before returning to main. Durations, Hits and Damages must each be at least
 * as long as States. Strike runs only on the server and adds the subclass's Finisher on the last
 * blow.
 */
using EntityStates;
using KizunaMod;
using HG;
using RoR2;
using System;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    /// <summary>
    /// A chain of blows, each its own animation, ending in a finisher.
    /// </summary>
    public abstract class TakaBranchCombo : BossState
    {
        /// <summary>
        /// Starts at -1 so the first Next makes it 0.
        /// </summary>
        private int blow = -1;
        private float blowStart;
        private float hitAt;
        private float duration;
        /// <summary>The animator's playback rate scaled by the windup rate.</summary>
        private float clip;
        private bool struck;
        private bool paced;
        private bool recovering;

        protected abstract string[] States { get; }
        protected abstract float[] Durations { get; }
        protected abstract float[] Hits { get; }
        protected abstract float[] Damages { get; }
        protected abstract float Radius { get; }
        protected abstract float HalfAngle { get; }
        protected abstract float Windup { get; }
        protected abstract void Finisher(Vector3 forward);

        public override void OnEnter()
        {
            base.OnEnter();
            Next();
        }

        private bool Last { get { return blow == States.Length - 1; } }

        private void Next()
        {
            blow++;
            blowStart = fixedAge;
            struck = paced = false;
            CharacterBody target = TargetBody;
            // The opening blow passes 180 to Turn and later blows pass 30.
            if (target) Turn(target.footPosition, blow == 0 ? 180f : 30f);
            // A normalised hit point splits each blow into windup and follow-through.
            float when = Mathf.Clamp(Hits[blow], 0.05f, 0.95f);
            // Example with Windup 0.6, Hits 0.4 and Durations 1.0: the hit lands at 0.6s, duration
            // is 0.6 + 0.6 = 1.2s, and rate is 1.5.
            hitAt = Windup;
            duration = Windup + Durations[blow] * (1f - when);
            float rate = Windup / when;
            Play(States[blow], rate, 0.08f, "BufferEmpty");
            Animator animator = GetModelAnimator();
            // Saves the boosted playback rate for the follow-through. Without an animator it falls
            // back to the blow's length.
            clip = animator ? animator.GetFloat("Roll.playbackRate") * rate : Durations[blow];
            if (Last) Say(TakaBossSusanoo.Stage(characterBody) == 2
                ? SasukeVoiceLines.EmsFinisher : SasukeVoiceLines.SusanooFinisher, false);
            else StormVoice.Say(gameObject, SasukeVoiceLines.SusanooGrunt, 0.35f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            float into = fixedAge - blowStart;
            Hold();
            if (recovering)
            {
                // Recovery lasts one second after the last blow before handing back.
                if (isAuthority && into >= 1f) outer.SetNextStateToMain();
                return;
            }
            if (!paced && into >= hitAt)
            {
                paced = true;
                // Slow the rest of the clip to fit the blow's length.
                Animator animator = GetModelAnimator();
                if (animator)
                    animator.SetFloat("Roll.playbackRate", clip / Mathf.Max(0.05f, Durations[blow]));
                Util.PlaySound(blow == 0 && TakaBossSusanoo.Stage(characterBody) == 1
                    ? SusanooSounds.claw : SusanooSounds.swordSwing, gameObject);
            }
            // Kept apart from paced so the strike still fires once even though both share the
            // mark.
            if (!struck && into >= hitAt)
            {
                struck = true;
                Strike();
            }
            // Measured in what the blow really takes, not in the clip it is cut from.
            if (into >= duration)
            {
                if (!Last) Next();
                else
                {
                    recovering = true;
                    blowStart = fixedAge;
                }
            }
        }

        private void Strike()
        {
            if (!NetworkServer.active) return;
            Vector3 forward = Forward;
            // The sector's apex sits 2 units behind the core, and Radius + 2 makes up for that, so
            // foes pressed against the boss are still caught.
            Vector3 apex = characterBody.corePosition - forward * 2f;
            // Captured before the lambda, so the knockback uses this blow's finisher flag: 2000
            // for the last blow, 900 for the others.
            bool last = Last;
            int hits = BossStrike.Hit(characterBody, body => BossStrike.InSector(apex, forward,
                Radius + 2f, HalfAngle, body, 10f), Damages[blow],
                body => forward * (last ? 2000f : 900f) + Vector3.up * 400f,
                DamageTypeCombo.GenericPrimary, 1f, null,
                SusanooContent.impactEffect ? SusanooContent.impactEffect : SasukeAssets.hitSparkEffect);
            if (hits > 0)
                EffectManager.SimpleSoundEffect(SusanooContent.hitSoundEvent.index,
                    characterBody.corePosition, true);
            if (last) Finisher(forward);
        }

        public override void OnExit()
        {
            Release(0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Other skills at PrioritySkill or above can cut the combo.
            return InterruptPriority.PrioritySkill;
        }

    }

    /// <summary>
    /// The stage-one Susanoo combo, ending in a burning blast on the ground ahead.
    /// </summary>
    public class BossSusCombo : TakaBranchCombo
    {
        protected override string[] States { get { return TakaBossSusanooValues.comboStates; } }
        protected override float[] Durations { get { return TakaBossSusanooValues.comboDurations; } }
        protected override float[] Hits { get { return TakaBossSusanooValues.comboHits; } }
        protected override float[] Damages { get { return TakaBossSusanooValues.comboDamages; } }
        protected override float Radius { get { return 12f; } }
        protected override float HalfAngle { get { return 70f; } }
        protected override float Windup { get { return 0.6f; } }

        protected override void Finisher(Vector3 forward)
        {
            // Centred 12 × 0.6 = 7.2 units ahead of the feet.
            Vector3 at = BossStrike.Ground(characterBody.footPosition + forward * 12f * 0.6f,
                4f, 10f);
            CharacterBody boss = characterBody;
            System.Collections.Generic.List<CharacterBody> caught = new System.Collections.Generic.List<CharacterBody>();
            BossStrike.Hit(boss, body =>
            {
                bool reached = BossStrike.InCircle(at, 5f, body,
                    6f, 4f);
                // The filter records each body it accepts, so only those are burned after the hit.
                if (reached) caught.Add(body);
                return reached;
            }, 2f, BossStrike.Away(at, 1600f, 600f), DamageTypeCombo.GenericPrimary);
            foreach (CharacterBody body in caught) BossStrike.Burn(boss, body, 4f, 0.4f);
            if (SasukeAssets.amaterasuGroundEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect,
                    new EffectData { origin = at, rotation = Quaternion.identity, scale = 5f }, true);
            BossStrike.GrassFire.Ignite(boss, at);
            BossStrike.Shake(at, 2.5f, 0.3f, 40f);
        }
    }

    /// <summary>
    /// The stage-two combo, ending in an Amaterasu wave sent forward.
    /// </summary>
    public class BossEmsCombo : TakaBranchCombo
    {
        protected override string[] States { get { return TakaBossSusanooValues.emsStates; } }
        protected override float[] Durations { get { return TakaBossSusanooValues.emsDurations; } }
        protected override float[] Hits { get { return TakaBossSusanooValues.emsHits; } }
        protected override float[] Damages { get { return TakaBossSusanooValues.emsDamages; } }
        protected override float Radius { get { return 14f; } }
        protected override float HalfAngle { get { return 80f; } }
        protected override float Windup { get { return 0.6f; } }

        protected override void Finisher(Vector3 forward)
        {
            // The wave starts 4 units ahead of the feet and travels forward.
            TakaAmaterasuWave.Launch(characterBody, characterBody.footPosition + forward * 4f, forward);
        }
    }
}
