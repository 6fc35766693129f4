using EntityStates;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    // The primary resolves by state at press time. Grounded presses run the ground chain;
    // airborne presses alternate the air slashes, and the first airborne press aimed downward
    // hands the body over to the Lightning Double instead.
    public class SasukePrimary : BaseSkillState, RoR2.Skills.SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// Set by the stepped skill and serialized, so every peer sees the same swing index.
        /// </summary>
        public int step;
        public void SetStep(int i) { step = i; }

        public override void OnEnter()
        {
            base.OnEnter();
            // The branch is picked once, on the authority. Grounded presses always take the ground
            // chain at the current step.
            if (!isAuthority) return;
            if (isGrounded) { outer.SetNextState(new Kusanagi { swingIndex = step }); return; }

            AirChain chain = AirChain.Get(gameObject);
            if (!chain.spent)
            {
                if (AirChain.LookingDown(GetAimRay().direction, 35f))
                {
                    // Marked before the Body machine is looked up, so the chain is spent even if
                    // no machine is found.
                    chain.spent = true;     // the dive can only open once per air chain
                    EntityStateMachine body = EntityStateMachine.FindByCustomName(gameObject, "Body");
                    // The dive goes into the Body machine at Skill priority, and this state exits
                    // to main.
                    if (body) body.SetInterruptState(new LightningDive(), InterruptPriority.Skill);
                    outer.SetNextStateToMain();
                    return;
                }
            }
            // The air slashes alternate 0, 1, 0, 1 as hits grows after each one.
            outer.SetNextState(new AirSlash { slash = chain.hits % 2 });
            chain.hits++;
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Skill; }

        public override void OnSerialize(NetworkWriter writer)  { base.OnSerialize(writer); writer.Write(step); }
        public override void OnDeserialize(NetworkReader reader) { base.OnDeserialize(reader); step = reader.ReadInt32(); }
    }

    // Two hits per swing: a second overlap attack fires between secondStartPercentTime and
    // secondEndPercentTime of the swing.
    public abstract class DoubleBlow : SasukeMangekyouMod.Modules.BaseStates.BaseMeleeAttack
    {
        protected float secondDamageCoefficient;
        /// <summary>
        /// A negative start means there is no second hit, and secondAttack is never built.
        /// </summary>
        protected float secondStartPercentTime = -1f;
        protected float secondEndPercentTime = -1f;

        private RoR2.OverlapAttack secondAttack;
        private bool secondEntered;
        private bool secondFired;

        public override void OnEnter()
        {
            base.OnEnter();
            // Built only on the authority, so the second hit fires only there.
            if (secondStartPercentTime >= 0f && isAuthority)
                secondAttack = new RoR2.OverlapAttack
                {
                    damageType = damageType,
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    damage = secondDamageCoefficient * damageStat,
                    procCoefficient = procCoefficient,
                    hitEffectPrefab = hitEffectPrefab,
                    forceVector = bonusForce,
                    pushAwayForce = pushForce,
                    hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                    isCrit = RollCrit(),
                    impactSound = impactSound
                };
        }

        protected override void PlaySwingEffect()
        {
            if (swingEffectPrefab) base.PlaySwingEffect();
        }

        protected void TrailBlade(bool lightning)
        {
            // The trail runs until the later of the two hit ends plus 0.08 of the duration, plus
            // 0.1s. With a duration of 1 and ends at 0.4 and 0.6, that is 0.68 + 0.1 = 0.78s.
            float end = Mathf.Max(attackEndPercentTime, secondEndPercentTime) + 0.08f;
            SasukeMangekyouMod.Survivors.SasukeMangekyou.Components.BladeTrail.Emit(gameObject, duration * end + 0.1f, lightning);
        }

        public override void OnExit()
        {
            SasukeMangekyouMod.Survivors.SasukeMangekyou.Components.BladeTrail.Stop(gameObject);   // fade, don't tail off by itself
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Times are fractions of duration. With a duration of 0.6 and a start of 0.5, the
            // second blow opens at 0.3s and pauses during hit pause.
            if (secondStartPercentTime < 0f || inHitPause || stopwatch < duration * secondStartPercentTime)
                return;

            if (!secondEntered)
            {
                secondEntered = true;
                // The swing sound and effect replay once for the second blow.
                Util.PlayAttackSpeedSound(swingSoundString, gameObject, attackSpeedStat);
                PlaySwingEffect();
            }

            // Fires on every tick through the end of the window. The secondFired clause guarantees
            // one attempt even when a tick jumps past the whole window.
            if (secondAttack != null && (stopwatch <= duration * secondEndPercentTime || !secondFired))
            {
                secondFired = true;
                if (secondAttack.Fire(null))
                {
                    OnHitEnemyAuthority();
                }
            }
        }
    }
}
