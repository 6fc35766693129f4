/*
 * Dims a light linearly from the intensity it had in Awake down to zero over duration, restarting
 * on each OnEnable. AddTo attaches a fade to every Light under a prefab.
 */
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    // Fades a light's intensity to zero over `duration`, restarting each time it is enabled.
    public class LightFade : MonoBehaviour
    {
        public float duration = 0.3f;
        private Light lightSource;
        private float intensity, age;

        private void Awake()
        {
            lightSource = GetComponent<Light>();
            // The starting intensity becomes the peak that each fade begins from.
            intensity = lightSource ? lightSource.intensity : 0f;
        }

        private void OnEnable()
        {
            age = 0f;
            if (lightSource) lightSource.intensity = intensity;
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Example: duration 0.3 at age 0.15 gives half intensity. The clamp holds it at zero
            // afterwards.
            if (lightSource) lightSource.intensity = intensity * Mathf.Clamp01(1f - age / duration);
        }

        public static void AddTo(GameObject prefab, float duration)
        {
            if (!prefab) return;
            // Passes true so lights on inactive children get a fade as well.
            foreach (Light light in prefab.GetComponentsInChildren<Light>(true)) light.gameObject.AddComponent<LightFade>().duration = duration;
        }
    }
}
