/*
 * Scales a light by a fresh random factor between min and max on every frame.
 */
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    // Wavers a light's intensity every frame.
    public class LightFlicker : MonoBehaviour
    {
        public float min = 0.45f;
        public float max = 1.4f;
        private Light lightSource;
        private float intensity;

        private void Awake()
        {
            lightSource = GetComponent<Light>();
            intensity = lightSource ? lightSource.intensity : 0f;
        }

        private void Update()
        {
            // Multiplies the intensity saved in Awake, so the changes don't build up over frames.
            if (lightSource) lightSource.intensity = intensity * Random.Range(min, max);
        }
    }
}
