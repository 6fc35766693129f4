/*
 * Draws a client-side HUD vignette that fades in while the HUD's watched body is blind. A hook on
 * HUD.Awake attaches one overlay per HUD. Update eases alpha toward 1 in a quarter second when
 * blind, or toward 0 over about 0.83 s otherwise. It builds the full-screen image lazily and
 * pulses its zoom in a double heartbeat. The vignette texture is generated once and shared by
 * every overlay.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;

public class BlindOverlay : MonoBehaviour
{
    const float windowInner = 0.16f;
    const float windowOuter = 0.62f;
    const float windowVeil = 0.42f;
    const float darkness = 0.99f;
    const float beatSwell = 0.07f;
    const float beatRate = 1.3f;

    static Texture2D vignette;

    HUD hud;
    GameObject lastTarget;
    CharacterBody targetBody;
    RawImage image;
    float alpha;

    public static void Init() => On.RoR2.UI.HUD.Awake += HUD_Awake;

    static void HUD_Awake(On.RoR2.UI.HUD.orig_Awake orig, HUD self)
    {
        orig(self);
        self.gameObject.AddComponent<BlindOverlay>().hud = self;
    }

    void Update()
    {
        GameObject target = hud ? hud.targetBodyObject : null;
        // The body lookup is redone only when the HUD's target changes.
        if (target != lastTarget)
        {
            lastTarget = target;
            targetBody = target ? target.GetComponent<CharacterBody>() : null;
        }

        bool blind = MangekyouContent.IsBlind(targetBody);
        alpha = Mathf.MoveTowards(alpha, blind ? 1f : 0f,
            Time.unscaledDeltaTime * (blind ? 4f : 1.2f));
        if (alpha <= 0f)
        {
            if (image) image.enabled = false;
            return;
        }

        // Build fails while the HUD has no main container, so the build is retried on the next
        // frame.
        if (!image && !Build()) return;
        image.enabled = true;
        image.color = new Color(1f, 1f, 1f, alpha);

        float phase = Mathf.Repeat(Time.unscaledTime * beatRate, 1f);
        // At 1.3 beats per second a cycle lasts about 0.77 s. The first pulse fills phase 0 to
        // 0.18, and a second pulse at 60% height fills 0.22 to 0.40.
        float swell = Mathf.Max(Pulse(phase, 0f), 0.6f * Pulse(phase, 0.22f));

        RectTransform rt = (RectTransform)image.transform;
        // The UV width is scaled by the aspect ratio to keep the vignette round. At 16:9 and zoom
        // 1, u runs from about −0.39 to 1.39, and clamp wrapping stretches the dark edge pixels
        // over that margin.
        float frame = rt.rect.height > 1f ? rt.rect.width / rt.rect.height : 16f / 9f;
        // At full swell the zoom is 1/1.07 ≈ 0.935, which samples a smaller area and so enlarges
        // the vignette.
        float zoom = 1f / (1f + beatSwell * swell);
        image.uvRect = new Rect(0.5f - 0.5f * frame * zoom, 0.5f - 0.5f * zoom,
            frame * zoom, zoom);
    }

    static float Pulse(float phase, float start)
    {
        float t = (phase - start) / 0.18f;
        // A half sine wave spanning 0.18 of the phase, and zero outside it.
        return t is <= 0f or >= 1f ? 0f : Mathf.Sin(t * Mathf.PI);
    }

    bool Build()
    {
        if (!hud || !hud.mainContainer) return false;

        GameObject overlay = new("SasukeBlindOverlay", typeof(RectTransform));
        RectTransform rt = overlay.GetComponent<RectTransform>();
        rt.SetParent(hud.mainContainer.transform, false);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        // Placed first among its siblings, so other HUD elements draw on top of it.
        rt.SetAsFirstSibling();

        image = overlay.AddComponent<RawImage>();
        image.texture = Vignette();
        // Keeps the overlay from catching UI clicks.
        image.raycastTarget = false;
        return true;
    }

    static Texture2D Vignette()
    {
        if (vignette) return vignette;
        const int size = 256;
        Texture2D texture = new(size, size, TextureFormat.RGBA32, false)
        {
            name = "SasukeBlindVignette",
            wrapMode = TextureWrapMode.Clamp,
        };
        vignette = texture;

        Color32[] pixels = new Color32[size * size];
        Color deepCrimson = new(0.10f, 0f, 0.015f);
        Color bloodRed = new(0.22f, 0.005f, 0.02f);
        Color blackClot = new(0.012f, 0f, 0.004f);
        for (int y = 0; y < size; y++)
        for (int x = 0; x < size; x++)
        {
            // Maps pixel centres to −1..1, so the magnitude is the distance from the centre.
            Vector2 uv = new((x + 0.5f) / size * 2f - 1f, (y + 0.5f) / size * 2f - 1f);
            float edge = Mathf.SmoothStep(0f, 1f,
                Mathf.InverseLerp(windowInner, windowOuter, uv.magnitude));
            // A two-part gradient: crimson to blood red up to edge 0.5, then blood red to near
            // black.
            Color ink = edge < 0.5f
                ? Color.Lerp(deepCrimson, bloodRed, edge * 2f)
                : Color.Lerp(bloodRed, blackClot, edge * 2f - 1f);
            ink.a = Mathf.Lerp(windowVeil, darkness, edge);
            pixels[y * size + x] = ink;
        }
        vignette.SetPixels32(pixels);
        vignette.Apply();
        return vignette;
    }
}
