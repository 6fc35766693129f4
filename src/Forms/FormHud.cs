/*
 * Adds a form icon and gauge bar to every HUD when the HUD wakes, then refreshes them each frame.
 * Each Update reads the HUD's target body, looks up its form definition through FormController,
 * and reads the count of the gauge buff's stacks. It shows or hides both images depending on
 * whether there is a form, and otherwise sets their sprite, tooltip, colour and fill. Init must
 * run once to install the hook. Start builds the two images under the HUD's main container before
 * any Update uses them.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SasukeMangekyouMod.Forms
{
    // The form gauge on the HUD: the form's icon above a bar filled as the gauge, for a body that has a form.
    public class FormHud : MonoBehaviour
    {
        HUD hud;
        Image icon, bar;
        TooltipProvider tooltip;

        public static void Init()
        {
            On.RoR2.UI.HUD.Awake += (orig, self) =>
            {
                orig(self);
                // The HUD reference is set right after AddComponent. Start runs later, before the
                // first Update, so Part can already reach the main container.
                self.gameObject.AddComponent<FormHud>().hud = self;
            };
        }

        void Start()
        {
            icon = Part("FormIcon", new Vector2(0f, 150f), new Vector2(40f, 40f));
            tooltip = icon.gameObject.AddComponent<TooltipProvider>();
            bar = Part("FormGauge", new Vector2(0f, 120f), new Vector2(200f, 10f));
            bar.type = Image.Type.Filled;
            bar.fillMethod = Image.FillMethod.Horizontal;
        }

        Image Part(string name, Vector2 position, Vector2 size)
        {
            RectTransform rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(hud.mainContainer.transform, false);
            // Both images are anchored at the bottom centre of the container, so the positions are
            // upward offsets: the icon sits 150 up and the bar 120 up.
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0f);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return rect.gameObject.AddComponent<Image>();
        }

        void Update()
        {
            CharacterBody body = hud.targetBodyObject ? hud.targetBodyObject.GetComponent<CharacterBody>() : null;
            FormDefinition definition = FormController.DefinitionOf(body);
            icon.enabled = bar.enabled = definition != null;
            if (definition == null) return;
            // The stack count is read instead of the gauge component because the stacks reach
            // every machine. It is the gauge value rounded up, so 12.3 reads as 13.
            int gauge = body.GetBuffCount(definition.gaugeBuff);
            int phase = definition.PhaseOf(body);
            // When phaseIcons is set, it needs an entry for every phase that PhaseOf can return.
            icon.sprite = definition.phaseIcons != null ? definition.phaseIcons[phase] : definition.icon;
            // The shown phase's name and description, or the form's own where the phase has none.
            tooltip.titleToken = definition.phaseNameTokens?[phase] ?? definition.nameToken;
            tooltip.bodyToken = definition.phaseDescriptionTokens?[phase] ?? definition.descriptionToken;
            tooltip.titleColor = definition.color;
            // Grey until the gauge holds enough to enter.
            icon.color = gauge >= definition.enterThreshold || body.HasBuff(definition.formBuff) ? Color.white : Color.gray;
            bar.color = definition.color;
            // For example, 37 stacks with a gaugeMax of 100 fill 0.37 of the bar. The division
            // stays fractional because gaugeMax is a float.
            bar.fillAmount = gauge / definition.gaugeMax;
        }
    }
}
