/*
 * Pitches a character's model about a point 0.9 units up its local axis, easing toward a target
 * angle that Set writes from outside. LateUpdate moves the current tilt toward the target and
 * shifts the position so the pivot stays put. Once the model is back near level, it restores the
 * saved rest pose and does no more work.
 */
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components {
    public class ModelTilt : MonoBehaviour {
        private const float pivotHeight = 0.9f;

        private const float easeRate = 14f;

        private const float maxPitch = 80f;

        private Quaternion target = Quaternion.identity;
        private Quaternion current = Quaternion.identity;

        private Transform restParent;
        private Vector3 restPosition;
        private Quaternion restRotation;
        private bool tilted;

        /// <summary>
        /// Finds the ModelTilt through the body's ModelLocator and does nothing if either is
        /// missing; pitch is clamped, so 120 becomes 80.
        /// </summary>
        public static void Set(GameObject bodyObject, float pitch) {
            var locator = bodyObject ? bodyObject.GetComponent<RoR2.ModelLocator>() : null;
            var model = locator && locator.modelTransform ? locator.modelTransform.GetComponent<ModelTilt>() : null;
            if (model) model.target = Quaternion.Euler(Mathf.Clamp(pitch, -maxPitch, maxPitch), 0f, 0f);
        }

        /// <summary>Degrees to pitch the model the way a thing travels: down when it falls.</summary>
        public static float PitchOf(Vector3 direction) => -Mathf.Asin(Mathf.Clamp(direction.normalized.y, -1f, 1f)) * Mathf.Rad2Deg;

        private void Awake() {
            this.restParent = this.transform.parent;
            this.restPosition = this.transform.localPosition;
            this.restRotation = this.transform.localRotation;
        }

        private void LateUpdate() {
            // A new parent makes the saved rest pose meaningless, so the component disables
            // itself.
            if (this.transform.parent != this.restParent) { this.enabled = false; return; }
            bool settled = Quaternion.Angle(this.target, Quaternion.identity) < 0.1f;
            if (!this.tilted && settled) return;

            // Frame-rate independent easing: at 1/60 s the step is 1 − e^(−0.233) ≈ 0.21 of the
            // remaining angle.
            this.current = Quaternion.Slerp(this.current, this.target, 1f - Mathf.Exp(-easeRate * Time.deltaTime));
            if (settled && Quaternion.Angle(this.current, Quaternion.identity) < 0.5f) {
                this.current = Quaternion.identity;
                this.tilted = false;
                this.transform.localPosition = this.restPosition;
                this.transform.localRotation = this.restRotation;
                return;
            }
            this.tilted = true;

            var pivot = Vector3.up * pivotHeight;
            this.transform.localRotation = this.restRotation * this.current;
            // Rotating about the origin would swing the pivot away; this offset moves it back.
            this.transform.localPosition = this.restPosition
                + this.restRotation * (pivot - (this.current * pivot));
        }
    }
}
