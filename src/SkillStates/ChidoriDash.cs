using EntityStates;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    // Rail (the usual dash) and Blade (charged) share one state because the travel is
    // identical; `blade` picks the faster dash, the blade hit along the way and the wider burst.
    //
    //   - Travels as characterMotor.velocity, so moveDirection stays zero.
    //   - Burst point: the wall that was hit, the enemy reached along the way, or the end of
    //     the dash.
    public class ChidoriDash : BaseSkillState, IChidoriState
    {
        private const float contactRadius = 1.4f;
        public bool blade;                    // heavier tail: burst damage and blade trail
        public Vector3 wallInto;              // the face being leapt off, or zero
        /// <summary>
        /// Set only on the authority. Other peers receive it through OnSerialize, so their facing
        /// follows the same line.
        /// </summary>
        private Vector3 direction;            // aim fixed at entry: the charge decides the line

        private bool burst;
        private float burstAge;

        private const float thrustReach = 1.2f;         // ahead of the chest
        private const float recoverDuration = 0.4f;     // recovery after the burst
        private const float minimumRecover = 0.12f;     // a button can never swallow the burst itself
        private const float liftOff = 0.1f;

        private float startedLoop;            // when the dash clip hands off to its looping tail
        private bool looping;
        private RoR2.OverlapAttack bladeAttack;       // lightning down the arm
        private SasukeCast cast;

        private float speed { get { return blade ? 50f : 45f; } }
        /// <summary>
        /// Travel distance is fixed and time follows from speed. The rail covers 14 units in 14/45
        /// ≈ 0.31s; the blade covers 20 units in 20/50 = 0.4s.
        /// </summary>
        private float dashDuration { get { return (blade ? 20f : 14f) / speed; } }

        public override void OnEnter()
        {
            base.OnEnter();
            cast = SasukeCast.Get(gameObject);
            if (blade)
            {
                if (!cast.onBlade) cast.Light(GetModelChildLocator(), SasukeAssets.chidoriBladePrefab, "BladeCenter", true);
                BladeTrail.Emit(gameObject, dashDuration + liftOff, true);
            }
            else if (!cast.lightning)
            {
                cast.Light(GetModelChildLocator(), SasukeAssets.chidoriOrbPrefab, "ChidoriPoint", false);
            }
            if (isAuthority)
            {
                direction = GetAimRay().direction.normalized;
                if (isGrounded && direction.y < 0f)
                {
                    // A dash that dives into the ground scrapes it pointlessly and can stall the
                    // motor against the floor. Keep the forward direction but cut the downward
                    // component; a cursor parked at your feet falls back to the model's forward.
                    direction.y = 0f;
                    direction = direction.sqrMagnitude > 0.001f ? direction.normalized
                        : characterDirection ? characterDirection.forward : transform.forward;
                }
                // Off a held wall the line never runs back into that face: aimed into it, it is mirrored off it.
                if (Vector3.Dot(direction, wallInto) > 0f) direction = Vector3.Reflect(direction, wallInto.normalized);
                if (blade)
                {
                    DamageTypeCombo tb = DamageTypeCombo.GenericSecondary;
                    tb.damageType |= DamageType.Stun1s;
                    bladeAttack = new RoR2.OverlapAttack
                    {
                        damageType = tb, attacker = gameObject, inflictor = gameObject,
                        teamIndex = GetTeam(), damage = 8f * damageStat, procCoefficient = 1f,
                        hitEffectPrefab = SasukeAssets.hitSparkEffect, pushAwayForce = 300f,
                        hitBoxGroup = FindHitBoxGroup("ChidoriBladeGroup"), isCrit = RollCrit(),
                        impactSound = SasukeAssets.lightningHitSoundEvent.index
                    };
                }
                // An upward dash leaves the ground at once.
                if (characterMotor && direction.y > liftOff)
                    characterMotor.Motor.ForceUnground(liftOff);
                // Flight starts when already airborne or when the dash climbs more steeply than
                // liftOff (0.1 on the normalized y).
                if (!isGrounded || direction.y > liftOff)
                    LaunchFlight.Begin(characterBody, true);
            }
            string rail = blade ? "ChidoriBladeStart" : "ChidoriStart";
            // The run-up lasts half the clip length. A 0.6s clip hands off to the looping tail
            // after 0.3s.
            startedLoop = SasukeAnimator.ClipLength(rail) / 2f;   // the run-up plays at double speed
            PlayCrossfade("FullBody, Override", rail, "Roll.playbackRate", startedLoop, 0.05f);
            Util.PlaySound(SasukeSounds.chidoriDash, gameObject);
            SasukeMangekyouMod.Modules.StormVoice.SayInTurn(gameObject, SasukeVoiceLines.Chidori, "chidori", true);
            ModelTilt.Set(gameObject, ModelTilt.PitchOf(direction));
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (burst)
            {
                // Recovery is timed from the burst by burstAge, not from state entry.
                burstAge += Time.fixedDeltaTime;
                // Ends at 0.4s, or after 0.12s if a cancel is requested earlier.
                if (isAuthority && (burstAge >= recoverDuration
                    || (burstAge >= minimumRecover && SkillCancel.Requested(skillLocator, inputBank, true))))
                    outer.SetNextStateToMain();
                return;
            }

            if (!looping && fixedAge >= startedLoop)
            {
                looping = true;
                PlayCrossfade("FullBody, Override", blade ? "ChidoriBladeDash" : "ChidoriDash", 0.05f);
            }

            if (characterDirection)
            {
                Vector3 flat = direction;
                flat.y = 0f;
                if (flat.sqrMagnitude > 0.01f) characterDirection.forward = flat.normalized;
            }

            if (!isAuthority) return;

            if (characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;     // the travel is in world velocity
                // Velocity is overwritten every tick, so gravity and collisions never slow the
                // line. Speed stays at 45 or 50.
                characterMotor.velocity = direction * speed;
            }

            Vector3 reach = characterBody.corePosition + direction * thrustReach;
            Vector3 hit;
            // The wall is tested before any enemy, so a wall ahead always wins the burst point.
            bool wall = TouchesWorld(out hit);

            if (blade)
            {
                // One OverlapAttack instance is reused for the whole dash, and it fires on every
                // tick of travel.
                if (bladeAttack != null) bladeAttack.Fire();
                // The blade ignores enemies for its burst. It passes through them and bursts only
                // at a wall or at the end of the dash.
                if (wall || fixedAge >= dashDuration) Burst(wall ? hit : reach, onEnemy: false);
                return;
            }

            Transform pt = FindModelChild("ChidoriPoint");
            Vector3 point = pt ? pt.position : reach;
            // Enemies are looked for both at the hand point and at the reach point in front of the
            // chest. Either one is enough, and the burst then lands at the reach point.
            if (wall) Burst(hit, onEnemy: false);
            else if (Targets.EnemyNear(gameObject, GetTeam(), point, contactRadius)
                  || Targets.EnemyNear(gameObject, GetTeam(), reach, contactRadius)) Burst(reach, onEnemy: true);
            else if (fixedAge >= dashDuration) Burst(reach, onEnemy: false);
        }

        private bool TouchesWorld(out Vector3 point)
        {
            // Casts ahead of the core along the travel.
            Vector3 start = characterBody.corePosition;
            // The cast covers one tick of travel plus 0.5. At speed 45 with a 0.02s step, that is
            // 0.9 + 0.5 = 1.4.
            float reach = speed * Time.fixedDeltaTime + 0.5f;
            RaycastHit hit;
            // A surface normal with y above 0.7 means a slope under about 45.6°. A dash at most
            // slightly downward walks over that kind of floor.
            if (Physics.SphereCast(start, 0.5f, direction, out hit, reach,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                // Walkable floor under a grounded, level dash is walked across, not detonated against.
                if (characterMotor && characterMotor.isGrounded
                    && hit.normal.y > 0.7f && direction.y >= -0.05f)
                { point = default(Vector3); return false; }
                point = hit.point;
                return true;
            }
            point = default(Vector3);
            return false;
        }

        private void Burst(Vector3 position, bool onEnemy)
        {
            // Set first so later ticks take the recovery branch, and the interrupt priority drops
            // to Any.
            burst = true;
            // liftOff doubles as a damping factor here, so a dash at 45 is left with 4.5.
            if (characterMotor) characterMotor.velocity *= liftOff;
            string recover = blade ? "ChidoriBladeEnd"
                : onEnemy ? "ChidoriHit" : "ChidoriMiss";
            PlayCrossfade("FullBody, Override", recover, "Roll.playbackRate", 1f, 0.04f);
            if (isAuthority)
            {
                // Damage is coefficient times damageStat. The blade hits for 3x over a radius of
                // 5.
                if (blade) ChidoriBlast.Fire(gameObject, GetTeam(), damageStat, RollCrit(), position, 3f, 5f);
                else ChidoriBlast.Fire(gameObject, GetTeam(), damageStat, RollCrit(), position, 5f, 3.5f);       // tighter and harder into a target
            }
            cast.Clear();
            ModelTilt.Set(gameObject, 0f);
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(blade);
            // The field order must match OnDeserialize.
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
            if (!burst) PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);    // killed mid-dash
            if (characterMotor && isAuthority) characterMotor.moveDirection = Vector3.zero;   // or the dash would outlive the state
            ModelTilt.Set(gameObject, 0f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // While travelling, only a Death-priority interrupt can take over. After the burst,
            // anything can.
            return burst ? InterruptPriority.Any : InterruptPriority.Death;
        }
    }
}
