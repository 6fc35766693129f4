/*
 * Extends the generic main state with wall climbing. On the authority, holding jump in midair with
 * a wall within reach at chest height turns gravity off and drives velocity along the wall from
 * the move input. On proxies the climb is inferred from a wall ahead plus the estimated velocity.
 * The climb fields are shared by FaceWall, TurnOnWall and UpdateWallAnimation, which lock the
 * facing into the wall and choose the crawl or hang animation and its heading. Exiting mid-climb
 * stores the inward direction on SasukeCast, and the next main state reads it back as resumeWall
 * to try that wall first.
 */
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    public class SasukeMain : GenericCharacterMain
    {
        /// <summary>
        /// The heights are ray origins above the feet. A hit counts as a wall only if abs(normal.y)
        /// &lt; 0.6, so the surface must be within about 37° of vertical.
        /// </summary>
        private const float chestHeight = 1.2f, shinHeight = 0.35f, maxWallNormalUp = 0.6f,
                            wallAcceleration = 90f, wallTurnRate = 12f;
        /// <summary>
        /// Internal so the wall-hold helpers push into the wall at the same speed.
        /// </summary>
        internal const float stickSpeed = 1f;
        private const float stillSpeed = 0.5f, ledgeForwardCoefficient = 0.5f,
                            headingTurnRate = 720f, aimAlongWall = 0.35f;
        /// <summary>
        /// remoteStickSpeed is the most downward speed at which a proxy starts a climb;
        /// remoteFallMargin is added to ClimbSpeed for how fast a climbing proxy may slide and stay
        /// on.
        /// </summary>
        private const float remoteStickSpeed = 2f, remoteFallMargin = 1.5f;
        private const string wallLayer = "Wall, Override", runState = "WallRun",
                             hangState = "WallHang", wallRunRate = "WallRun.playbackRate",
                             wallHeadingParameter = "WallHeading", releaseState = "BufferEmpty";

        /// <summary>
        /// gravityOff records that this state holds one anti-gravity count.
        /// </summary>
        private bool climbing, gravityOff;
        private Vector3 intoWall, wallVelocity;
        private float heading, targetHeading;
        private bool snapHeading;
        /// <summary>
        /// The wall-layer state last crossfaded to; null means none is playing.
        /// </summary>
        private string wallAnimation;
        // 0 unknown, 1 present, -1 absent (re-checked until the model is loaded).
        private int headingParameterFound;
        /// <summary>
        /// Handed over from the previous main state; used by WallDirection only until the first
        /// authority climbing update clears it.
        /// </summary>
        private Vector3 resumeWall;
        /// <summary>
        /// A negative value means the turn speed is not currently parked.
        /// </summary>
        private float normalTurnSpeed = -1f;

        public override void OnEnter()
        {
            base.OnEnter();
            var cast = GetComponent<SasukeCast>();
            if (cast)
            {
                // Only the authority adopts the handed-over wall, but every instance clears it so
                // a stale value is not picked up later.
                if (isAuthority) resumeWall = cast.wallInto;
                cast.wallInto = Vector3.zero;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority) UpdateClimbing();
            else UpdateRemoteClimbing();
            // Facing is forced in both FixedUpdate and Update so nothing turns the body away
            // between ticks.
            if (climbing) FaceWall();
            UpdateWallAnimation();
        }

        public override void Update()
        {
            base.Update();
            if (climbing) FaceWall();
            TurnOnWall();
        }

        public override void OnExit()
        {
            if (climbing && isAuthority)
            {
                // Handed to the next main state, which tries this wall first.
                var cast = SasukeCast.Get(gameObject);
                cast.wallInto = intoWall;
            }
            StopClimbing();
            UpdateWallAnimation();
            base.OnExit();
        }

        /// <summary>
        /// A jump pressed airborne near enough to a wall belongs to the wall instead of the
        /// base's jump; pressed with no wall near, the base's handling is untouched.
        /// </summary>
        public override void ProcessJump()
        {
            // Consuming the input keeps the base from spending an air jump; the held button then
            // becomes the grab in UpdateClimbing.
            if (hasCharacterMotor && jumpInputReceived && !characterMotor.isGrounded &&
                FindWall(chestHeight, WallDirection(), out _))
            {
                jumpInputReceived = false;
                return;
            }
            base.ProcessJump();
        }

        private void UpdateClimbing()
        {
            if (!hasCharacterMotor || !hasInputBank)
            {
                StopClimbing();
                return;
            }
            // Climb presents itself only while it is relevant: held midair toward a wall.
            var holding = inputBank.jump.down && !characterMotor.isGrounded;
            RaycastHit hit = default;
            bool grab = holding && FindWall(chestHeight, WallDirection(), out hit);
            // Cleared after this tick's search, so the handed-over wall helps only the first
            // check.
            resumeWall = Vector3.zero;
            if (grab)
            {
                Climb(hit);
                return;
            }
            if (climbing)
            {
                // Read before StopClimbing zeroes wallVelocity.
                bool up = wallVelocity.y > 0.5f;
                var wall = intoWall;
                StopClimbing();
                // The surface ended mid-climb rather than being let go: with jump still held
                // and the shins still at the wall, vault up over the edge.
                if (holding && up && FindWall(shinHeight, wall, out _))
                {
                    // The vault rises at least 9 m/s and moves forward at half the move speed.
                    // With moveSpeed 7 and a 1.45 sprint multiplier, ClimbSpeed gives 12.7 up and
                    // 3.5 forward.
                    float answer = Mathf.Max(9f, ClimbSpeed());
                    characterMotor.velocity = Vector3.up * answer + wall * characterBody.moveSpeed * ledgeForwardCoefficient;
                }
            }
        }

        private void Climb(RaycastHit wall)
        {
            var into = WallInto(wall);
            if (!climbing)
            {
                climbing = true;
                intoWall = into;
                // Crawl from rest every grab: the speed ramps over a few frames.
                wallVelocity = Vector3.zero;
                targetHeading = 0f;
                snapHeading = true;
            }
            else
                intoWall = Vector3.Slerp(intoWall, into, 1f - Mathf.Exp(-wallTurnRate * Time.fixedDeltaTime)).normalized;
            SetGravity(false);
            // Stick into the wall climbs, away from it slides down, sideways walks along it.
            var stick = moveVector;
            stick.y = 0f;
            if (stick.sqrMagnitude > 0.01f) stick.Normalize();
            // A stick fully into the wall gives toward = 1, straight up at ClimbSpeed; fully away
            // gives −1, down. Any sideways part stays horizontal along the wall.
            float toward = Vector3.Dot(stick, intoWall);
            var along = stick - intoWall * toward;
            var target = (Vector3.up * toward + along) * ClimbSpeed();
            // At 90 m/s² a target of 12 m/s is reached in about 0.13 s.
            wallVelocity = Vector3.MoveTowards(wallVelocity, target, wallAcceleration * Time.fixedDeltaTime);
            // The small inward push keeps the capsule touching the wall.
            characterMotor.velocity = wallVelocity + intoWall * stickSpeed;
            characterMotor.moveDirection = Vector3.zero;
        }

        /// <summary>The travel rate while climbing: a quarter faster than the body's
        /// sprinting speed, whether or not it is sprinting.</summary>
        private float ClimbSpeed()
        {
            if (!characterBody) return moveSpeedStat * 1.25f;
            float sprintMultiplier = characterBody.isSprinting ? 1f : characterBody.sprintingSpeedMultiplier;
            return characterBody.moveSpeed * sprintMultiplier * 1.25f;
        }

        private void StopClimbing()
        {
            climbing = false;
            wallVelocity = Vector3.zero;
            SetGravity(true);
            ReleaseFacing();
        }

        private static Vector3 WallInto(RaycastHit wall)
        {
            var into = wall.normal;
            into.y = 0f;
            // The hit normal points out of the surface; flattening it and negating it gives a
            // horizontal direction into the wall.
            return -into.normalized;
        }

        private void SetGravity(bool on)
        {
            // A repeated request is a no-op, so this state adds or removes at most one count.
            if (!hasCharacterMotor || gravityOff == !on) return;
            gravityOff = !on;
            var gravity = characterMotor.gravityParameters;
            gravity.channeledAntiGravityGranterCount += on ? -1 : 1;
            characterMotor.gravityParameters = gravity;
        }

        /// <summary>
        /// Faces into the wall whatever aiming asks for: the turn rate is parked, snapping
        /// the body on the first frame, and restored by ReleaseFacing.
        /// </summary>
        private void FaceWall()
        {
            if (!hasCharacterDirection) return;
            if (normalTurnSpeed < 0f)
            {
                normalTurnSpeed = characterDirection.turnSpeed;
                characterDirection.turnSpeed = 0f; // snap on the first frame
            }
            characterDirection.moveVector = intoWall;
            characterDirection.forward = intoWall;
        }

        private void ReleaseFacing()
        {
            // Restores only what FaceWall parked, then marks it unparked.
            if (normalTurnSpeed >= 0f && hasCharacterDirection)
                characterDirection.turnSpeed = normalTurnSpeed;
            normalTurnSpeed = -1f;
        }

        private Vector3 WallDirection()
        {
            if (climbing) return intoWall;
            // Order of preference: the current wall, the handed-over wall, the move input, then
            // the aim. A zero result makes FindWall fail.
            if (resumeWall.sqrMagnitude > 0.01f) return resumeWall;
            // Toward where the player is heading, else along the aim.
            var direction = moveVector;
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.01f && hasInputBank)
            {
                direction = inputBank.aimDirection;
                direction.y = 0f;
            }
            return direction;
        }

        private void UpdateRemoteClimbing()
        {
            // Proxies do not read the input; they follow the replicated velocity and look
            // for the same wall the authority found.
            bool was = climbing;
            climbing = false;
            // Staying on tolerates sliding down up to ClimbSpeed + 1.5 m/s; starting a climb
            // allows only 2 m/s downward.
            float margin = was ? ClimbSpeed() + remoteFallMargin : remoteStickSpeed;
            if (hasCharacterMotor && !characterMotor.isGrounded && estimatedVelocity.y >= -margin)
            {
                var toward = was ? intoWall : hasCharacterDirection ? characterDirection.forward : transform.forward;
                if (FindWall(chestHeight, toward, out var hit))
                {
                    climbing = true;
                    var into = WallInto(hit);
                    intoWall = was ? Vector3.Slerp(intoWall, into, 1f - Mathf.Exp(-wallTurnRate * Time.fixedDeltaTime)).normalized : into;
                    // The proxy's wall velocity is its estimated velocity with the into-wall
                    // component removed.
                    wallVelocity = estimatedVelocity - intoWall * Vector3.Dot(estimatedVelocity, intoWall);
                    if (!was)
                    {
                        targetHeading = 0f;
                        snapHeading = true;
                    }
                }
            }
            if (!climbing)
            {
                wallVelocity = Vector3.zero;
                if (was) ReleaseFacing();
            }
        }

        private bool FindWall(float height, Vector3 direction, out RaycastHit hit)
        {
            direction.y = 0f;
            // A direction flattened to near zero, such as from straight-down aim, finds no wall.
            if (direction.sqrMagnitude < 0.01f || !hasCharacterMotor)
            {
                hit = default;
                return false;
            }
            var origin = characterBody.footPosition + Vector3.up * height;
            // Reaches 0.6 m beyond the capsule surface.
            float reach = characterMotor.capsuleRadius + 0.6f;
            return Physics.Raycast(origin, direction.normalized, out hit, reach,
                                   LayerIndex.world.mask, QueryTriggerInteraction.Ignore) &&
                   Mathf.Abs(hit.normal.y) < maxWallNormalUp;
        }

        private void UpdateHeading(bool moving)
        {
            var toward = Vector3.zero;
            if (moving)
                toward = wallVelocity;
            else if (characterBody && characterBody.shouldAim && hasInputBank)
            {
                var aim = inputBank.aimDirection;
                var along = aim - intoWall * Vector3.Dot(aim, intoWall);
                // Aim steers the heading only if its part along the wall plane has length at least
                // 0.35.
                if (along.magnitude >= aimAlongWall) toward = along;
            }
            if (toward.sqrMagnitude >= 0.0001f)
            {
                var right = Vector3.Cross(Vector3.up, intoWall);
                // The heading is 0° for up, 180° for down, −90° for moving right along the wall
                // and +90° for moving left, measured facing into the wall.
                targetHeading = Mathf.Atan2(-Vector3.Dot(toward, right), toward.y) * Mathf.Rad2Deg;
            }
            if (snapHeading)
            {
                // The first frame of a climb jumps straight to the target instead of turning.
                heading = targetHeading;
                snapHeading = false;
            }
        }

        private void TurnOnWall()
        {
            if (!climbing) return;
            // Turns at up to 720°/s, and DeltaAngle wraps the result into (−180, 180].
            heading = Mathf.DeltaAngle(0f, Mathf.MoveTowardsAngle(heading, targetHeading, headingTurnRate * Time.deltaTime));
            var animator = modelAnimator;
            if (HasHeadingParameter(animator)) animator.SetFloat(wallHeadingParameter, heading);
        }

        private void UpdateWallAnimation()
        {
            var animator = modelAnimator;
            // Above 0.5 m/s the crawl plays; below it, the hang.
            bool moving = wallVelocity.magnitude > 0.5f;
            string state = null;
            if (climbing)
            {
                UpdateHeading(moving);
                var name = moving ? runState : hangState;
                if (HasState(animator, name)) state = name;
            }
            if (state != wallAnimation)
            {
                // Leaving the wall crossfades to the empty state; nothing plays when both the old
                // and new states are null.
                if (state != null || wallAnimation != null)
                    PlayCrossfade(wallLayer, state ?? releaseState, 0.15f);
                wallAnimation = state;
            }
            // Only travel paces the crawl clip; held still, it keeps its rate.
            if (state != null && moving && animator)
            {
                float speed = Mathf.Max(1f, ClimbSpeed());
                // Paces the clip by the share of climb speed: 6 m/s out of 12 gives 0.5, clamped
                // to [0.3, 1.5].
                animator.SetFloat(wallRunRate, Mathf.Clamp(wallVelocity.magnitude / speed, 0.3f, 1.5f));
            }
        }

        private static bool HasState(Animator animator, string state)
        {
            if (!animator) return false;
            int layer = animator.GetLayerIndex(wallLayer);
            // GetLayerIndex returns −1 when the layer is missing.
            return layer >= 0 && animator.HasState(layer, Animator.StringToHash(state));
        }

        private bool HasHeadingParameter(Animator animator)
        {
            if (!animator) return false;
            // Set to −1 before the scan, so the parameter list is searched once per state instance
            // after an animator exists.
            if (headingParameterFound == 0)
            {
                headingParameterFound = -1;
                foreach (var parameter in animator.parameters)
                    if (parameter.name == wallHeadingParameter) headingParameterFound = 1;
            }
            return headingParameterFound > 0;
        }
    }
}
