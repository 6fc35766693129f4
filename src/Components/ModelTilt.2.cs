using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    // Tilts the model to a pitch set by the body. Applied in LateUpdate, after the model's transform has been
    // written for the frame. The rotation is about a pivot above the model's origin, so the origin is moved
    // to keep that pivot in place.
    public class ModelTilt : MonoBehaviour
    {
        // Height of the rotation pivot above the model's origin.
        private const float pivotHeight = 0.9f;
        /// <summary>
        /// Eases about 14/s: at 60 fps each frame closes roughly 21% of the remaining gap,
        /// independent of frame rate.
        /// </summary>
        private const float easeRate = 14f;
        private const float maxPitch = 80f;

        private Quaternion target = Quaternion.identity;
        private Quaternion current = Quaternion.identity;
        private Transform restParent;
        private Vector3 restPosition;
        private Quaternion restRotation;
        private bool tilted;

        public static void Set(GameObject bodyObject, float pitch)
        {
            ModelLocator locator = bodyObject ? bodyObject.GetComponent<ModelLocator>() : null;
            ModelTilt tilt = locator && locator.modelTransform ? locator.modelTransform.GetComponent<ModelTilt>() : null;
            // Pitch is clamped to plus or minus 80 degrees so the model can never flip over.
            if (tilt) tilt.target = Quaternion.Euler(Mathf.Clamp(pitch, -maxPitch, maxPitch), 0f, 0f);
        }

        // Negative when the direction points up, as an Euler pitch about x expects.
        public static float PitchOf(Vector3 direction) => -Mathf.Asin(Mathf.Clamp(direction.normalized.y, -1f, 1f)) * Mathf.Rad2Deg;

        private void Awake()
        {
            // The rest pose is captured once; tilting is always applied on top of it, never
            // accumulated.
            restParent = transform.parent;
            restPosition = transform.localPosition;
            restRotation = transform.localRotation;
        }

        private void LateUpdate()
        {
            // A reparented model has a different rest pose, so writing the stored one would snap
            // it to the wrong place.
            if (transform.parent != restParent)
            {
                // The model has been moved under another parent; stop tilting it.
                enabled = false;
                return;
            }
            bool upright = Quaternion.Angle(target, Quaternion.identity) < 0.1f;
            // While upright and untilted it does nothing, leaving the transform to other writers.
            if (!tilted & upright) return;
            current = Quaternion.Slerp(current, target, 1f - Mathf.Exp(-easeRate * Time.deltaTime));
            // Once back within half a degree it snaps exactly to rest, so easing never leaves a
            // tiny residual tilt.
            if (upright && Quaternion.Angle(current, Quaternion.identity) < 0.5f)
            {
                current = Quaternion.identity;
                tilted = false;
                transform.localPosition = restPosition;
                transform.localRotation = restRotation;
                return;
            }
            tilted = true;
            Vector3 pivot = Vector3.up * pivotHeight;
            transform.localRotation = restRotation * current;
            // Offsets the origin by the pivot's displacement: a tilt that swings the 0.9 point
            // forward moves the origin back by the same amount.
            transform.localPosition = restPosition + restRotation * (pivot - current * pivot);
        }
    }
}
