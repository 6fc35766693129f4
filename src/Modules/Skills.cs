/*
 * Sets up a body's skills: GenericSkill slots that each get a new SkillFamily of their own,
 * SkillDefs copied field by field from a SkillDefInfo, and the family variants that offer those
 * defs in a slot. Each Add…Skills method reads its family through the SkillLocator field that
 * CreateGenericSkillWithSkillFamily sets, so the slot must be created first. Families and defs go
 * to Content as soon as they are made. AddUnlockablesToFamily pairs unlockables with variants by
 * position, so it depends on the order in which the defs were added.
 */
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SasukeMangekyouMod.Modules
{
    public static class Skills
    {
        public static void ClearGenericSkills(GameObject body)
        {
            // Immediate destruction means that slots created afterwards on the same body are the
            // only GenericSkills it has.
            foreach (GenericSkill skill in body.GetComponents<GenericSkill>()) Object.DestroyImmediate(skill);
        }

        // A skill slot with an empty family of its own, set in the body's skill locator.
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject body, SkillSlot slot, bool hidden = false)
        {
            GenericSkill skill = body.AddComponent<GenericSkill>();
            // The name joins the body name and the slot's enum name: a body named Body with
            // SkillSlot.Primary gives BodyPrimary and a family named BodyPrimaryFamily.
            skill.skillName = body.name + slot;
            skill.hideInCharacterSelect = hidden;
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = body.name + slot + "Family";
            skill._skillFamily = family;
            Content.AddSkillFamily(family);

            SkillLocator locator = body.GetComponent<SkillLocator>();
            // Only the four listed slots are stored in the locator. Any other value leaves the
            // skill on the body where the Add…Skills methods cannot reach it.
            switch (slot)
            {
                case SkillSlot.Primary: locator.primary = skill; break;
                case SkillSlot.Secondary: locator.secondary = skill; break;
                case SkillSlot.Utility: locator.utility = skill; break;
                case SkillSlot.Special: locator.special = skill; break;
            }
            return skill;
        }

        public static SkillDef CreateSkillDef(SkillDefInfo info) => CreateSkillDef<SkillDef>(info);

        public static T CreateSkillDef<T>(SkillDefInfo info) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();
            // The asset name and the skill name both come from info.skillName.
            skillDef.name = skillDef.skillName = info.skillName;
            skillDef.skillNameToken = info.skillNameToken;
            skillDef.skillDescriptionToken = info.skillDescriptionToken;
            skillDef.icon = info.skillIcon;
            skillDef.activationState = info.activationState;
            skillDef.activationStateMachineName = info.activationStateMachineName;
            skillDef.interruptPriority = info.interruptPriority;
            skillDef.baseRechargeInterval = info.baseRechargeInterval;
            skillDef.baseMaxStock = info.baseMaxStock;
            skillDef.rechargeStock = info.rechargeStock;
            skillDef.requiredStock = info.requiredStock;
            skillDef.stockToConsume = info.stockToConsume;
            skillDef.resetCooldownTimerOnUse = info.resetCooldownTimerOnUse;
            skillDef.fullRestockOnAssign = info.fullRestockOnAssign;
            skillDef.dontAllowPastMaxStocks = info.dontAllowPastMaxStocks;
            skillDef.mustKeyPress = info.mustKeyPress;
            skillDef.beginSkillCooldownOnSkillEnd = info.beginSkillCooldownOnSkillEnd;
            skillDef.isCombatSkill = info.isCombatSkill;
            skillDef.canceledFromSprinting = info.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = info.cancelSprintingOnActivation;
            skillDef.forceSprintDuringState = info.forceSprintDuringState;
            // Every call makes and registers a new def, even when the same info is passed twice.
            Content.AddSkillDef(skillDef);
            return skillDef;
        }

        public static void AddPrimarySkills(GameObject body, params SkillDef[] skillDefs) => AddSkillsToFamily(body.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        public static void AddSecondarySkills(GameObject body, params SkillDef[] skillDefs) => AddSkillsToFamily(body.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        public static void AddUtilitySkills(GameObject body, params SkillDef[] skillDefs) => AddSkillsToFamily(body.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        public static void AddSpecialSkills(GameObject body, params SkillDef[] skillDefs) => AddSkillsToFamily(body.GetComponent<SkillLocator>().special.skillFamily, skillDefs);

        static void AddSkillsToFamily(SkillFamily family, SkillDef[] skillDefs)
        {
            // New variants go after the existing ones in argument order. Each gets a
            // ViewablesCatalog node named after the def's name token.
            family.variants = family.variants.Concat(skillDefs.Select(skillDef => new SkillFamily.Variant
            {
                skillDef = skillDef,
                viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
            })).ToArray();
        }

        // The unlockables line up with the family's variants by index; null leaves a variant free.
        public static void AddUnlockablesToFamily(SkillFamily family, params UnlockableDef[] unlockableDefs)
        {
            // Pairing stops at the shorter array: three variants with two unlockables set only the
            // first two, and any extra unlockables are ignored.
            for (int i = 0; i < family.variants.Length && i < unlockableDefs.Length; i++)
                family.variants[i].unlockableDef = unlockableDefs[i];
        }
    }

    /// <summary>
    /// The defaults give one stock that is recharged and spent one at a time, a full restock on
    /// assign, a combat skill, interrupt priority Any, and sprinting cancelled on activation.
    /// </summary>
    public class SkillDefInfo
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        public Sprite skillIcon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool resetCooldownTimerOnUse, fullRestockOnAssign = true, dontAllowPastMaxStocks, mustKeyPress, beginSkillCooldownOnSkillEnd,
            isCombatSkill = true, canceledFromSprinting, cancelSprintingOnActivation = true, forceSprintDuringState;

        /// <summary>
        /// The empty constructor keeps every field default, for use with object initializers.
        /// </summary>
        public SkillDefInfo() { }

        // A primary: no cooldown, no stock spent; an agile one does not stop sprinting.
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon,
            SerializableEntityStateType activationState, string activationStateMachineName, bool agile)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
            // With no stock required or spent, the skill can fire every time the state allows it,
            // and baseRechargeInterval stays 0.
            requiredStock = 0;
            stockToConsume = 0;
            // An agile skill sets this to false, so the body keeps sprinting while using it.
            cancelSprintingOnActivation = !agile;
        }
    }
}
