/*
 * Drives the Chidori lunge. The character flies in a fixed direction at constant speed until it
 * meets a wall, an enemy (orb version only) or its time limit, then bursts with ChidoriBlast and
 * lingers briefly before returning to the main state. The blade flag, chosen by ChidoriCharge,
 * sets speed, distance, visuals and blast size; the blade version also fires an OverlapAttack
 * every tick along the way. Direction is chosen by the authority and serialized. Movement,
 * collision checks and bursts run on the authority, while animation and facing run on every copy,
 * and SasukeCast's lit visuals are cleared at the burst.
 */
using EntityStates;
using KinematicCharacterController;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    public class ChidoriDash : BaseSkillState, SasukeMangekyouMod.Survivors.SasukeMangekyou.Components.IChidoriState
    {
        /// <summary>
        /// dashDuration is distance divided by speed: the blade covers 20 units in 0.4 s, and the
        /// orb covers 14 units in about 0.31 s.
        /// </summary>
        private float speed { get { return blade ? 50f : 45f; } }
        private float dashDuration { get { return (blade ? 20f : 14f) / speed; } }

        public bool blade;
        public Vector3 wallInto;

        private Vector3 direction;
        private bool burst;
        private float burstAge;
        private float startedLoop;
        private bool looping;
        private OverlapAttack bladeAttack;
        private SasukeCast cast;

        public override void OnEnter()
        {
            base.OnEnter();
            cast = SasukeCast.Get(gameObject);

            // The prefab is only lit when SasukeCast is not already showing it, so a visual kept
            // from ChidoriCharge is reused rather than stacked.
            if (blade)
            {
                if (!cast.onBlade)
                {
                    cast.Light(GetModelChildLocator(), SasukeAssets.chidoriBladePrefab, "BladeCenter", true);
                }
                BladeTrail.Emit(gameObject, dashDuration + 0.1f, true);
            }
            else if (!cast.lightning)
            {
                cast.Light(GetModelChildLocator(), SasukeAssets.chidoriOrbPrefab, "ChidoriPoint", false);
            }

            if (isAuthority)
            {
                direction = GetAimRay().direction.normalized;
                // On the ground, a downward aim is flattened to horizontal. Aiming straight down
                // leaves almost nothing after flattening, so the current facing is used instead.
                if (isGrounded && direction.y < 0f)
                {
                    direction.y = 0f;
                    direction = direction.sqrMagnitude > 0.001f ? direction.normalized : (characterDirection ? characterDirection.forward : transform.forward);
                }
                if (blade)
                {
                    // The crit is rolled once here, so every blade hit during the dash shares it.
                    // Damage is 8 × damageStat.
                    bladeAttack = new OverlapAttack
                    {
                        damageType = DamageTypeCombo.GenericSecondary | DamageType.Stun1s,
                        attacker = gameObject,
                        inflictor = gameObject,
                        teamIndex = GetTeam(),
                        damage = 8f * damageStat,
                        procCoefficient = 1f,
                        hitEffectPrefab = SasukeAssets.hitSparkEffect,
                        pushAwayForce = 300f,
                        hitBoxGroup = FindHitBoxGroup("ChidoriBladeGroup"),
                        isCrit = RollCrit(),
                        impactSound = SasukeAssets.lightningHitSoundEvent.index
                    };
                }
                // A clearly upward dash forces the motor off the ground briefly, so ground
                // snapping does not hold it down.
                if (characterMotor && direction.y > 0.1f)
                {
                    characterMotor.Motor.ForceUnground(0.1f);
                }
                if (!isGrounded || direction.y > 0.1f)
                {
                    LaunchFlight.Begin(characterBody, true);
                }
            }

            string state = blade ? "ChidoriBladeStart" : "ChidoriStart";
            // The start clip plays in half its length, and the dash loop takes over once fixedAge
            // passes that time.
            startedLoop = SasukeAnimator.ClipLength(state) / 2f;
            PlayCrossfade("FullBody, Override", state, "Roll.playbackRate", startedLoop, 0.05f);
            Util.PlaySound(SasukeSounds.chidoriDash, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.Chidori, 1f, true);
            ModelTilt.Set(gameObject, ModelTilt.PitchOf(direction));
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (burst)
            {
                burstAge += Time.fixedDeltaTime;
                // After a burst the state ends at 0.4 s, or from 0.12 s onward if SkillCancel
                // reports a cancel request.
                if (isAuthority && (burstAge >= 0.4f || (burstAge >= 0.12f && SkillCancel.Requested(skillLocator, inputBank, true))))
                {
                    outer.SetNextStateToMain();
                }
                return;
            }

            if (!looping && fixedAge >= startedLoop)
            {
                looping = true;
                PlayCrossfade("FullBody, Override", blade ? "ChidoriBladeDash" : "ChidoriDash", 0.05f);
            }

            if (characterDirection)
            {
                Vector3 aim = direction;
                aim.y = 0f;
                if (aim.sqrMagnitude > 0.01f)
                {
                    characterDirection.forward = aim.normalized;
                }
            }

            if (!isAuthority) return;

            if (characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                // Velocity is overwritten every tick, so gravity and input have no effect during
                // the dash.
                characterMotor.velocity = direction * speed;
            }

            // frontier is a point 1.2 units ahead of the body centre. It is used as the blast
            // position whenever no wall point applies.
            Vector3 frontier = characterBody.corePosition + direction * 1.2f;
            bool touching = TouchesWorld(out Vector3 wall);

            if (blade)
            {
                if (bladeAttack != null) bladeAttack.Fire();
                // The blade dash passes through enemies and bursts only on a wall or at time-out.
                if (touching || fixedAge >= dashDuration) Burst(touching ? wall : frontier, false);
                return;
            }

            Transform point = FindModelChild("ChidoriPoint");
            Vector3 tip = point ? point.position : frontier;
            if (touching)
            {
                Burst(wall, false);
                return;
            }
            // The orb bursts on any enemy within 1.4 units of either the hand point or frontier,
            // and that burst plays as a hit.
            if (Targets.EnemyNear(gameObject, GetTeam(), tip, 1.4f) || Targets.EnemyNear(gameObject, GetTeam(), frontier, 1.4f))
            {
                Burst(frontier, true);
                return;
            }
            if (fixedAge >= dashDuration) Burst(frontier, false);
        }

        private bool TouchesWorld(out Vector3 point)
        {
            // The cast covers this tick's travel plus 0.5. For example, at speed 50 with a 0.02 s
            // step it reaches 1.5 units.
            float reach = speed * Time.fixedDeltaTime + 0.5f;
            if (Physics.SphereCast(characterBody.corePosition, 0.5f, direction, out RaycastHit hit, reach, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                // While grounded, a floor-like hit (normal.y above 0.7) is ignored unless the dash
                // aims downward, so skimming along the ground does not end it early.
                if (!characterMotor || !characterMotor.isGrounded || hit.normal.y <= 0.7f || direction.y < -0.05f)
                {
                    point = hit.point;
                    return true;
                }
            }
            point = Vector3.zero;
            return false;
        }

        private void Burst(Vector3 position, bool onEnemy)
        {
            burst = true;
            // Cutting velocity to a tenth stops the lunge but leaves some drift.
            if (characterMotor) characterMotor.velocity *= 0.1f;
            string state = blade ? "ChidoriBladeEnd" : onEnemy ? "ChidoriHit" : "ChidoriMiss";
            PlayCrossfade("FullBody, Override", state, "Roll.playbackRate", 1.0f, 0.04f);

            if (isAuthority)
            {
                if (blade)
                {
                    // The blade blast deals 3 × damageStat over radius 5; the orb blast deals 5 ×
                    // damageStat over radius 3.5. Each blast makes its own crit roll.
                    ChidoriBlast.Fire(gameObject, GetTeam(), damageStat, RollCrit(), position, 3.0f, 5f);
                }
                else
                {
                    ChidoriBlast.Fire(gameObject, GetTeam(), damageStat, RollCrit(), position, 5.0f, 3.5f);
                }
            }
            cast.Clear();
            ModelTilt.Set(gameObject, 0f);
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(blade);
            writer.Write(direction);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            blade = reader.ReadBoolean();
            direction = reader.ReadVector3();
        }

        public override void OnExit()
        {
            // Only a dash that never burst fades the full-body layer back to empty; after a burst,
            // its end clip is left playing.
            if (!burst)
            {
                PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);
            }
            if (characterMotor && isAuthority) characterMotor.moveDirection = Vector3.zero;
            ModelTilt.Set(gameObject, 0f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Until the burst, the dash only yields to Vehicle priority or higher; afterwards
            // anything may interrupt it.
            return burst ? InterruptPriority.Any : InterruptPriority.Vehicle;
        }
    }
}
