/*
 * Client-side HUD effect: Init hooks HUD.Awake to add a DodgeFlash to every HUD. Dodged records a
 * static timestamp and body that all instances share. Each HUD's Update compares that stamp with
 * the last one it showed, and when the dodger is its watched body it restarts an age clock. The
 * clock drives a fading red edge vignette and a banner that pops in, both built on first display,
 * with the texture generated once and shared.
 */
using RoR2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm
{
    //a successful dodge by the watched body: a burst of red over the
    //screen's edges and a banner naming it
    public class DodgeFlash : MonoBehaviour
    {
        /// <summary>
        /// Flash peaks at alpha 0.5 and lasts 0.7 s; the banner lasts 1.1 s.
        /// </summary>
        private const float flashPeak = 0.5f;
        private const float flashTime = 0.7f;
        private const float bannerTime = 1.1f;

        private static readonly Color flashColor = new Color(0.9f, 0.04f, 0.06f);
        private static readonly Color bannerColor = new Color(1f, 0.28f, 0.28f);

        /// <summary>
        /// Both this and `shown` start at -1, so nothing plays until the first Dodged call.
        /// </summary>
        private static float struckAt = -1f;
        private static GameObject struckBy;

        private static Texture2D vignette;

        private RoR2.UI.HUD hud;
        /// <summary>
        /// The last stamp this HUD showed, so each dodge plays once per HUD.
        /// </summary>
        private float shown = -1f;
        private GameObject lastTarget;
        /// <summary>
        /// Starts far past bannerTime, so nothing is visible at first.
        /// </summary>
        private float age = 99f;
        private RawImage image;
        private TextMeshProUGUI banner;

        public static void Init()
        {
            On.RoR2.UI.HUD.Awake += (orig, self) =>
            {
                orig(self);
                self.gameObject.AddComponent<DodgeFlash>().hud = self;
            };
        }

        public static void Dodged(GameObject body)
        {
            struckBy = body;
            // Unscaled time matches the unscaled age clock.
            struckAt = Time.unscaledTime;
        }

        private void Update()
        {
            var target = hud ? hud.targetBodyObject : null;
            if (target != lastTarget)
            {
                lastTarget = target;
                // Switching the watched body cancels a running flash.
                age = 99f;
            }
            //only a dodge by the watched body shows
            if (struckAt > shown && struckBy == target && target)
            {
                shown = struckAt;
                age = 0f;
            }
            age += Time.unscaledDeltaTime;

            var flashing = age < flashTime;
            var running = age < bannerTime;

            // The banner outlasts the flash, so this is reached only after bannerTime.
            if (!flashing && !running)
            {
                if (image) image.enabled = false;
                if (banner) banner.enabled = false;
                return;
            }
            if (!image && !Build()) return;

            if (flashing)
            {
                //the red burst fades out quadratically
                var fade = 1f - age / flashTime;
                image.enabled = true;
                // At age 0.35, fade is 0.5 and alpha is 0.5 * 0.25 = 0.125.
                image.color = new Color(flashColor.r, flashColor.g, flashColor.b, flashPeak * fade * fade);
            }
            else
            {
                image.enabled = false;
            }

            if (banner)
            {
                var t = age / bannerTime;
                //a brief overshoot pop at the start, then a steady fade
                var pop = 1f + 0.35f * Mathf.Clamp01(1f - age / 0.18f);
                banner.enabled = true;
                banner.rectTransform.localScale = Vector3.one * pop;
                // Alpha stays 1 for the first half of bannerTime, then falls linearly; at age
                // 0.825, t is 0.75 and alpha is 0.5.
                banner.color = new Color(bannerColor.r, bannerColor.g, bannerColor.b, Mathf.Clamp01((1f - t) * 2f));
            }
        }

        private bool Build()
        {
            if (!hud || !hud.mainContainer) return false;

            //a full-screen red vignette, ignore-layout so the HUD layout engine does not resize it
            var vGo = new GameObject("SasukeDodgeFlash", typeof(RectTransform));
            var vRt = vGo.GetComponent<RectTransform>();
            vRt.SetParent(hud.mainContainer.transform, false);
            vRt.anchorMin = Vector2.zero;
            vRt.anchorMax = Vector2.one;
            vRt.offsetMin = Vector2.zero;
            vRt.offsetMax = Vector2.zero;
            vRt.SetAsFirstSibling();
            vGo.AddComponent<LayoutElement>().ignoreLayout = true;
            image = vGo.AddComponent<RawImage>();
            image.texture = Vignette();
            image.raycastTarget = false;
            image.enabled = false;

            //the banner: a red word above the center, in the skill font
            var bGo = new GameObject("SasukeDodgeBanner", typeof(RectTransform));
            var bRt = bGo.GetComponent<RectTransform>();
            bRt.SetParent(hud.mainContainer.transform, false);
            bGo.AddComponent<LayoutElement>().ignoreLayout = true;
            bRt.anchorMin = bRt.anchorMax = new Vector2(0.5f, 0.5f);
            bRt.pivot = new Vector2(0.5f, 0.5f);
            // A 700 by 70 box placed 130 units above the screen center.
            bRt.anchoredPosition = new Vector2(0f, 130f);
            bRt.sizeDelta = new Vector2(700f, 70f);

            banner = bGo.AddComponent<TextMeshProUGUI>();
            //borrow the font from the first skill icon's text
            var icons = hud.skillIcons;
            // Prefers the stock text and falls back to the cooldown text; with neither, the text
            // component keeps its default font.
            var iconText = icons != null && icons.Length > 0 && icons[0]
                ? (icons[0].stockText ? icons[0].stockText : icons[0].cooldownText) : null;
            if (iconText)
            {
                banner.font = iconText.font;
            }
            banner.fontSize = 44;
            banner.fontStyle = FontStyles.Bold;
            banner.alignment = TextAlignmentOptions.Center;
            banner.raycastTarget = false;
            banner.enableWordWrapping = false;
            // The words come from a language token.
            banner.text = Language.GetString("QUANENIA_SASUKEMANGEKYOU_DODGE_PERFECT");
            banner.enabled = false;
            return true;
        }

        private static Texture2D Vignette()
        {
            if (vignette) return vignette;
            var w = 256;
            var h = 144;
            // A 256 by 144 texture matches a 16:9 screen, so stretching stays even.
            var texture = new Texture2D(w, h, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.name = "SasukeDodgeVignette";
            vignette = texture;
            var pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    //normalized so the corners reach the end of the gradient
                    var u = (x + 0.5f) / w * 2f - 1f;
                    var v = (y + 0.5f) / h * 2f - 1f;
                    //a squircle reaching the edges: flashes frame the screen instead of hiding near its corners
                    var metric = Mathf.Pow(Mathf.Pow(Mathf.Abs(u), 3f) + Mathf.Pow(Mathf.Abs(v), 3f), 1f / 3f);
                    // Transparent inside 0.6 and opaque by 1.1; an edge midpoint gives t 0.8,
                    // smoothed to 0.896.
                    var t = Mathf.Clamp01((metric - 0.6f) / 0.5f);
                    t = t * t * (3f - 2f * t);
                    // White with alpha only; the red comes from image.color.
                    pixels[y * w + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(t * 255f));
                }
            vignette.SetPixels32(pixels);
            // Dropping the CPU copy means the texture can't be read or rewritten, which is why it
            // is built only once.
            vignette.Apply(updateMipmaps: false, makeNoLongerReadable: true);
            return vignette;
        }
    }
}
