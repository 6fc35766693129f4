using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components {
    // Air move bookkeeping, reset on landing. The time of the last strike is kept so a strike still following through
    // can be told from a new one.
    public class AirChain : MonoBehaviour {
        public int hits;
        public bool spent;
        /// <summary>
        /// Starting at negative infinity makes Striking false until the first strike.
        /// </summary>
        private float struck = float.NegativeInfinity;
        private CharacterMotor motor;

        public static AirChain Get(GameObject body) {
            AirChain component = body.GetComponent<AirChain>();
            return component ? component : body.AddComponent<AirChain>();
        }

        public void Struck() { struck = Time.fixedTime; }

        /// <summary>
        /// Fixed time is used so the check matches physics steps. The result is true for `seconds`
        /// after the last Struck call, including the end point.
        /// </summary>
        public bool Striking(float seconds) { return Time.fixedTime - struck <= seconds; }

        // true when the aim points at least the given angle below the horizon
        public static bool LookingDown(Vector3 aim, float degrees) {
            // A near-zero aim never counts as looking down. At 30 degrees, the normalized y must
            // be at most -0.5.
            return aim.sqrMagnitude > 0.0001f && aim.normalized.y <= -Mathf.Sin(degrees * Mathf.Deg2Rad);
        }

        private void Awake() { motor = GetComponent<CharacterMotor>(); }

        private void FixedUpdate() {
            if (motor && motor.isGrounded) {
                hits = 0;
                spent = false;
                struck = float.NegativeInfinity;  // the strike a landing followed is no longer in the air
            }
        }
    }
}
