using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components {
    // Emits for emitFor seconds, then stops and removes itself once the trail has faded out.
    public class FadingTrail : MonoBehaviour {
        public float emitFor = 0.4f;
        private TrailRenderer trail;
        private float age;

        private void Awake() { trail = GetComponent<TrailRenderer>(); }

        private void Update() {
            age += Time.deltaTime;
            if (!trail || age < emitFor) return;
            trail.emitting = false;
            // The object is only removed after trail.time more seconds, so the segments already
            // drawn can fade out. With the defaults and a trail time of 0.3, that is at 0.7 s.
            if (age > emitFor + trail.time) Destroy(gameObject);
        }
    }
}
