// Stand-in for the game (RoR2): skill slots of a body (GenericSkill, SkillLocator) and its input bank.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    // One skill slot: its family, the skill in force (base or override), stock and recharge.
    public partial class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Replacement, Contextual, Network }
        private struct SkillOverride { public object source; public SkillDef skillDef; public SkillOverridePriority priority; }

        public string skillName;
        public SkillFamily _skillFamily;
        public bool hideInCharacterSelect;
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public SkillDef.BaseSkillInstanceData skillInstanceData;
        public EntityStateMachine stateMachine { get; private set; }
        public int stock;
        public float rechargeStopwatch;
        public int bonusStockFromBody;
        public float cooldownScale = 1f, flatCooldownReduction, temporaryCooldownPenalty;
        private readonly List<SkillOverride> skillOverrides = new List<SkillOverride>();
        public event Action<GenericSkill> onSkillChanged;

        public SkillFamily skillFamily { get => _skillFamily; set => _skillFamily = value; }
        public SkillDef defaultSkillDef => skillFamily ? skillFamily.defaultSkillDef : null;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public int maxStock => skillDef ? Math.Max(skillDef.GetMaxStock(this) + bonusStockFromBody, 1) : 1;
        public float baseRechargeInterval => skillDef ? skillDef.GetRechargeInterval(this) : 0f;
        public float finalRechargeInterval => Mathf.Min(baseRechargeInterval, Mathf.Max(0.5f, baseRechargeInterval * cooldownScale - flatCooldownReduction)) + temporaryCooldownPenalty;
        public bool mustKeyPress => skillDef && skillDef.mustKeyPress;

        private void Awake() { if (!baseSkill && defaultSkillDef) SetBaseSkill(defaultSkillDef); }
        private void Start()
        {
            if (!baseSkill && defaultSkillDef) SetBaseSkill(defaultSkillDef);
            if (skillDef) stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            stock = maxStock;
        }

        public void SetBaseSkill(SkillDef newSkillDef) { baseSkill = newSkillDef; PickCurrentOverride(); }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            if (skillOverrides.Exists(o => o.source == source && o.skillDef == skillDef && o.priority == priority)) return;
            skillOverrides.Add(new SkillOverride { source = source, skillDef = skillDef, priority = priority });
            PickCurrentOverride();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            int i = skillOverrides.FindIndex(o => o.source == source && o.skillDef == skillDef && o.priority == priority);
            if (i < 0) return;
            skillOverrides.RemoveAt(i);
            PickCurrentOverride();
        }

        private void PickCurrentOverride()
        {
            SkillDef pick = baseSkill; int best = -1;
            foreach (var o in skillOverrides) if ((int)o.priority > best) { best = (int)o.priority; pick = o.skillDef; }
            if (pick == skillDef) return;
            if (skillDef) skillDef.OnUnassigned(this);
            skillDef = pick;
            skillInstanceData = null;
            if (skillDef)
            {
                skillInstanceData = skillDef.OnAssigned(this);
                stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
                if (skillDef.fullRestockOnAssign && stock < maxStock) stock = maxStock;
                if (skillDef.dontAllowPastMaxStocks) stock = Math.Min(stock, maxStock);
            }
            onSkillChanged?.Invoke(this);
        }

        private void FixedUpdate() { if (skillDef) skillDef.OnFixedUpdate(this, Time.fixedDeltaTime); }

        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) return;
            if (skillDef.beginSkillCooldownOnSkillEnd && stateMachine && stateMachine.state != null
                && stateMachine.state.GetType() == skillDef.activationState.stateType) return;
            rechargeStopwatch += dt;
            float interval = finalRechargeInterval;
            if (rechargeStopwatch < interval) return;
            stock = Math.Min(stock + skillDef.GetRechargeStock(this), maxStock);
            rechargeStopwatch = stock >= maxStock ? 0f : rechargeStopwatch - interval;
        }

        public bool IsReady() => skillDef && skillDef.IsReady(this);
        public bool CanExecute() => skillDef && skillDef.CanExecute(this);
        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            OnExecute();
            return true;
        }
        public void OnExecute() => skillDef.OnExecute(this);
        public void DeductStock(int count) => stock = Math.Max(0, stock - count);
        public void AddOneStock() => stock++;
        public void Reset() { rechargeStopwatch = 0f; stock = maxStock; }
    }

    // The four skill slots of a body and its passive.
    public partial class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }
        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
        public GenericSkill[] allSkills => GetComponents<GenericSkill>();

        public GenericSkill GetSkill(SkillSlot slot)
        {
            switch (slot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }
        public SkillSlot FindSkillSlot(GenericSkill skill)
        {
            if (!skill) return SkillSlot.None;
            if (skill == primary) return SkillSlot.Primary;
            if (skill == secondary) return SkillSlot.Secondary;
            if (skill == utility) return SkillSlot.Utility;
            if (skill == special) return SkillSlot.Special;
            return SkillSlot.None;
        }

        // Gives each slot the variant the loadout picked for this body (slot = index among the body's GenericSkills).
        public void ApplyLoadoutServer(Loadout loadout, BodyIndex bodyIndex)
        {
            if (loadout == null || bodyIndex == BodyIndex.None) return;
            var all = allSkills;
            for (int i = 0; i < all.Length; i++)
            {
                var family = all[i].skillFamily;
                if (!family) continue;
                uint v = loadout.bodyLoadoutManager.GetSkillVariant(bodyIndex, i);
                if (v < family.variants.Length && family.variants[v].skillDef) all[i].SetBaseSkill(family.variants[v].skillDef);
            }
        }
    }

    // The body's inputs: movement, aim and the buttons (pressed by the player controller, the AI or the host).
    public partial class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown, hasPressBeenClaimed;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState)
            {
                hasPressBeenClaimed &= newState;
                wasDown = down;
                down = newState;
            }
        }
        public ButtonState skill1, skill2, skill3, skill4, jump, sprint;
        public Vector3 moveVector;
        private Vector3 _aimDirection = Vector3.forward;
        public Vector3 aimDirection
        {
            get => _aimDirection;
            set => _aimDirection = value == Vector3.zero ? Vector3.forward : value.normalized;
        }
        public Vector3 aimOrigin
        {
            get { var b = GetComponent<CharacterBody>(); return b ? b.aimOrigin : transform.position; }
        }
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }
}

namespace RoR2
{
    // The game's tree of things a player has or has not yet seen (only the node type is needed).
    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name; public readonly bool isFolder; public readonly Node parent;
            public Node(string name, bool isFolder, Node parent = null) { this.name = name; this.isFolder = isFolder; this.parent = parent; }
        }
    }
}
