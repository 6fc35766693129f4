/*
 * Client-side HUD effect: Init hooks HUD.Awake so every HUD gets a BlindOverlay. Each frame the
 * overlay checks whether the HUD's watched body is blind and moves an alpha toward 1 or 0. While
 * the alpha is above zero, it lazily builds a full-screen RawImage and pulses its uvRect. The
 * vignette texture is generated on the first build and shared, and unscaled time keeps fades and
 * beats running while the game is paused or slowed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm
{
    public class BlindOverlay : MonoBehaviour
    {
        //blindness: the screen darkens around a dim crimson window while the watched body is blind
        private const float windowInner = 0.16f;
        private const float windowOuter = 0.62f;
        private const float windowVeil = 0.42f;
        private const float darkness = 0.99f;
        /// <summary>
        /// At a full beat the view zooms by 7%, and 1.3 beats happen per second.
        /// </summary>
        private const float beatSwell = 0.07f;
        private const float beatRate = 1.3f;

        private static Texture2D vignette;

        private RoR2.UI.HUD hud;
        /// <summary>
        /// The body is cached so GetComponent runs only when the watched object changes.
        /// </summary>
        private GameObject lastTarget;
        private RoR2.CharacterBody targetBody;
        private RawImage image;
        private float alpha;

        public static void Init()
        {
            On.RoR2.UI.HUD.Awake += HUD_Awake;
        }

        private static void HUD_Awake(On.RoR2.UI.HUD.orig_Awake orig, RoR2.UI.HUD self)
        {
            orig(self);
            self.gameObject.AddComponent<BlindOverlay>().hud = self;
        }

        private void Update()
        {
            var target = hud ? hud.targetBodyObject : null;
            if (target != lastTarget)
            {
                lastTarget = target;
                targetBody = target ? target.GetComponent<RoR2.CharacterBody>() : null;
            }

            var blind = MangekyouContent.IsBlind(targetBody);
            // Fades in at 4 per second (about 0.25 s) and out at 1.2 per second (about 0.83 s).
            alpha = Mathf.MoveTowards(alpha, blind ? 1f : 0f, Time.unscaledDeltaTime * (blind ? 4f : 1.2f));

            if (alpha <= 0f)
            {
                if (image) image.enabled = false;
                return;
            }
            // Build fails while the HUD lacks a main container and is retried next frame.
            if (!image && !Build()) return;

            image.enabled = true;
            image.color = new Color(1f, 1f, 1f, alpha);

            //beat: the window pulses like a heart, briefly opening and ringing
            var phase = Mathf.Repeat(Time.unscaledTime * beatRate, 1f);
            // A main pulse at phase 0 and a second at 0.22 with 60% height; each lasts 0.18 of a
            // cycle.
            var beat = Mathf.Max(Pulse(phase, 0f), 0.6f * Pulse(phase, 0.22f));
            var visible = image.rectTransform.rect;
            // Falls back to 16:9 while the rect has no layout yet.
            var aspect = visible.height > 1f ? visible.width / visible.height : 1.7777778f;
            var scale = 1f / (1f + beatSwell * beat);
            // Width is aspect * scale, so the square texture keeps a round window on any screen
            // shape. A smaller scale zooms in: a full beat gives 1 / 1.07 ≈ 0.935. Clamp wrap
            // extends the near-black edge pixels beyond 0..1.
            image.uvRect = new Rect(0.5f - 0.5f * aspect * scale, 0.5f - 0.5f * scale, aspect * scale, scale);
        }

        private static float Pulse(float phase, float start)
        {
            // A half sine lasting 0.18 of the cycle from `start`; phase 0.09 gives t 0.5 and a
            // peak of 1.
            var t = (phase - start) / 0.18f;
            return t <= 0f || t >= 1f ? 0f : Mathf.Sin(t * Mathf.PI);
        }

        private bool Build()
        {
            if (!hud || !hud.mainContainer) return false;
            var go = new GameObject("SasukeBlindOverlay", typeof(RectTransform));
            var rt = go.GetComponent<RectTransform>();
            rt.SetParent(hud.mainContainer.transform, false);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            // As the first sibling it draws behind the other HUD elements.
            rt.SetAsFirstSibling();
            image = go.AddComponent<RawImage>();
            image.texture = Vignette();
            image.raycastTarget = false;
            return true;
        }

        //built once and shared by every HUD
        private static Texture2D Vignette()
        {
            if (vignette) return vignette;
            var size = 256;
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texture.name = "SasukeBlindVignette";
            texture.wrapMode = TextureWrapMode.Clamp;
            vignette = texture;

            //square map in UV space, stretched to the screen's aspect by uvRect
            var pixels = new Color32[size * size];
            var crimson = new Color(0.22f, 0.005f, 0.02f);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // Maps each pixel center into -1..1 on both axes.
                    var p = new Vector2((x + 0.5f) / size * 2f - 1f, (y + 0.5f) / size * 2f - 1f);
                    var t = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(windowInner, windowOuter, p.magnitude));

                    //three-stop ramp: dark red at the center, crimson between, near-black at the edges
                    var dark = new Color(0.10f, 0f, 0.015f);
                    var deep = new Color(0.012f, 0f, 0.004f);
                    var tone = t < 0.5f ? Color.Lerp(dark, crimson, t * 2f) : Color.Lerp(crimson, deep, t * 2f - 1f);
                    // Alpha runs from 0.42 in the window to 0.99 at the edges.
                    tone.a = Mathf.Lerp(windowVeil, darkness, t);
                    pixels[y * size + x] = tone;
                }
            vignette.SetPixels32(pixels);
            vignette.Apply();
            return vignette;
        }
    }
}
