/*
 * Bends a model's left arm toward a world point for a short hold, over whatever pose the animation
 * left. Thrust adds the component to the model on first use, looks up the three arm bones once,
 * and stores the aim point and hold deadline. Each LateUpdate then eases a blend weight and passes
 * a blended target to Reach, a two-bone solver that rotates the upper and lower arm bones.
 */
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    /// <summary>
    /// The high execution order runs this LateUpdate after scripts with a lower order, so these
    /// bone rotations land on top of theirs.
    /// </summary>
    [DefaultExecutionOrder(9000)]
    public class EntonHand : MonoBehaviour
    {
        private const float thrustTime = 0.07f;
        private const float lowerTime = 0.22f;

        private Transform upper;
        private Transform lower;
        private Transform hand;

        private Vector3 point;
        private float weight;
        private float holdUntil;

        public static void Thrust(Transform model, Vector3 at, float hold)
        {
            if (!model) return;
            var h = model.GetComponent<EntonHand>();
            // Bones are searched only when the component is created; a missing bone stays null and
            // LateUpdate skips this model.
            if (!h)
            {
                h = model.gameObject.AddComponent<EntonHand>();
                h.upper = Bone(model, "2ssy00t0 l upperarm");
                h.lower = Bone(model, "2ssy00t0 l forearm");
                h.hand = Bone(model, "2ssy00t0 l hand");
            }
            h.point = at;
            h.holdUntil = Time.time + hold;
        }

        private static Transform Bone(Transform root, string name)
        {
            foreach (var t in root.GetComponentsInChildren<Transform>(true)) if (t.name == name) return t;
            return null;
        }

        private void LateUpdate()
        {
            bool hold = Time.time < holdUntil;
            // Weight rises to 1 in thrustTime while holding and falls to 0 in lowerTime
            // afterwards; at 60 fps a rising step is about 0.238, so full reach takes five frames.
            weight = Mathf.MoveTowards(weight, hold ? 1f : 0f, Time.deltaTime / (hold ? thrustTime : lowerTime));
            if (weight <= 0f || !upper || !lower || !hand) return;

            Vector3 shoulder = upper.position;
            Vector3 thrust = shoulder + (point - shoulder).normalized * 2f;
            Reach(Vector3.Lerp(hand.position, thrust, weight), -transform.up);
        }

        private void Reach(Vector3 target, Vector3 elbowHint)
        {
            float u = Vector3.Distance(upper.position, lower.position);
            float l = Vector3.Distance(lower.position, hand.position);
            if (u < 0.001f || l < 0.001f) return;

            Vector3 delta = target - upper.position;
            // Clamping keeps the target reachable, so the cosine below stays in range and the arm
            // never fully straightens.
            float dist = Mathf.Clamp(delta.magnitude, Mathf.Abs(u - l) + 0.01f, (u + l) * 0.999f);

            Vector3 uf = lower.position - upper.position;
            Vector3 lf = hand.position - lower.position;
            float kneeHave = Vector3.Angle(-uf, lf);
            // Law of cosines: with both bones 1 long and dist 1 the cosine is 0.5, giving a wanted
            // elbow angle of 60 degrees.
            float kneeWant = Mathf.Acos(Mathf.Clamp((u * u + l * l - dist * dist) / (2f * u * l), -1f, 1f)) * Mathf.Rad2Deg;
            Vector3 axis = Vector3.Cross(-uf, lf);
            if (axis.sqrMagnitude < 1e-8f) axis = Vector3.Cross(uf, elbowHint);
            if (axis.sqrMagnitude < 1e-8f) axis = Vector3.Cross(uf, Vector3.up);
            lower.rotation = Quaternion.AngleAxis(kneeWant - kneeHave, axis.normalized) * lower.rotation;

            upper.rotation = Quaternion.FromToRotation(hand.position - upper.position, delta) * upper.rotation;

            Vector3 dir = delta.normalized;
            // Twisting about the shoulder-to-target line turns the elbow toward the hint, below
            // the model, without moving the hand.
            Vector3 now = Vector3.ProjectOnPlane(lower.position - upper.position, dir);
            Vector3 want = Vector3.ProjectOnPlane(elbowHint, dir);
            if (now.sqrMagnitude > 1e-6f && want.sqrMagnitude > 1e-6f)
                upper.rotation = Quaternion.AngleAxis(Vector3.SignedAngle(now, want, dir), dir) * upper.rotation;
        }
    }
}
