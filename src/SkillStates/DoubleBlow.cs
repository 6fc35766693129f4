/*
 * Extends BaseMeleeAttack with an optional second hit window inside the same swing. Subclasses set
 * the second start, end and coefficient before calling OnEnter. A start below zero, which is the
 * default, turns the feature off. On the authority, a second OverlapAttack copying the first hit's
 * settings is built once, and FixedUpdate fires it across its window, routing its hits through
 * OnHitEnemyAuthority just like the first.
 */
using RoR2;
using UnityEngine;
using SasukeMangekyouMod.Modules.BaseStates;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    public abstract class DoubleBlow : BaseMeleeAttack
    {
        protected float secondStartPercentTime = -1f;
        protected float secondEndPercentTime = -1f;
        protected float secondDamageCoefficient;
        private OverlapAttack secondAttack;
        private bool secondEntered;
        private bool secondFired;

        public override void OnEnter()
        {
            base.OnEnter();
            if (secondStartPercentTime >= 0f && isAuthority)
            {
                // Built only on the authority, with its own crit roll separate from the first
                // hit's.
                secondAttack = new OverlapAttack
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
        }

        protected override void PlaySwingEffect()
        {
            // Subclasses may leave swingEffectPrefab null, and then the base swing effect is
            // skipped.
            if (swingEffectPrefab)
            {
                base.PlaySwingEffect();
            }
        }

        protected void TrailBlade(bool lightning)
        {
            // The trail lasts until the later hit end plus 0.08 of the duration, plus 0.1 s. For
            // AirSlash slash 0 that is duration × 0.98 + 0.1; when there is no second hit, the -1
            // end loses to the first end.
            float trailEnd = Mathf.Max(attackEndPercentTime, secondEndPercentTime) + 0.08f;
            BladeTrail.Emit(gameObject, duration * trailEnd + 0.1f, lightning);
        }

        public override void OnExit()
        {
            BladeTrail.Stop(gameObject);
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Nothing happens during hit pause or before the second start time.
            if (secondStartPercentTime < 0f || inHitPause || stopwatch < duration * secondStartPercentTime) return;

            if (!secondEntered)
            {
                secondEntered = true;
                Util.PlayAttackSpeedSound(swingSoundString, gameObject, attackSpeedStat);
                PlaySwingEffect();
            }

            // The attack fires every tick up to the end time. It also fires at least once even if
            // the first eligible tick is already past the end.
            if (secondAttack != null && (stopwatch <= duration * secondEndPercentTime || !secondFired))
            {
                secondFired = true;
                if (secondAttack.Fire())
                {
                    OnHitEnemyAuthority();
                }
            }
        }
    }
}
