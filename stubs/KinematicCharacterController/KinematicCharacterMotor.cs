// Stand-in for the character motor library (KinematicCharacterController): places the body and lets it leave the ground.
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public float mustUngroundTime;
        public Vector3 TransientPosition => transform.position;
        public void SetPosition(Vector3 position, bool bypassInterpolation = true) => transform.position = position;
        public void SetRotation(Quaternion rotation, bool bypassInterpolation = true) => transform.rotation = rotation;
        // The motor (CharacterMotor) must not snap to the ground while this time runs.
        public void ForceUnground(float time = 0.1f) => mustUngroundTime = Mathf.Max(mustUngroundTime, time);
        public bool MustUnground() => mustUngroundTime > 0f;
    }
}
