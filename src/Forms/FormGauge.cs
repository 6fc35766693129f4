using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Forms
{
    // The form gauge of a body, kept on the server and mirrored into the gauge buff's stacks for every machine.
    public class FormGauge : MonoBehaviour
    {
        public float value;
        CharacterBody body;

        // Null for a body without a form.
        public static FormGauge Of(CharacterBody body)
        {
            if (FormController.DefinitionOf(body) == null) return null;
            FormGauge gauge = body.GetComponent<FormGauge>();
            if (!gauge) (gauge = body.gameObject.AddComponent<FormGauge>()).body = body;
            return gauge;
        }

        public static void Add(CharacterBody body, float amount)
        {
            FormGauge gauge = Of(body);
            if (!gauge) return;
            gauge.Set(gauge.value + amount);
            // Spent or drained to nothing: the run no longer counts for FormUnlock.
            if (amount < 0f && gauge.value <= 0f && body.master) FormUnlock.emptied.Add(body.master);
        }

        internal void Set(float to)
        {
            FormDefinition definition = FormController.DefinitionOf(body);
            value = Mathf.Clamp(to, 0f, definition.gaugeMax);
            // Rounded up, so no stacks means an empty gauge.
            body.SetBuffCount(definition.gaugeBuff.buffIndex, Mathf.CeilToInt(value));
        }
    }
}
