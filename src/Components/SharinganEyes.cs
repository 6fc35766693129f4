/*
 * Once the model is found, a private copy of the eye material is put on the renderer named
 * SasukeEyes. Each frame, the copy's texture is set from blindness, the Susanoo and form checks,
 * and any timed Mangekyou window. A separate check watches the counter buff and, on each new gain,
 * plays the dodge feedback and may refund one utility stock. Mangekyou is the static entry point
 * other code uses to force the Mangekyou eyes for a time.
 */
using RoR2;
using UnityEngine;
using SasukeMangekyouMod.Forms;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components {
    // The eyes change with state: plain while blind, Mangekyou while Susanoo is up or the form is shown, Sharingan otherwise.
    // The eye material is copied once so its texture can be swapped. The counter flash fires on the rising edge of the counter buff.
    public class SharinganEyes : MonoBehaviour {
        private CharacterBody body;
        private SkillLocator skills;
        private ChildLocator childLocator;
        private CharacterModel model;
        private Material eyes;
        private Texture shown;
        private float mangekyouUntil;
        private bool hadCounter;
        private static readonly Color counterRim = new Color(3f, 0.25f, 0.25f, 1f);  // HDR
        private static readonly Color counterFill = new Color(0.25f, 0f, 0.03f, 0.5f);

        /// <summary>
        /// The window only ever grows. A 5 s call followed by a 2 s call still ends at the later 5
        /// s mark.
        /// </summary>
        public static void Mangekyou(GameObject bodyObject, float seconds) {
            SharinganEyes component = bodyObject ? bodyObject.GetComponent<SharinganEyes>() : null;
            if (component) component.mangekyouUntil = Mathf.Max(component.mangekyouUntil, Time.time + seconds);
        }

        private void Start() {
            body = GetComponent<CharacterBody>();
            skills = GetComponent<SkillLocator>();
            Transform modelTransform = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            // Without a model, eyes stays null. Texture swaps are then skipped, but the counter
            // check in Update still runs.
            if (!modelTransform) return;
            childLocator = modelTransform.GetComponent<ChildLocator>();
            model = modelTransform.GetComponent<CharacterModel>();
            KeepEyes();
        }

        /// <summary>
        /// Runs every frame. The copy is made only once. If the first SasukeEyes entry no longer
        /// holds the copy, the copy is put back and shown is reset so Update reapplies the texture.
        /// </summary>
        private void KeepEyes() {
            if (!model || model.baseRendererInfos == null) return;
            for (int i = 0; i < model.baseRendererInfos.Length; i++) {
                CharacterModel.RendererInfo info = model.baseRendererInfos[i];
                if (!info.renderer || info.renderer.name != "SasukeEyes" || !info.defaultMaterial) continue;
                if (!eyes) eyes = new Material(info.defaultMaterial);
                if (info.defaultMaterial == eyes) return;
                model.baseRendererInfos[i].defaultMaterial = eyes;
                info.renderer.sharedMaterial = eyes;
                shown = null;
                return;
            }
        }

        private void Update() {
            KeepEyes();
            bool blind = MangekyouForm.MangekyouContent.IsBlind(body);
            bool mangekyou = Time.time < mangekyouUntil || (body && body.HasBuff(SasukeBuffs.susanooActiveBuff)) || MangekyouForm.MangekyouContent.IsTransformed(body) || FormController.Shown(body);
            // Blindness takes priority only when the plain texture is loaded; otherwise the
            // Mangekyou or Sharingan choice applies.
            Texture wanted = blind && SasukeAssets.plainEyes ? SasukeAssets.plainEyes : mangekyou ? SasukeAssets.mangekyouEyes : SasukeAssets.sharinganEyes;
            // The texture is written only when the wanted one differs from the one last shown.
            if (eyes && wanted && wanted != shown) { shown = wanted; eyes.mainTexture = wanted; }

            bool counter = body && body.HasBuff(SasukeBuffs.counterBuff);
            // Fires once per gain of the buff: present now but absent on the previous frame.
            if (counter && !hadCounter) OnPerfectDodge();
            hadCounter = counter;
        }

        private void OnPerfectDodge() {
            Transform eyePoint = childLocator ? childLocator.FindChild("EyePoint") : null;
            if (eyePoint && SasukeAssets.sharinganFlashPrefab) Destroy(Object.Instantiate(SasukeAssets.sharinganFlashPrefab, eyePoint.position, eyePoint.rotation, eyePoint), 1f);
            if (SasukeAssets.counterFlashEffect) EffectManager.SpawnEffect(SasukeAssets.counterFlashEffect, new EffectData { origin = body.corePosition }, false);
            Afterimage.Spawn(gameObject, counterRim, counterFill, 0.6f);
            Util.PlaySound(SasukeSounds.perfectDodge, gameObject);
            Modules.StormVoice.Say(gameObject, SasukeVoiceLines.PerfectDodge, 0.35f, true);
            MangekyouForm.DodgeFlash.Dodged(gameObject);
            // A stock is added only with authority and only while the utility is below its maximum
            // stock.
            if (body.hasEffectiveAuthority && skills && skills.utility && skills.utility.stock < skills.utility.maxStock) skills.utility.AddOneStock();
        }

        private void OnDestroy() {
            // The material copy belongs to this component and is destroyed with it.
            if (eyes) Destroy(eyes);
        }
    }
}
