/*
 * Keeps one body's form in step with its loadout, key and gauge. Definitions are registered per
 * body name in a static table, and DefinitionOf picks the one in force from the loadout on every
 * call. On the authoritative player, Update turns the key into an enter or exit state on the Body
 * machine, ServerEnter and ServerExit add or remove the form buff and run the definition's hooks,
 * and FixedUpdate drains the gauge on the server and exits when it is empty. Show, reached through
 * ShowNow, puts the skills, animator value, camera, model scale and aura on or off, and Apply
 * repeats them when the phase changes.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Forms
{
    // The form on a body: the key enters and leaves it, the gauge drains while it holds, and the
    // form's skills and look are put on when it is shown and taken off when it is not.
    public class FormController : MonoBehaviour
    {
        /// <summary>
        /// Shared by every controller, keyed by body name; one body may have several definitions,
        /// tried in registration order.
        /// </summary>
        static readonly Dictionary<string, List<FormDefinition>> definitions = new Dictionary<string, List<FormDefinition>>();

        CharacterBody body;
        /// <summary>
        /// The definition whose look is on, or null when none is shown.
        /// </summary>
        FormDefinition shown;
        int phase;
        /// <summary>
        /// Exactly the defs this controller put on each slot, so they can be taken off again.
        /// </summary>
        readonly SkillDef[] overrides = new SkillDef[4];
        GameObject aura;
        CameraTargetParams.CameraParamsOverrideHandle cameraHandle;

        public static void Register(FormDefinition definition)
        {
            // The first registration for a name creates its list; registering the same definition
            // twice adds it twice.
            if (!definitions.TryGetValue(definition.bodyName, out List<FormDefinition> list))
                definitions[definition.bodyName] = list = new List<FormDefinition>();
            list.Add(definition);
        }

        // The form in force: the body's first one whose choice its loadout holds, read on each call
        // since the choices are set after registration.
        public static FormDefinition DefinitionOf(CharacterBody body)
        {
            // A null body, or a body name with no registrations, gives null.
            if (!body || !definitions.TryGetValue(BodyCatalog.GetBodyName(body.bodyIndex) ?? "", out List<FormDefinition> list)) return null;
            GenericSkill[] skills = body.GetComponents<GenericSkill>();
            // A definition without a choice matches any loadout, so registered first it shadows
            // every later one; with A on choice X and B without one, X picks A and anything else
            // picks B.
            return list.Find(definition => !definition.choice || Array.Exists(skills, skill => skill.skillDef == definition.choice));
        }

        public static bool Shown(CharacterBody body)
        {
            FormController controller = body ? body.GetComponent<FormController>() : null;
            return controller && controller.shown != null;
        }

        public static void ShowNow(GameObject gameObject, bool on)
        {
            FormController controller = gameObject.GetComponent<FormController>();
            if (controller) controller.Show(on);
        }

        public static void ServerEnter(CharacterBody body)
        {
            // The body must have a definition, since the result is used without a null check.
            FormDefinition definition = DefinitionOf(body);
            body.AddBuff(definition.formBuff);
            definition.onServerEnter?.Invoke(body);
        }

        // onServerExit sees the gauge as the form left it; what is left goes to onServerLeftover, then the gauge is cleared.
        public static void ServerExit(CharacterBody body)
        {
            FormDefinition definition = DefinitionOf(body);
            body.RemoveBuff(definition.formBuff);
            definition.onServerExit?.Invoke(body);
            FormGauge gauge = FormGauge.Of(body);
            // For example a gauge of 12 at exit hands 12 to onServerLeftover and then drops to 0.
            if (gauge.value > 0f) definition.onServerLeftover?.Invoke(body, gauge.value);
            gauge.Set(0f);
        }

        void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        // The player's key: in the form it leaves, outside it enters once the gauge holds the threshold.
        void Update()
        {
            FormDefinition definition = DefinitionOf(body);
            // Acts only in the frame the key goes down, and only on the authoritative,
            // player-controlled body.
            if (definition == null || !body.hasEffectiveAuthority || !body.isPlayerControlled || !definition.key.Value.IsDown()) return;
            if (body.HasBuff(definition.formBuff)) SetState(definition.exitState());
            else if (body.GetBuffCount(definition.gaugeBuff) >= definition.enterThreshold) SetState(definition.enterState());
        }

        void FixedUpdate()
        {
            FormDefinition definition = DefinitionOf(body);
            if (definition != null && body.HasBuff(definition.formBuff))
            {
                // Drains per tick; at 6 per second and a 0.02 s tick that is 0.12 each tick.
                if (NetworkServer.active) FormGauge.Add(body, -definition.drainPerSecond * Time.fixedDeltaTime);
                // An empty gauge ends the form.
                if (body.hasEffectiveAuthority && body.GetBuffCount(definition.gaugeBuff) == 0) SetState(definition.exitState());
            }
            // When the shown form's phase changes, Apply reruns the new phase's skills, animator
            // value and camera before the hook is told.
            if (shown != null && shown.PhaseOf(body) != phase)
            {
                phase = shown.PhaseOf(body);
                Apply(shown, true);
                shown.onPhaseChanged?.Invoke(body, Model(), phase);
            }
        }

        /// <summary>
        /// The state is queued at skill priority, so it only replaces a current state that allows
        /// interruption at that level.
        /// </summary>
        void SetState(EntityState state) => EntityStateMachine.FindByCustomName(gameObject, "Body").SetInterruptState(state, InterruptPriority.PrioritySkill);

        Transform Model() => body.modelLocator ? body.modelLocator.modelTransform : null;

        void Show(bool on)
        {
            // A repeat call in the same direction does nothing, which keeps the model scale from
            // being multiplied twice.
            if (on == (shown != null)) return;
            // Turning off undoes the definition that was shown, even if the loadout now picks
            // another.
            FormDefinition definition = on ? DefinitionOf(body) : shown;
            if (definition == null) return;
            shown = on ? definition : null;
            if (on) phase = definition.PhaseOf(body);
            Apply(definition, on);
            Transform model = Model();
            // At modelScale 1.2 the model grows by 1.2 and shrinks back by 1/1.2.
            if (model) model.localScale *= on ? definition.modelScale : 1f / definition.modelScale;
            if (aura) Destroy(aura);
            if (on && definition.auraPrefab && model)
            {
                ChildLocator locator = model.GetComponent<ChildLocator>();
                Transform child = locator ? locator.FindChild(definition.auraChild) : null;
                // The aura goes on the named child, or on the model root when there is no locator
                // or child.
                aura = Instantiate(definition.auraPrefab, child ? child : model);
            }
            // The form's skill states end with it.
            if (!on && body.hasEffectiveAuthority)
                foreach (EntityStateMachine machine in GetComponents<EntityStateMachine>())
                    if (machine.state is IFormState) machine.SetNextStateToMain();
            definition.onVisuals?.Invoke(body, model, on);
        }

        // The phase's skills in the four slots, its animator value and its camera; all off when not on.
        void Apply(FormDefinition definition, bool on)
        {
            SkillLocator locator = body.skillLocator;
            GenericSkill[] slots = { locator.primary, locator.secondary, locator.utility, locator.special };
            // phaseSkills is indexed by the current phase; without it the four fixed defs are
            // used, and a null entry leaves its slot unchanged.
            SkillDef[] skills = definition.phaseSkills?[phase] ?? new[] { definition.primary, definition.secondary, definition.utility, definition.special };
            for (int i = 0; i < slots.Length; i++)
            {
                // The previous override is taken off first so overrides from earlier phases don't
                // pile up.
                if (overrides[i]) slots[i].UnsetSkillOverride(this, overrides[i], GenericSkill.SkillOverridePriority.Contextual);
                overrides[i] = on ? skills[i] : null;
                if (overrides[i]) slots[i].SetSkillOverride(this, overrides[i], GenericSkill.SkillOverridePriority.Contextual);
            }

            Transform model = Model();
            Animator animator = model ? model.GetComponent<Animator>() : null;
            if (animator && definition.animatorParameter != null)
                animator.SetFloat(definition.animatorParameter, !on ? 0f : definition.animatorValueOf != null ? definition.animatorValueOf(body) : 1f);

            CameraTargetParams cameraTargetParams = GetComponent<CameraTargetParams>();
            if (!cameraTargetParams) return;
            // Any earlier camera override is blended out over 0.5 s before a new one is added.
            if (cameraHandle.isValid) cameraHandle = cameraTargetParams.RemoveParamsOverride(cameraHandle, 0.5f);
            (Vector3 position, float pivot) = definition.cameraOf != null ? definition.cameraOf(body) : (definition.cameraPosition, definition.cameraPivotOffset);
            // A zero camera position means no camera override for this form.
            if (on && position != Vector3.zero)
                cameraHandle = cameraTargetParams.AddParamsOverride(new CameraTargetParams.CameraParamsOverrideRequest
                {
                    cameraParamsData = new CharacterCameraParamsData { idealLocalCameraPos = position, pivotVerticalOffset = pivot },
                    priority = 0.5f
                }, 0.5f);
        }
    }
}
