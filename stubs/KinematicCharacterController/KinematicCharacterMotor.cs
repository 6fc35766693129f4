// Stand-in for the character motor library (KinematicCharacterController): places the body and lets it leave the ground.
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public float mustUngroundTime;
        public CapsuleCollider Capsule => GetComponent<CapsuleCollider>();
        public float CurrentCapsuleRadius => Capsule ? Capsule.radius : 0.5f;
        public float CurrentCapsuleHeight => Capsule ? Capsule.height : 2f;
        public float CurrentCapsuleYOffset => Capsule ? Capsule.center.y : 1f;
        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            var c = Capsule;
            if (!c) return;
            c.radius = radius; c.height = Mathf.Max(height, radius * 2f); c.center = new Vector3(0f, yOffset, 0f);
        }
        public void SetPosition(Vector3 position, bool bypassInterpolation = true) => transform.position = position;
        // The motor (CharacterMotor) must not snap to the ground while this time runs.
        public void ForceUnground(float time = 0.1f) => mustUngroundTime = Mathf.Max(mustUngroundTime, time);
    }

    // The game's character motor derives from this: it owns the kinematic motor on the same object.
    public abstract class BaseCharacterController : UnityEngine.Networking.NetworkBehaviour
    {
        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();
    }
}
