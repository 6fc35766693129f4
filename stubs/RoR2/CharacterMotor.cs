// Stand-in for the game (RoR2): the character motor (moves the body by its velocity on the flat ground at y = 0, gravity, forces, root motion) and the character direction (turns the model).
using KinematicCharacterController;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public struct CharacterGravityParameters
    {
        public int environmentalAntiGravityGranterCount, antiGravityNeutralizerCount, channeledAntiGravityGranterCount;
        public bool CheckShouldUseGravity() => (environmentalAntiGravityGranterCount <= 0 || antiGravityNeutralizerCount > 0) && channeledAntiGravityGranterCount <= 0;
    }

    public partial class CharacterMotor : BaseCharacterController
    {
        public Vector3 velocity, moveDirection, rootMotion;
        public float mass = 100f, airControl = 0.25f, gravityScale = 1f;
        public bool disableAirControlUntilCollision, isFlying, isAirControlForced;
        public int jumpCount;
        public CharacterGravityParameters gravityParameters;
        public bool useGravity => gravityParameters.CheckShouldUseGravity();
        public bool isGrounded { get; private set; } = true;
        public float lastGroundedTime { get; private set; }
        public event System.Action<HitGroundInfo> onHitGroundServer, onHitGroundAuthority;
        public struct HitGroundInfo { public Vector3 velocity, position; public bool isValidForEffect; }
        public CharacterBody body => GetComponent<CharacterBody>();
        public float walkSpeed => body ? body.moveSpeed : 7f;
        public float acceleration => body ? body.acceleration : 80f;
        public float capsuleRadius { get { var c = GetComponent<CapsuleCollider>(); return c ? c.radius : 0.5f; } }
        public Vector3 previousPosition { get; private set; }

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            if (mass <= 0f) return;
            if (force.y > 0f && Motor) Motor.ForceUnground();
            velocity += force / mass;
            if (disableAirControlUntilCollision) this.disableAirControlUntilCollision = true;
        }

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            var kcm = Motor;
            bool mustUnground = kcm && kcm.mustUngroundTime > 0f;
            if (kcm) kcm.mustUngroundTime = Mathf.Max(0f, kcm.mustUngroundTime - dt);
            Vector3 target = moveDirection * walkSpeed;
            float control = isGrounded || isAirControlForced ? 1f : disableAirControlUntilCollision ? 0f : airControl;
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            Vector3 wanted = new Vector3(target.x, 0f, target.z);
            flat = Vector3.MoveTowards(flat, wanted, acceleration * control * dt);
            velocity = new Vector3(flat.x, velocity.y, flat.z);
            if (isFlying) velocity.y = Mathf.MoveTowards(velocity.y, target.y, acceleration * dt);
            else if (!isGrounded && useGravity) velocity.y += Physics.gravity.y * gravityScale * dt;

            previousPosition = transform.position;
            // The transform is moved directly on each fixed step; in the game the kinematic motor
            // applies the velocity through its own update callbacks.
            Vector3 pos = transform.position + velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            bool wasGrounded = isGrounded;
            // Only this height test decides grounding, and nothing blocks sideways movement; the
            // game's motor finds ground and walls by sweeping the capsule through colliders.
            if (pos.y <= 0f && velocity.y <= 0f && !mustUnground)
            {
                Vector3 landing = velocity;
                pos.y = 0f;
                if (velocity.y < 0f) velocity.y = 0f;
                isGrounded = true;
                lastGroundedTime = Time.fixedTime;
                if (!wasGrounded)
                {
                    jumpCount = 0;
                    disableAirControlUntilCollision = false;
                    var info = new HitGroundInfo { velocity = landing, position = pos, isValidForEffect = true };
                    if (NetworkServer.active) onHitGroundServer?.Invoke(info);
                    onHitGroundAuthority?.Invoke(info);
                }
            }
            else
            {
                isGrounded = pos.y <= 0f && !mustUnground && velocity.y <= 0f;
                if (pos.y < 0f) pos.y = 0f;
            }
            transform.position = pos;
        }
    }

    public partial class CharacterDirection : NetworkBehaviour
    {
        public Vector3 moveVector;
        public Transform targetTransform;
        public Animator modelAnimator;
        public float turnSpeed = 360f;
        public float yaw;
        public Vector3 forward
        {
            get => Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            set { value.y = 0f; if (value.sqrMagnitude > 0f) { yaw = Quaternion.LookRotation(value, Vector3.up).eulerAngles.y; Apply(); } }
        }
        void Start() { if (targetTransform) yaw = targetTransform.eulerAngles.y; }
        void Apply() { if (targetTransform) targetTransform.rotation = Quaternion.Euler(0f, yaw, 0f); }
        void Update()
        {
            Vector3 m = new Vector3(moveVector.x, 0f, moveVector.z);
            if (m.sqrMagnitude > 0f)
            {
                float want = Quaternion.LookRotation(m, Vector3.up).eulerAngles.y;
                yaw = Mathf.MoveTowardsAngle(yaw, want, turnSpeed * Time.deltaTime);
            }
            Apply();
        }
    }
}
