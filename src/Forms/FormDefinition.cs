using System;
using BepInEx.Configuration;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace SasukeMangekyouMod.Forms
{
    // What a form is: its body, buffs, gauge, key, skills, look, states and callbacks. Registered with FormController.
    public class FormDefinition
    {
        public string bodyName;
        // The loadout variant that picks this form; null: the form needs no choice.
        public SkillDef choice;
        public BuffDef formBuff, gaugeBuff;
        public float gaugeMax = 100f, enterThreshold, drainPerSecond;
        public float power = 1f;
        public float[] phasePower;
        public ConfigEntry<KeyboardShortcut> key;
        public SkillDef primary, secondary, utility, special;
        public string animatorParameter;
        public float modelScale = 1f;
        public Vector3 cameraPosition;
        public float cameraPivotOffset;
        public GameObject auraPrefab;
        public string auraChild;
        public string nameToken, descriptionToken;
        public Sprite icon;
        public Color color;
        public Func<EntityState> enterState, exitState;
        public Action<CharacterBody> onServerEnter, onServerExit;
        public Action<CharacterBody, float> onServerLeftover;
        public Action<CharacterBody, Transform, bool> onVisuals;
        // Phases: phaseOf picks one; each per-phase array is indexed by it, a null entry keeps the form's own.
        public Func<CharacterBody, int> phaseOf;
        public int PhaseOf(CharacterBody body) => phaseOf != null ? phaseOf(body) : 0;
        public SkillDef[][] phaseSkills;
        public Func<CharacterBody, float> animatorValueOf;
        public Func<CharacterBody, (Vector3, float)> cameraOf;
        public Sprite[] phaseIcons;
        public string[] phaseNameTokens, phaseDescriptionTokens;
        public Action<CharacterBody, Transform, int> onPhaseChanged;
    }

    // Marks the form's skill states: they end with the form.
    public interface IFormState { }

    // A stepped skill def for the form's and the body's combo slots.
    public class SlotSteppedSkillDef : SteppedSkillDef { }
}
