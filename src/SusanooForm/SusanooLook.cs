/*
 * Drives the Susanoo parts on a character model. Awake finds the renderers named in two part
 * lists, gives each its own material copy, sorts them into stage 0 and stage 1 and hides them.
 * Show turns the current stage on or off. LateUpdate then animates it every frame through the
 * shaders' _Build and _Intensity values, building the figure up from below the feet over half a
 * second, or fading it over 0.45 s and then deactivating it. While the figure shows, LateUpdate
 * also shrinks the rider's Root. Nock and HideArrow feed the glowing arrow and its point light,
 * and ArrowPoint and BowPoint return the point to fire from.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm {
    /// <summary>Shows the Susanoo parts of the model in two stages (0 the hologram, 1 the knight):
    /// builds them up from the feet, fades them out, shrinks the rider while shown and lights the
    /// arrow's tip while the bow is drawn.</summary>
    public class SusanooLook : MonoBehaviour {
        const float buildTime = 0.5f;
        const float fadeTime = 0.45f;

        /// <summary>
        /// Build height of stage 0; LateUpdate uses 7.722 for stage 1.
        /// </summary>
        const float height = 5.499f;

        /// <summary>
        /// Index 0 holds the SusanooRenderers parts and index 1 the EmsRenderers parts, matching
        /// the stage numbers.
        /// </summary>
        readonly List<GameObject>[] stageParts = { new List<GameObject>(), new List<GameObject>() };
        readonly List<Material>[] stageMaterials = { new List<Material>(), new List<Material>() };

        List<GameObject> parts => stageParts[stage];
        List<Material> materials => stageMaterials[stage];

        CharacterModel model;
        ChildLocator children;
        int stage;
        bool shown;
        bool active;
        /// <summary>
        /// Start times of the current show and hide; −10 puts them well in the past, so nothing is
        /// mid-build or mid-fade before the first Show.
        /// </summary>
        float since = -10f;
        float gone = -10f;
        /// <summary>Enlarges the build height; values below 1 count as 1.</summary>
        public float sizeScale = 1f;
        Material arrowMaterial;
        Color arrowRim;
        Transform arrowBase;
        Transform arrowTip;
        Light nockLight;
        float nockCharge;
        float arrowHiddenUntil = -10f;
        /// <summary>
        /// Scale of the rider's Root, relative to its saved scale, once the figure is fully built.
        /// </summary>
        const float riderScale = 0.72f;
        Transform rider;
        Vector3 riderSize = Vector3.one;
        bool riderShrunk;

        public static SusanooLook Of(CharacterBody body) {
            Transform holder = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            return holder ? holder.GetComponent<SusanooLook>() : null;
        }

        void Awake() {
            model = GetComponent<CharacterModel>();
            children = GetComponent<ChildLocator>();
            string[][] strips = { SusanooContent.SusanooRenderers, EmsContent.EmsRenderers };
            for (int piece = 0; piece < strips.Length; ++piece) {
                foreach (string name in strips[piece]) {
                    Transform found = children ? children.FindChild(name) : null;
                    Renderer renderer = found ? found.GetComponent<Renderer>() : null;
                    if (!renderer) { continue; }
                    stageParts[piece].Add(found.gameObject);
                    if (renderer.sharedMaterial) {
                        // Assigning a copy gives this model its own material, and sharedMaterial
                        // then returns that copy. So the edits below and the per-frame values stay
                        // off the material loaded from the bundle.
                        renderer.material = new Material(renderer.sharedMaterial);
                        // Eye materials get queue 3002, so they draw after the other transparent
                        // parts.
                        if (name == "SusanooEyes" || name == "EmsEyes") { renderer.sharedMaterial.renderQueue = 3002; }
                        stageMaterials[piece].Add(renderer.sharedMaterial);
                        if (name == "SusanooArrow" && renderer.sharedMaterial.HasProperty("_RimColor")) {
                            arrowMaterial = renderer.sharedMaterial;
                            // The arrow's original rim colour is kept as the base that UpdateNock
                            // brightens from.
                            arrowRim = arrowMaterial.GetColor("_RimColor");
                        }
                    }
                    // Parts start hidden; SetActive later turns on only the current stage's parts.
                    found.gameObject.SetActive(false);
                }
            }
            arrowBase = children ? children.FindChild("SusanooArrowBase") : null;
            arrowTip = children ? children.FindChild("SusanooArrowTip") : null;
            rider = children ? children.FindChild("Root") : null;
            if (rider) { riderSize = rider.localScale; }
        }

        void ShrinkRider(float scale) {
            if (!rider) { return; }
            // Values near 1 count as full size. The saved scale is written back only if a shrink
            // was applied, so otherwise Root is left alone.
            if (scale >= 0.999f) {
                if (riderShrunk) { rider.localScale = riderSize; }
                riderShrunk = false;
                return;
            }
            rider.localScale = riderSize * scale;
            riderShrunk = true;
        }

        /// <summary>Multiplies the _Alpha of every part's material by the given factor, up to 0.97.</summary>
        public void Solid(float boost) {
            // Compounds on every call, across both stages: an alpha of 0.5 boosted by 1.5 becomes
            // 0.75, and a second call gives 0.97 instead of 1.125.
            foreach (List<Material> list in stageMaterials) {
                foreach (Material material in list) {
                    if (material && material.HasProperty("_Alpha")) {
                        material.SetFloat("_Alpha", Mathf.Min(0.97f, material.GetFloat("_Alpha") * boost));
                    }
                }
            }
        }


        public void Show(bool on) => Show(on, stage);

        /// <summary>Stage 0 is the hologram, 1 the knight. Switching stages while shown swaps the
        /// parts at once and restarts the build.</summary>
        public void Show(bool on, int newStage) {
            newStage = Mathf.Clamp(newStage, 0, stageParts.Length - 1);
            // Already shown on another stage: the old parts are hidden, the new ones are shown and
            // the build restarts from the ground.
            if (on && shown && newStage != stage) {
                SetActive(false);
                stage = newStage;
                since = Time.time;
                SetActive(true);
            }
            // Not shown, including mid-fade: take the new stage and restart the build. If the
            // parts were still fading, SetActive(true) does nothing and the figure rebuilds from
            // the feet.
            if (on && !shown) {
                if (newStage != stage) {
                    SetActive(false);
                    stage = newStage;
                }
                since = Time.time;
                SetActive(true);
            }
            // Hiding only records the time; the parts stay active while LateUpdate fades them out.
            if (!on && shown) { gone = Time.time; }
            shown = on;
        }

        void SetActive(bool value) {
            // Guards against toggling twice. It acts on the current stage's list, which is why
            // Show deactivates before changing stage.
            if (active == value) { return; }
            active = value;
            foreach (GameObject piece in parts) {
                if (piece) { piece.SetActive(value); }
            }
        }

        void LateUpdate() {
            // Reapplied every frame while the hide lasts, squashing the arrow base to 0.001.
            if (arrowBase && Time.time < arrowHiddenUntil) { arrowBase.localScale = Vector3.one * 0.001f; }
            if (!active) {
                if (nockLight) { nockLight.enabled = false; }
                ShrinkRider(1f);
                return;
            }
            string visibility = model ? model.visibility.ToString() : "Visible";
            // Invisible and Cloaked models drive intensity to 0, so the figure and nock light
            // vanish with the character.
            bool reveal = visibility != "Invisible" && visibility != "Cloaked";
            float mat, intensity;
            if (shown) {
                // mat is the build progress over 0.5 s; while fading it stays at 1 and intensity
                // drops over 0.45 s instead.
                mat = Mathf.Clamp01((Time.time - since) / buildTime);
                intensity = 1f;
            } else {
                mat = 1f;
                intensity = 1f - Mathf.Clamp01((Time.time - gone) / fadeTime);
                if (intensity <= 0f) {
                    SetActive(false);
                    ShrinkRider(1f);
                    return;
                }
            }
            // Rider scale follows the build or the fade: 0.25 s into a build, mat is 0.5 and Root
            // sits at 0.86 of its size.
            ShrinkRider(Mathf.Lerp(1f, riderScale, shown ? mat : intensity));
            float groundZ = transform.position.y;
            float scale = (stage == 1 ? 7.722f : height) * Mathf.Max(1f, sizeScale);
            foreach (Material material in materials) {
                // _Build sweeps from 1 m below the model's origin to 1 m above the figure's top;
                // stage 1 at sizeScale 1 ends at y + 8.722.
                material.SetFloat("_Build", groundZ - 1f + mat * (scale + 2f));
                material.SetFloat("_Intensity", reveal ? intensity : 0f);
            }
            UpdateNock(reveal ? intensity : 0f);
        }

        /// <summary>0..1: how far the figure's bow is drawn.</summary>
        public void Nock(float charge) {
            // The value stays until changed, so the arrow remains lit until it is set to 0 or
            // hidden.
            nockCharge = Mathf.Clamp01(charge);
        }

        /// <summary>Hides the figure's arrow for a while. Repeatable: the longest request wins.</summary>
        public void HideArrow(float seconds) {
            // For example, hiding for 1 s and then for 0.3 s keeps the first deadline.
            arrowHiddenUntil = Mathf.Max(arrowHiddenUntil, Time.time + seconds);
        }

        /// <summary>The tip of the figure's arrow while it is shown, otherwise BowPoint.</summary>
        public static Vector3 ArrowPoint(CharacterBody body, Vector3 aim) {
            Transform look = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            SusanooLook own = look ? look.GetComponent<SusanooLook>() : null;
            // Uses the tip only when it is active in the hierarchy, the stage's parts are active
            // and no hide is pending.
            if (own && own.arrowTip && own.arrowTip.gameObject.activeInHierarchy && own.active && Time.time >= own.arrowHiddenUntil) {
                return own.arrowTip.position;
            }
            return BowPoint(body, aim);
        }

        /// <summary>Where the model's bow is, or, when it isn't shown, a point above the body's
        /// core and ahead along the flattened aim.</summary>
        public static Vector3 BowPoint(CharacterBody body, Vector3 aim) {
            if (!body) { return Vector3.zero; }
            Transform look = body.modelLocator ? body.modelLocator.modelTransform : null;
            ChildLocator loc = look ? look.GetComponent<ChildLocator>() : null;
            Transform bow = loc ? loc.FindChild("SusanooBow") : null;
            if (bow && bow.gameObject.activeInHierarchy) { return bow.position; }
            Vector3 ground = aim;
            ground.y = 0f;
            // A near-vertical aim, whose flat part is 0.1 or less for a unit vector, falls back to
            // the body's forward. The point lies about 1.64 m above the core and 2.2 m ahead.
            ground = ground.sqrMagnitude > 0.01f ? ground.normalized : body.transform.forward;
            return body.corePosition + Vector3.up * (1.4f * 1.17f) + ground * 2.2f;
        }

        /// <summary>Brightens the arrow's rim and lights its tip while the bow is drawn; range and
        /// strength grow with the draw.</summary>
        void UpdateNock(float intensity) {
            bool lit = nockCharge > 0f && shown && Time.time >= arrowHiddenUntil;
            if (arrowMaterial) {
                // the arrow's rim color brightened with the charge
                float brighten = lit ? 1f + 1.6f * nockCharge : 1f;
                // The rim is rewritten from the saved base every frame, so it returns to normal
                // when unlit; full charge gives 2.6 times the colour.
                arrowMaterial.SetColor("_RimColor",
                    new Color(arrowRim.r * brighten, arrowRim.g * brighten, arrowRim.b * brighten, arrowRim.a));
            }
            if (!lit || !arrowTip) {
                if (nockLight) { nockLight.enabled = false; }
                return;
            }
            if (!nockLight) {
                // Created on first need as a separate, unparented object and moved to the tip each
                // frame.
                nockLight = new GameObject("SusanooNockLight").AddComponent<Light>();
                nockLight.type = LightType.Point;
                nockLight.color = new Color(0.75f, 0.35f, 1f);
                nockLight.shadows = LightShadows.None;
            }
            nockLight.enabled = true;
            nockLight.transform.position = arrowTip.position;
            // Range runs from 6 to 12 m and intensity up to four times the reveal value: charge
            // 0.5 gives range 9 and 2.5 × intensity.
            nockLight.range = 6f + 6f * nockCharge;
            nockLight.intensity = intensity * (1f + 3f * nockCharge);
        }

        void OnDestroy() {
            // Destroys the material copies in the current stage's list and the unparented light,
            // which would otherwise outlive the model.
            foreach (Material material in materials) {
                if (material) { Object.Destroy(material); }
            }
            if (nockLight) { Object.Destroy(nockLight.gameObject); }
        }
    }
}
