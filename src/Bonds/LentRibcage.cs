using R2API;
using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds
{
    /// <summary>
    /// The lend, seen: the Susanoo ribcage around a body for as long as it holds the lent Susanoo
    /// buff. It grows in quickly and shrinks away when the effect exits.
    /// </summary>
    public class LentRibcage : MonoBehaviour
    {
        const float growTime = 0.15f, shrinkTime = 0.25f;
        const float size = 1.1f;

        TemporaryVisualEffect visual;
        GameObject ribcage;
        float age = 0, shrinkAge = -1;

        public static void Register()
        {
            // The prefab is kept under an inactive holder so it never runs on its own.
            var holder = new GameObject("SasukeKizunaPrefabs");
            // The holder is inactive, so the prefab and its components don't run until
            // instantiated. DontDestroyOnLoad keeps it across scene loads.
            holder.SetActive(false);
            Object.DontDestroyOnLoad(holder);
            var prefab = new GameObject("SasukeLentRibcage");
            prefab.transform.SetParent(holder.transform, false);
            var scaled = new GameObject("Scaled");
            scaled.transform.SetParent(prefab.transform, false);

            var tve = prefab.AddComponent<TemporaryVisualEffect>();
            tve.visualTransform = scaled.transform;
            var timer = prefab.AddComponent<DestroyOnTimer>();
            timer.duration = 0.3f;
            // The timer runs only as an exit component. Its 0.3 s outlasts the 0.25 s shrink.
            timer.enabled = false;
            tve.enterComponents = System.Array.Empty<MonoBehaviour>();
            tve.exitComponents = new MonoBehaviour[] { timer };
            prefab.AddComponent<LentRibcage>();

            // Shown while the body holds the lent Susanoo buff.
            TempVisualEffectAPI.AddTemporaryVisualEffect(prefab, body => body && TakaKizuna.lentSusanooBuff && body.HasBuff(TakaKizuna.lentSusanooBuff), true, "");
        }

        void Start()
        {
            visual = GetComponent<TemporaryVisualEffect>();
            var body = visual && visual.healthComponent ? visual.healthComponent.body : null;
            var model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            // Without a model or prefab there is no ribcage, and Update does nothing.
            if (!model || !SasukeAssets.susanooPrefab) return;
            // Parented to the body's model.
            ribcage = Object.Instantiate(SasukeAssets.susanooPrefab, model);
            ribcage.transform.localPosition = Vector3.zero;
            ribcage.transform.localRotation = Quaternion.identity;
            // It starts at zero scale and grows in from Update.
            ribcage.transform.localScale = Vector3.zero;
            RoR2.Util.PlaySound(SasukeSounds.susanooBlock, body.gameObject);
        }

        void Update()
        {
            if (!ribcage) return;
            age += Time.deltaTime;
            // A shrinkAge below zero means no shrink has started. The exit state starts it once
            // and it isn't undone.
            if (shrinkAge < 0 && visual && visual.visualState == TemporaryVisualEffect.VisualState.Exit) shrinkAge = 0;
            float scale;
            if (shrinkAge >= 0)
            {
                shrinkAge += Time.deltaTime;
                // The shrink is linear: 0.125 s into it, the scale is 0.55.
                scale = size * Mathf.Clamp01(1 - shrinkAge / shrinkTime);
            }
            else
            {
                var t = Mathf.Clamp01(age / growTime);
                // The grow curve overshoots. The sine peaks at t=5/6, about 1.05 × size, then
                // settles to exactly size at t=1. Example: t=0.5 gives 0.809/0.951, about 0.85, so
                // a scale near 0.94.
                scale = size * (t < 1 ? Mathf.Sin(t * Mathf.PI * 0.6f) / Mathf.Sin(Mathf.PI * 0.6f) : 1);
            }
            ribcage.transform.localScale = Vector3.one * scale;
        }

        void OnDestroy()
        {
            if (ribcage) Object.Destroy(ribcage);
        }
    }
}
