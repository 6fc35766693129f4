/*
 * A base skill state for a melee swing, which subclasses set up through the protected fields and
 * the virtual hooks. OnEnter scales the duration by attack speed, builds a single OverlapAttack
 * and then lets ModifyOverlapAttack adjust it. FixedUpdate advances a stopwatch and, on the
 * authority, fires the attack on every tick inside the window. During hit stop the stopwatch is
 * frozen. The swing index comes from the stepped skill def through SetStep and is serialized, so
 * every machine's copy of the state has the same step.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Modules.BaseStates
{
    // A swing: one overlap attack over the hitbox group between the start and end times, with hit
    // stop, hit hop, recoil, swing and hit effects and sounds, and an early exit.
    public class BaseMeleeAttack : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// SetStep sets this before OnEnter, and it travels with the state through OnSerialize and
        /// OnDeserialize.
        /// </summary>
        public int swingIndex;

        protected string hitboxGroupName;
        protected DamageTypeCombo damageType;
        protected float damageCoefficient;
        protected float procCoefficient = 1f;
        protected float pushForce;
        protected Vector3 bonusForce;
        protected float baseDuration = 1f;
        protected float attackStartPercentTime;
        protected float attackEndPercentTime;
        protected float earlyExitPercentTime = 1f;
        protected float hitStopDuration;
        protected float attackRecoil;
        protected float hitHopVelocity;
        protected string swingSoundString = "";
        protected string hitSoundString = "";
        protected string muzzleString = "";
        protected string playbackRateParam = "";
        protected GameObject swingEffectPrefab;
        protected GameObject hitEffectPrefab;
        protected NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;

        public float duration;
        protected float stopwatch;
        protected bool inHitPause;
        protected OverlapAttack attack;
        protected Animator animator;

        private bool hasFired;
        private bool hasHopped;
        private float hitPauseTimer;
        private Vector3 storedVelocity;
        private float storedPlaybackRate;

        public void SetStep(int i) => swingIndex = i;

        public override void OnEnter()
        {
            base.OnEnter();
            // For example, a baseDuration of 1 at attack speed 2 gives 0.5 seconds. The start, end
            // and early-exit fractions are applied to this scaled duration.
            duration = baseDuration / attackSpeedStat;
            animator = GetModelAnimator();
            // Aim is held for the whole swing plus half a second after it.
            StartAimMode(0.5f + duration, false);
            PlayAttackAnimation();

            attack = new OverlapAttack
            {
                damageType = damageType,
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                procCoefficient = procCoefficient,
                hitEffectPrefab = hitEffectPrefab,
                forceVector = bonusForce,
                pushAwayForce = pushForce,
                hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                isCrit = RollCrit(),
                impactSound = impactSound
            };
            // The hook runs after every field is filled in, so a subclass can override any of
            // them.
            ModifyOverlapAttack(attack);
        }

        protected virtual void PlayAttackAnimation() { }

        protected virtual void ModifyOverlapAttack(OverlapAttack attack) { }

        protected virtual void PlaySwingEffect()
        {
            EffectManager.SimpleMuzzleFlash(swingEffectPrefab, gameObject, muzzleString, true);
        }

        protected virtual void OnHitEnemyAuthority()
        {
            Util.PlaySound(hitSoundString, gameObject);
            if (!hasHopped)
            {
                // The hop happens only in the air and at most once per state, even across many
                // hits.
                if (characterMotor && !characterMotor.isGrounded && hitHopVelocity > 0f) SmallHop(characterMotor, hitHopVelocity);
                hasHopped = true;
            }
            // A hit during a pause does not start another pause or lengthen the current one.
            if (!inHitPause && hitStopDuration > 0f)
            {
                // The swing holds still: its clock, its animation and the body's motion.
                if (characterMotor) storedVelocity = characterMotor.velocity;
                if (animator)
                {
                    storedPlaybackRate = animator.GetFloat(playbackRateParam);
                    animator.SetFloat(playbackRateParam, 0f);
                }
                // Hit stop also scales with attack speed: 0.1 seconds at attack speed 2 becomes
                // 0.05 seconds.
                hitPauseTimer = hitStopDuration / attackSpeedStat;
                inHitPause = true;
            }
        }

        private void EndHitPause()
        {
            if (characterMotor) characterMotor.velocity = storedVelocity;
            if (animator) animator.SetFloat(playbackRateParam, storedPlaybackRate);
            inHitPause = false;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The timer counts down on every tick, but it is only checked while a pause is active.
            hitPauseTimer -= Time.fixedDeltaTime;
            if (inHitPause && hitPauseTimer <= 0f) EndHitPause();

            if (inHitPause)
            {
                if (characterMotor) characterMotor.velocity = Vector3.zero;
            }
            else
            {
                // Because the stopwatch is frozen during a pause, the attack window and the end of
                // the state are pushed back by the length of the pause.
                stopwatch += Time.fixedDeltaTime;
            }

            // The window fires at least once, even when one long step jumps over it.
            bool started = stopwatch >= duration * attackStartPercentTime;
            bool ended = stopwatch >= duration * attackEndPercentTime;
            // For example, with a duration of 1, a start of 0.3 and an end of 0.5, the attack
            // fires on each tick where the stopwatch is from 0.3 to just under 0.5. If one step
            // goes from 0.29 straight to 0.51, both flags are true but hasFired is false, so it
            // fires once.
            if (started && (!ended || !hasFired))
            {
                if (!hasFired)
                {
                    hasFired = true;
                    Util.PlayAttackSpeedSound(swingSoundString, gameObject, attackSpeedStat);
                    PlaySwingEffect();
                    if (isAuthority) AddRecoil(-1f * attackRecoil, -2f * attackRecoil, -0.5f * attackRecoil, 0.5f * attackRecoil);
                }
                // Fire is called on every tick in the window, and a tick that hits something
                // triggers the on-hit response.
                if (isAuthority && attack.Fire()) OnHitEnemyAuthority();
            }

            if (isAuthority && stopwatch >= duration)
            {
                // Only the authority ends the state; other machines follow it over the network.
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // If the state is interrupted during a pause, this puts back the saved velocity and
            // animation rate, which would otherwise stay at zero.
            if (inHitPause) EndHitPause();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // For example, with an earlyExitPercentTime of 0.6 and a duration of 1, any state may
            // interrupt after 0.6 seconds. Before that, only Skill priority or higher can
            // interrupt.
            return stopwatch >= duration * earlyExitPercentTime ? InterruptPriority.Any : InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // This must be written in the same order that OnDeserialize reads it.
            writer.Write(swingIndex);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            swingIndex = reader.ReadInt32();
        }
    }
}
