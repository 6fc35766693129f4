/*
 * Builds a loadout row with no combat slot whose variants name the forms. Variant makes a skill
 * def that only enters Idle on the Body machine, and Add puts a new GenericSkill with its own
 * family on the body prefab, fills it with those defs, each with a viewable node keyed by its name
 * token, and passes the unlockables on.
 */
using System;
using EntityStates;
using RoR2;
using RoR2.Skills;
using SasukeMangekyouMod.Modules;
using UnityEngine;

namespace SasukeMangekyouMod.Forms
{
    // The form picker in the loadout: a skill row of its own whose variants name the forms.
    public static class FormChoice
    {
        public static SkillDef Variant(string name, string nameToken, string descriptionToken, Sprite icon) =>
            Skills.CreateSkillDef(new SkillDefInfo(name, nameToken, descriptionToken, icon, new SerializableEntityStateType(typeof(Idle)), "Body", false));

        public static void Add(GameObject bodyPrefab, SkillDef[] variants, UnlockableDef[] unlockables)
        {
            SkillFamily family = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.None).skillFamily;
            family.variants = Array.ConvertAll(variants, skill => new SkillFamily.Variant { skillDef = skill, viewableNode = new ViewablesCatalog.Node(skill.skillNameToken, false, null) });
            Skills.AddUnlockablesToFamily(family, unlockables);
        }
    }
}
