/*
 * These are the form's states. MangekyouAwaken enters the form: the server marks the body as in
 * form and briefly invincible, and the authority pins movement and returns to main after 0.55 s.
 * MangekyouRevert leaves it. MangekyouPrimary only dispatches: on the authority it picks a ground
 * blow by combo step, a one-time dive when airborne and looking down, or an alternating air slash.
 * MultiBlow adds extra timed strikes to BaseMeleeAttack, each with its own OverlapAttack.
 * AwakenedBlow and AwakenedAirSlash fill its arrays before calling base.OnEnter. AwakenedDive
 * rises, drops along a fixed direction and slams on landing, enemy contact or timeout.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Modules.BaseStates;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm
{
    /// <summary>The awaken: eyes flare and limbs lock, then the locked state lapses.</summary>
    public class MangekyouAwaken : BaseState
    {
        /// <summary>
        /// Latches the wave and shake so each copy of the state runs them once, at 0.22 s.
        /// </summary>
        private bool waved;

        public override void OnEnter()
        {
            base.OnEnter();
            FormController.ShowNow(gameObject, true);
            PlayCrossfade("FullBody, Override", "MangekyouAwaken", "Roll.playbackRate", 1f, 0.05f);
            SharinganEyes.Mangekyou(gameObject, 1f);

            Util.PlaySound(MangekyouSounds.awaken, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.Awaken, 1f, true);

            var eye = FindModelChild("EyePoint");
            if (eye && SasukeAssets.mangekyouFlashPrefab)
                UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(SasukeAssets.mangekyouFlashPrefab, eye.position, eye.rotation, eye), 1f);

            // The form and the 0.5 s HiddenInvincibility buff are applied on the server only,
            // where RoR2 expects timed buffs to be added.
            if (NetworkServer.active)
            {
                FormController.ServerEnter(characterBody);
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.5f);
            }
            if (isAuthority)
                SkillCancel.CancelCombo(gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Runs every tick, so the halving compounds. From 8 units/s sideways, three ticks
            // leave 1 unit/s, and the zeroed moveDirection keeps input from adding speed back.
            if (isAuthority && characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                // Halve horizontal speed; vertical is left to gravity.
                Vector3 v = characterMotor.velocity;
                characterMotor.velocity = new Vector3(v.x * 0.5f, v.y, v.z * 0.5f);
            }

            if (!waved && fixedAge >= 0.22f)
            {
                waved = true;
                MangekyouContent.ServerAwakenWave(characterBody);
                ShakeEmitter.CreateSimpleShakeEmitter(characterBody.corePosition,
                    new Wave { amplitude = 1.5f, frequency = 20f, cycleOffset = 0f }, 0.3f, 25f, true);
            }

            // The authority ends the awaken at 0.55 s.
            if (isAuthority && fixedAge >= 0.55f)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);
            Util.PlaySound("Stop_item_use_crit_loop", gameObject);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // For the first 0.3 s only Death-priority interrupts are allowed, so the lock can't be
            // cut short by skills. After that anything may interrupt.
            if (fixedAge < 0.3f)
                return InterruptPriority.Death;
            return InterruptPriority.Any;
        }
    }

    /// <summary>Leaves the form and restores the resting stance.</summary>
    public class MangekyouRevert : BaseState
    {
        /// <summary>
        /// Earliest age at which a cancel request can end the revert, and the point where its
        /// interrupt priority drops to Any.
        /// </summary>
        private const float minimumAge = 0.1f;

        public override void OnEnter()
        {
            base.OnEnter();
            FormController.ShowNow(gameObject, false);
            if (NetworkServer.active)
                FormController.ServerExit(characterBody);

            Util.PlaySound(MangekyouSounds.revert, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.AwakenEnd, 1f, true);
            var eye = FindModelChild("EyePoint");
            if (eye && SasukeAssets.sharinganFlashPrefab)
                UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(SasukeAssets.sharinganFlashPrefab, eye.position, eye.rotation, eye), 1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority)
                return;
            // && binds tighter than ||, so this reads: age at least 0.25 s, or age at least 0.1 s
            // with a cancel requested through SkillCancel.
            if (fixedAge >= 0.25f || fixedAge >= minimumAge && SkillCancel.Requested(skillLocator, inputBank, true))
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            if (fixedAge < minimumAge)
                return InterruptPriority.PrioritySkill;
            return InterruptPriority.Any;
        }
    }

    /// <summary>Primary in form: the ground chain, air slashes, or a dive when looking down while airborne.</summary>
    public class MangekyouPrimary : BaseSkillState, SteppedSkillDef.IStepSetter, IFormState
    {
        /// <summary>
        /// Combo index given by SteppedSkillDef through SetStep. It is serialized so every copy
        /// sees the same step.
        /// </summary>
        public int step;

        public void SetStep(int i) { step = i; }

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the authority chooses the follow-up state. Other copies do nothing here.
            if (!isAuthority)
                return;

            if (isGrounded)
            {
                // The step is passed through unclamped; AwakenedBlow clamps it to 0..4.
                outer.SetNextState(new AwakenedBlow { swingIndex = step });
                return;
            }

            AirChain chain = AirChain.Get(gameObject);
            // The dive can be taken once per AirChain, via its spent flag. The flag is set before
            // the Body machine is looked up, so it is used even if no such machine is found.
            if (!chain.spent && AirChain.LookingDown(GetAimRay().direction, 35f))
            {
                chain.spent = true;
                var body = EntityStateMachine.FindByCustomName(gameObject, "Body");
                if (body)
                    body.SetInterruptState(new AwakenedDive(), InterruptPriority.Skill);
                outer.SetNextStateToMain();
                return;
            }

            // hits alternates the two slashes: 0 gives slash 0, 1 gives slash 1, 2 gives slash 0.
            // It is bumped after the state is built, so the next press takes the other slash.
            outer.SetNextState(new AwakenedAirSlash { slash = chain.hits % 2 });
            chain.hits++;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(step);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            step = reader.ReadInt32();
        }
    }

    /// <summary>
    /// A melee attack with more than one strike: each extra strike has its own window
    /// and damage coefficient and fires its own overlap attack.
    /// </summary>
    public abstract class MultiBlow : BaseMeleeAttack
    {
        /// <summary>
        /// Extra-strike windows as fractions of duration, matched by index with extraEnds and
        /// extraCoefficients. The three arrays must be equal length, and subclasses must fill them
        /// before base.OnEnter because sizes are taken there.
        /// </summary>
        protected float[] extraStarts = new float[0];
        protected float[] extraEnds = new float[0];
        protected float[] extraCoefficients = new float[0];

        private OverlapAttack[] extraAttacks;
        private bool[] extraEntered;
        private bool[] extraFired;

        public override void OnEnter()
        {
            base.OnEnter();

            // The entered and fired arrays exist on every copy, so swing sounds and effects play
            // everywhere. The OverlapAttacks are built only on the authority.
            extraEntered = new bool[extraStarts.Length];
            extraFired = new bool[extraStarts.Length];

            if (!isAuthority)
                return;

            extraAttacks = new OverlapAttack[extraStarts.Length];
            for (int i = 0; i < extraStarts.Length; i++)
            {
                // Each extra strike has its own OverlapAttack, so its hit list is separate from
                // the base strike's and the others'. An enemy hit by one strike can be hit again
                // by the next. Crit is rolled once per strike at entry.
                extraAttacks[i] = new OverlapAttack
                {
                    damageType = damageType, attacker = gameObject, inflictor = gameObject,
                    teamIndex = GetTeam(), damage = extraCoefficients[i] * damageStat,
                    procCoefficient = procCoefficient, hitEffectPrefab = hitEffectPrefab,
                    forceVector = bonusForce, pushAwayForce = pushForce,
                    hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                    isCrit = RollCrit(), impactSound = impactSound
                };
            }
        }

        protected override void PlaySwingEffect()
        {
            // Base effect only when a prefab is set; both subclasses clear swingEffectPrefab, so
            // no swing effect plays.
            if (swingEffectPrefab)
                base.PlaySwingEffect();
        }

        protected void TrailBlade()
        {
            // The trail runs until the latest strike end, plus 8% of duration, plus 0.1 s. With
            // duration 1 s and a last end of 0.38, that is 0.46 + 0.1 = 0.56 s.
            float end = attackEndPercentTime;
            for (int i = 0; i < extraEnds.Length; i++)
                end = Mathf.Max(end, extraEnds[i]);
            BladeTrail.Emit(gameObject, duration * (end + 0.08f) + 0.1f, BladeTrail.Style.Mangekyou);
        }

        public override void OnExit()
        {
            BladeTrail.Stop(gameObject);
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Extra strikes freeze during hit pause, like the base strike.
            if (inHitPause || extraEntered == null)
                return;
            for (int i = 0; i < extraStarts.Length; i++)
            {
                // stopwatch is compared against fractions of duration, so attack speed shortens
                // windows proportionally.
                if (stopwatch < duration * extraStarts[i])
                    continue;
                if (!extraEntered[i])
                {
                    extraEntered[i] = true;
                    Util.PlayAttackSpeedSound(swingSoundString, gameObject, attackSpeedStat);
                    PlaySwingEffect();
                }
                // The strike fires on every tick inside its window. The !extraFired term still
                // fires it once when a tick jumps past the whole window, so no strike is skipped.
                if (extraAttacks != null && (stopwatch <= duration * extraEnds[i] || !extraFired[i]))
                {
                    extraFired[i] = true;
                    if (extraAttacks[i].Fire())
                        OnHitEnemyAuthority();
                }
            }
        }
    }

    /// <summary>
    /// One of the five ground blows in form. The third and fifth are heavy; the fifth is the
    /// finisher, which adds a run of scattered cuts in front of the caster.
    /// </summary>
    public class AwakenedBlow : MultiBlow, IFormState
    {
        // The finisher's cuts as fractions of the duration, and each cut mark's roll.
        private static readonly float[] slashTimes = new float[] { .45f, .55f, .65f };
        /// <summary>
        /// Index-matched with slashTimes: the roll for each cut's mark.
        /// </summary>
        private static readonly float[] slashRolls = new float[] { 35f, -35f, 90f };

        /// <summary>
        /// Animator state names by step, resolved through SasukeAnimator before playing.
        /// </summary>
        private static readonly string[] states = new string[] { "Awakened1", "Awakened2", "Awakened3", "Awakened4", "Awakened5" };

        // Per-step, then per-strike.
        private static readonly float[][] hitStarts = new float[][] { new float[] { .10f, .40f }, new float[] { .08f, .32f, .65f }, new float[] { .22f }, new float[] { .02f, .33f }, new float[] { .26f } };

        /// <summary>
        /// Index-matched with hitStarts per step. The first window of each step is the base
        /// attack's; the rest become MultiBlow's extra strikes. Step 1 therefore has two extra
        /// strikes, and steps 2 and 4 none.
        /// </summary>
        private static readonly float[][] hitEnds = new float[][] { new float[] { .25f, .54f }, new float[] { .18f, .41f, .77f }, new float[] { .38f }, new float[] { .19f, .46f }, new float[] { .35f } };

        /// <summary>
        /// Per-step fraction of duration after which the blow can be left early. It also sizes the
        /// slow buff.
        /// </summary>
        private static readonly float[] earlyExits = new float[] { .56f, .78f, .45f, .5f, .74f };

        private float stepped;
        private int slashesDone;

        /// <summary>
        /// Clamps swingIndex so any step value maps into the five blows; for example, 7 becomes 4,
        /// the finisher.
        /// </summary>
        private int step => Mathf.Clamp(swingIndex, 0, 4);

        private bool heavy => step == 2 || step == 4;

        private bool finisher => step == 4;

        public override void OnEnter()
        {
            // Everything below must be set before base.OnEnter, which builds the attacks and extra
            // strikes from these fields.
            float[] starts = hitStarts[step];
            float[] ends = hitEnds[step];
            float[] coefficients = MangekyouStaticValues.blowDamageCoefficients[step];
            hitboxGroupName = "KusanagiWideGroup";
            damageType = DamageTypeCombo.GenericPrimary;
            // Strike zero is the state's own damage; extra strikes reuse the last coefficient when short.
            damageCoefficient = coefficients[0];
            int extra = starts.Length - 1;
            extraStarts = new float[extra];
            extraEnds = new float[extra];
            extraCoefficients = new float[extra];
            for (int i = 0; i < extra; i++)
            {
                extraStarts[i] = starts[i + 1];
                extraEnds[i] = ends[i + 1];
                // If a step has fewer coefficients than strikes, the last one repeats. With three
                // strikes and two coefficients, the third strike uses coefficients[1].
                extraCoefficients[i] = coefficients[Mathf.Min(i + 1, coefficients.Length - 1)];
            }
            procCoefficient = 1f;
            // The fourth blow (step 3) drops the push and throws enemies up with 1600 force
            // instead.
            pushForce = step == 3 ? 0f : 300f;
            bonusForce = step == 3 ? Vector3.up * 1600f : Vector3.zero;
            baseDuration = MangekyouStaticValues.blowDurations[step];
            attackStartPercentTime = starts[0];
            attackEndPercentTime = ends[0];
            earlyExitPercentTime = earlyExits[step];

            hitStopDuration = heavy ? 0.07f : 0.04f;
            attackRecoil = heavy ? 1f : 0.4f;
            hitHopVelocity = 4f;
            swingSoundString = heavy ? MangekyouSounds.heavySwing : SasukeSounds.kusanagiSwing;
            hitSoundString = "";
            muzzleString = "SwingCenter";
            swingEffectPrefab = null;
            hitEffectPrefab = MangekyouContent.darkHitEffect;
            impactSound = MangekyouContent.darkHitSoundEvent.index;
            playbackRateParam = "Roll.playbackRate";

            base.OnEnter();
            TrailBlade();

            if (NetworkServer.active)
                characterBody.AddTimedBuff(SasukeBuffs.slowedBuff, duration * earlyExitPercentTime);

            // The finisher plays its own line and skips the grunt.
            if (finisher)
            {
                StormVoice.Say(gameObject, SasukeVoiceLines.FormFinisher, 0.5f, true);
                return;
            }
            StormVoice.Say(gameObject, SasukeVoiceLines.Grunt, heavy ? 0.4f : 0.25f, false);
        }

        protected override void PlayAttackAnimation()
        {
            string state = SasukeAnimator.Resolve(animator, "FullBody, Override", states[step], "BufferEmpty");
            PlayCrossfade("FullBody, Override", state, "Roll.playbackRate", duration, 0.05f);
        }

        protected override void ModifyOverlapAttack(OverlapAttack attack)
        {
            base.ModifyOverlapAttack(attack);
            // The finisher throws forward and slightly up. (forward + 0.3 up).normalized tilts a
            // level facing about 17° upward before scaling to 1200.
            if (finisher)
            {
                Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
                attack.forceVector = (forward + Vector3.up * 0.3f).normalized * 1200f;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (inHitPause)
                return;

            // At most one cut per tick. If two cut times pass in one tick, the second falls on the
            // next tick.
            if (finisher && slashesDone < slashTimes.Length
                         && stopwatch >= duration * slashTimes[slashesDone])
            {
                Slash(slashesDone);
                slashesDone++;
            }

            // Step forward until shortly after the first strike opens.
            if (!isAuthority || !characterMotor)
                return;
            // The step-forward window is duration × max(0.1, first strike start + 0.1). For step 2
            // (start 0.22) that is 0.32 × duration.
            float lunge = duration * Mathf.Max(.1f, attackStartPercentTime + .1f);
            float targetStep = MangekyouStaticValues.blowSteps[step] * Mathf.Clamp01(stopwatch / lunge);
            // targetStep grows linearly to blowSteps[step]. Only the gain since the last tick goes
            // into rootMotion, so the total distance equals blowSteps whatever the tick rate.
            if (targetStep > stepped)
            {
                Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
                // Flattened so the step stays horizontal even when facing up or down.
                forward.y = 0f;
                characterMotor.rootMotion += forward.normalized * (targetStep - stepped);
                stepped = targetStep;
            }
        }

        private void Slash(int index)
        {
            // The sound plays on every copy; the blast, mark and shake only on the authority.
            Util.PlaySound(MangekyouSounds.finisherSlash, gameObject);
            if (!isAuthority)
                return;

            Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
            forward.y = 0f;
            // Facing straight up or down leaves almost no horizontal part, so world forward is
            // used instead.
            forward = forward.sqrMagnitude > .001f ? forward.normalized : Vector3.forward;
            // Each cut centres 2.5 units ahead of the core, with a 4.5 radius matching the mark's
            // scale.
            Vector3 at = characterBody.corePosition + forward * 2.5f;
            bool last = index == slashTimes.Length - 1;
            new BlastAttack
            {
                attacker = gameObject, inflictor = gameObject, teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = at, radius = 4.5f,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = 1.5f * damageStat,
                // Only the closing cut throws enemies.
                baseForce = last ? 1200f : 0f,
                bonusForce = last ? Vector3.up * 400f : Vector3.zero,
                crit = RollCrit(),
                damageType = DamageTypeCombo.GenericPrimary | DamageType.Silent,
                procCoefficient = 1f
            }.Fire();

            if (MangekyouContent.slashMarkEffect)
                EffectManager.SpawnEffect(MangekyouContent.slashMarkEffect, new EffectData
                {
                    origin = at,
                    rotation = Quaternion.LookRotation(forward) * Quaternion.Euler(0f, 0f, slashRolls[index]),
                    scale = 4.5f
                }, true);

            // The closing cut shakes twice as hard as the first two.
            ShakeEmitter.CreateSimpleShakeEmitter(at, new Wave { amplitude = last ? 1.6f : 0.8f, frequency = 25f, cycleOffset = 0f }, 0.2f, 20f, true);
        }
    }

    /// <summary>One of two air slashes, alternated to chain in the air. Each lunges toward
    /// a target and strikes twice.</summary>
    public class AwakenedAirSlash : MultiBlow, IFormState
    {
        /// <summary>
        /// Animator state names, indexed by slash (0 or 1).
        /// </summary>
        private static readonly string[] states = new string[] { "AwakenedAir1", "AwakenedAir2" };

        // Per-slash, then per-strike.
        private static readonly float[] firstStarts = new float[] { .05f, .25f };
        private static readonly float[] firstEnds = new float[] { .2f, .37f };
        /// <summary>
        /// The second strike's window becomes MultiBlow's single extra strike.
        /// </summary>
        private static readonly float[] secondStarts = new float[] { .59f, .4f };
        private static readonly float[] secondEnds = new float[] { .73f, .55f };

        private static readonly float[] earlyExits = new float[] { .75f, .6f };

        public int slash;

        private Vector3 lunge;
        private AirChain chain;

        public override void OnEnter()
        {
            // Clamped so any incoming value, including a deserialized one, indexes the two-entry
            // tables.
            slash = Mathf.Clamp(slash, 0, 1);

            if (isAuthority)
            {
                // The lunge vector and chain are taken once, on the authority only. Other copies
                // keep a zero lunge, and their FixedUpdate returns early anyway.
                lunge = AirFollow.Lunge(characterBody, GetAimRay(), GetTeam(), 10f, 25f, 2f, 5f);
                chain = AirChain.Get(gameObject);
            }

            hitboxGroupName = "KusanagiWideGroup";
            damageType = DamageTypeCombo.GenericPrimary;
            damageCoefficient = 1f;
            extraStarts = new float[] { secondStarts[slash] };
            extraEnds = new float[] { secondEnds[slash] };
            extraCoefficients = new float[] { 1f };
            procCoefficient = 1f;
            pushForce = 250f;
            bonusForce = Vector3.zero;
            baseDuration = MangekyouStaticValues.airDurations[slash];
            attackStartPercentTime = firstStarts[slash];
            attackEndPercentTime = firstEnds[slash];
            earlyExitPercentTime = earlyExits[slash];

            hitStopDuration = 0.04f;
            attackRecoil = 0.4f;
            hitHopVelocity = 6f;
            swingSoundString = SasukeSounds.kusanagiSwing;
            hitSoundString = "";
            muzzleString = "SwingCenter";
            swingEffectPrefab = null;
            hitEffectPrefab = MangekyouContent.darkHitEffect;
            impactSound = MangekyouContent.darkHitSoundEvent.index;
            playbackRateParam = "Roll.playbackRate";

            base.OnEnter();
            TrailBlade();
        }

        protected override void PlayAttackAnimation()
        {
            string state = SasukeAnimator.Resolve(animator, "FullBody, Override", states[slash], "BufferEmpty");
            PlayCrossfade("FullBody, Override", state, "Roll.playbackRate", duration, 0.06f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor || characterMotor.isGrounded || inHitPause)
                return;

            // The lunge, then a damped fall while the chain is still striking.
            float lungeEnd = duration * 0.3f;
            // Spread over the first 30% of duration. Each tick adds lunge × dt / lungeEnd, so the
            // ticks sum to the whole lunge. With duration 0.5 s, lungeEnd is 0.15 s, about 7.5
            // ticks at 50 Hz.
            bool lunging = lunge != Vector3.zero && stopwatch < lungeEnd;
            if (lunging)
                characterMotor.rootMotion += lunge * (Time.fixedDeltaTime / lungeEnd);
            else if (!chain || !chain.Striking(0.6f)) return;

            Vector3 rest = characterMotor.velocity;
            // While lunging, downward speed is removed entirely. Afterwards it is capped at 2
            // units/s, so the body drifts down slowly.
            rest.y = Mathf.Max(rest.y, lunging ? 0f : -2f);
            characterMotor.velocity = rest;
        }

        protected override void OnHitEnemyAuthority()
        {
            base.OnHitEnemyAuthority();
            // Each connecting strike reports to the AirChain, whose Striking check keeps the
            // damped fall going.
            if (chain)
                chain.Struck();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(slash);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            slash = reader.ReadInt32();
        }

    }

    /// <summary>
    /// Dive in form: a short rise, then a fast drop forward and down that slams the ground
    /// on landing or on enemy contact, followed by a short recovery.
    /// </summary>
    public class AwakenedDive : BaseSkillState, IFormState
    {
        /// <summary>
        /// Length of the rise phase before the drop starts.
        /// </summary>
        private const float startDuration = 0.22f;
        /// <summary>
        /// Recovery after landing ends on its own after this long.
        /// </summary>
        private const float landDuration = 0.45f;
        /// <summary>
        /// Earliest point in recovery at which a cancel request ends the dive.
        /// </summary>
        private const float minimumRecover = 0.15f;
        /// <summary>
        /// Radius around the feet checked for enemies to trigger an early slam.
        /// </summary>
        private const float contactRadius = 1.8f;

        private UnityEngine.Vector3 direction;
        private bool diving;
        private bool landed;
        private float landAge;

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
            {
                Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
                forward.y = 0f;
                // Level forward scaled by 0.45 plus straight down, normalized, gives about (0.41
                // forward, −0.91 down), roughly 24° off vertical. If the body faces straight up or
                // down, forward flattens to zero and the dive goes straight down.
                direction = (forward.normalized * 0.45f + Vector3.down).normalized;
                SkillCancel.CancelCombo(gameObject);
            }
            PlayCrossfade("FullBody, Override", "AwakenedDiveStart", "Roll.playbackRate", startDuration, 0.05f);
            Util.PlaySound(MangekyouSounds.heavySwing, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.Dive, 1f, true);
            // The 1.2 s trail is stopped early by LandVisuals or OnExit.
            BladeTrail.Emit(gameObject, 1.2f, BladeTrail.Style.Mangekyou);

            LaunchFlight.Begin(characterBody, true);
            StartAimMode(1f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // After landing, recovery is timed by its own landAge counter. The authority exits at
            // 0.45 s, or from 0.15 s on a cancel request.
            if (landed)
            {
                landAge += Time.fixedDeltaTime;
                if (isAuthority && (landAge >= landDuration
                    || landAge >= minimumRecover
                    && SkillCancel.Requested(skillLocator, inputBank, true)))
                    outer.SetNextStateToMain();
                return;
            }

            // Switches to the falling pose on every copy once the rise ends.
            if (!diving && fixedAge >= startDuration)
            {
                diving = true;
                PlayCrossfade("FullBody, Override", "DiveFall", .05f);
            }
            bool grounded = characterMotor && characterMotor.isGrounded;
            // Remote copies never move the body. They only swap to landing visuals when they see
            // it grounded during the drop.
            if (!isAuthority)
            {
                if (diving && grounded)
                    LandVisuals();
                return;
            }
            if (!characterMotor)
                return;

            if (!diving)
            {
                // Velocity is overwritten each tick, so the rise is a steady 1.5 units/s upward.
                characterMotor.velocity = Vector3.up * 1.5f;
                return;
            }
            // The drop is a constant 38 units/s along the stored direction.
            characterMotor.velocity = direction * 38f;

            // Ground contact is ignored until 0.27 s, 0.05 s into the drop. Enemy contact lands at
            // any time, and 2.5 s forces a landing.
            if ((grounded && fixedAge > 0.27f)
                || Targets.EnemyNear(gameObject, GetTeam(), characterBody.footPosition, contactRadius)
                || fixedAge > 2.5f)
                Land();
        }

        private void Land()
        {
            Vector3 at = characterBody.footPosition;
            // Motion is stopped before the slam so the body stays where it hit.
            characterMotor.velocity = Vector3.zero;
            new BlastAttack
            {
                attacker = gameObject, inflictor = gameObject, teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = at, radius = 6f, falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = 4f * damageStat,
                baseForce = 800f, bonusForce = Vector3.up * 400f,
                crit = RollCrit(),
                damageType = DamageTypeCombo.GenericPrimary | DamageType.Silent, procCoefficient = 1f
            }.Fire();
            if (MangekyouContent.waveEffect)
                EffectManager.SpawnEffect(MangekyouContent.waveEffect, new EffectData { origin = at, scale = 6f }, true);
            EffectManager.SimpleSoundEffect(MangekyouContent.slamSoundEvent.index, at, true);
            ShakeEmitter.CreateSimpleShakeEmitter(at, new Wave { amplitude = 2.5f, frequency = 25f, cycleOffset = 0f }, 0.3f, 25f, true);
            LandVisuals();
        }

        // Runs on every client once grounded, so remote copies swap poses and trails too.
        private void LandVisuals()
        {
            // Runs once per copy: the authority reaches it through Land, remote copies from
            // FixedUpdate on every grounded tick.
            if (landed)
                return;
            landed = true;
            BladeTrail.Stop(gameObject);
            PlayCrossfade("FullBody, Override", "DiveLand", "Roll.playbackRate", 0.9f, 0.04f);
        }

        public override void OnExit()
        {
            BladeTrail.Stop(gameObject);
            // Leaving before landing clears the dive pose; after landing, the land animation is
            // left to finish.
            if (!landed)
                PlayCrossfade("FullBody, Override", "BufferEmpty", minimumRecover);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Until landing, only PrioritySkill or higher can interrupt. During recovery anything
            // can.
            if (!landed)
                return InterruptPriority.PrioritySkill;
            return InterruptPriority.Any;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // direction is written so receiving copies hold the authority's value.
            writer.Write(direction);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            direction = reader.ReadVector3();
        }
    }
}
