/*
 * Runs a diving strike as an entity state. After a short hovering windup, the body plunges at a
 * fixed speed along a forward-and-down direction that the authority picks on entry. It lands on
 * ground contact, enemy contact or a timeout, firing a blast and switching to a recovery phase.
 * Recovery ends after landDuration, or earlier once a ready skill is requested. Proxies never move
 * the body; they only play the landing pose once they see it grounded mid-dive. The direction
 * travels with the state through OnSerialize/OnDeserialize.
 */
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    public class LightningDive : BaseSkillState, IChidoriState
    {
        /// <summary>
        /// startDuration is the windup in seconds before the fall. landDuration is both the
        /// recovery length and the forward weight in the dive direction. contactRadius is measured
        /// around the feet.
        /// </summary>
        private const float startDuration = 0.22f, landDuration = 0.45f,
                            minimumRecover = 0.15f, contactRadius = 1.8f;
        private Vector3 direction;
        private bool diving, landed;
        private float landAge;

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
            {
                var straight = characterDirection ? characterDirection.forward : transform.forward;
                straight.y = 0f;
                // Tilts forward as well as down: straight down left the fall nearly
                // vertical, reading as a slam rather than a leap off the ledge.
                direction = (straight.normalized * landDuration + Vector3.down).normalized;
                // Empties the Weapon state machine so a running combo does not carry on through
                // the dive.
                SkillCancel.CancelCombo(gameObject);
            }
            PlayCrossfade("FullBody, Override", "DiveStart", "Roll.playbackRate",
                          startDuration, 0.05f);
            var cast = SasukeCast.Get(gameObject);
            cast.Light(GetModelChildLocator(), SasukeAssets.chidoriOrbPrefab,
                       "ChidoriPoint", false);
            cast.Chirp(Util.PlaySound(SasukeSounds.chidoriGather, gameObject));
            StormVoice.Say(gameObject, SasukeVoiceLines.Dive, 1f, true);
            Components.LaunchFlight.Begin(characterBody, true);
            StartAimMode(1f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (landed)
            {
                // Counts from the landing, separately from fixedAge.
                landAge += Time.fixedDeltaTime;
                // Only the authority ends the state: after the full recovery, or after at least
                // minimumRecover when a ready skill's button is down, with held presses counting.
                if (isAuthority &&
                    (landAge >= landDuration ||
                     landAge >= minimumRecover && SkillCancel.Requested(skillLocator, inputBank, true)))
                    outer.SetNextStateToMain();
                return;
            }
            if (!diving && fixedAge >= startDuration)
            {
                diving = true;
                PlayCrossfade("FullBody, Override", "DiveFall", 0.05f);
            }
            var grounded = characterMotor && characterMotor.isGrounded;
            if (!isAuthority)
            {
                // Proxies infer the landing from grounding alone and never fire the blast.
                if (diving && grounded) LandVisuals();
                return;
            }
            if (!characterMotor) return;
            if (!diving)
            {
                // During the windup the velocity is overwritten every tick with a slight rise.
                characterMotor.velocity = Vector3.up * 1.5f;
                return;
            }
            // Setting the velocity each tick keeps gravity and steering from bending the plunge.
            characterMotor.velocity = direction * 38f;
            // Ground contact is ignored until 0.05 s after the windup ends; past 2.5 s of state
            // age the dive lands regardless.
            if (grounded && fixedAge > startDuration + 0.05f ||
                Targets.EnemyNear(gameObject, GetTeam(), characterBody.footPosition,
                                  contactRadius) ||
                fixedAge > 2.5f)
                Land();
        }

        /// <summary>Impact burst where the dive lands.</summary>
        private void Land()
        {
            var point = characterBody.footPosition;
            // The body stops dead at the impact point.
            characterMotor.velocity = Vector3.zero;
            // 5 m radius with no falloff, so everything inside takes the full 3× damage.
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = point,
                radius = 5f,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = 3f * damageStat,
                baseForce = 800f,
                bonusForce = Vector3.up * 400f,
                crit = RollCrit(),
                damageType = DamageTypeCombo.GenericPrimary,
                procCoefficient = 1f
            }.Fire();
            EffectManager.SpawnEffect(SasukeAssets.lightningBurstEffect, new EffectData
            {
                origin = point,
                scale = 5f
            }, true);
            EffectManager.SimpleSoundEffect(
                SasukeAssets.lightningHitSoundEvent.index, point, true);
            ShakeEmitter.CreateSimpleShakeEmitter(point,
                new Wave { amplitude = 2.5f, frequency = 25f, cycleOffset = 0f }, 0.3f, 25f, true);
            LandVisuals();
        }

        /// <summary>Ground-pose landing, once: Land, or a proxy seeing the plunge end.</summary>
        private void LandVisuals()
        {
            // Land and the proxy path both arrive here, and landed also switches FixedUpdate into
            // the recovery branch.
            if (landed) return;
            landed = true;
            var cast = GetComponent<SasukeCast>();
            if (cast) cast.Clear();
            PlayCrossfade("FullBody, Override", "DiveLand", "Roll.playbackRate", 0.9f, 0.04f);
        }

        public override void OnExit()
        {
            // Leaving before landing returns the override layer to its empty state.
            if (!landed) PlayCrossfade("FullBody, Override", "BufferEmpty", minimumRecover);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // The dive can be interrupted only by priority skills until it lands, then by
            // anything.
            return landed ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // OnDeserialize must read the same value in the same order.
            writer.Write(direction);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            direction = reader.ReadVector3();
        }
    }
}
