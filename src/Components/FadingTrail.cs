using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    // Lets a trail emit for a short while, then stops it and destroys the object once the trail
    // has faded out.
    public class FadingTrail : MonoBehaviour
    {
        public float emitFor = 0.4f;
        TrailRenderer trail;
        float age;

        void Awake()
        {
            trail = GetComponent<TrailRenderer>();
        }

        void Update()
        {
            age += Time.deltaTime;
            if (!trail || age < emitFor) return;
            trail.emitting = false;
            // Destroyed once the trail's time has passed after emitting stopped, so the last
            // segment fades out fully. With emitFor 0.4 and time 0.5, that happens after 0.9 s.
            if (age > emitFor + trail.time) Destroy(gameObject);
        }
    }
}
