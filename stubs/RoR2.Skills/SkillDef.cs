// Stand-in for the game's skill definitions (RoR2.Skills): skill defs, stepped skill defs, skill families and their catalog.
using System;
using System.Collections.Generic;
using EntityStates;
using UnityEngine;

namespace RoR2.Skills
{
    public partial class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        public Sprite icon;
        public string activationStateMachineName;
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool resetCooldownTimerOnUse, fullRestockOnAssign = true, dontAllowPastMaxStocks, beginSkillCooldownOnSkillEnd,
            cancelSprintingOnActivation = true, forceSprintDuringState, canceledFromSprinting, isCombatSkill = true, mustKeyPress;
        public int skillIndex { get; set; } = -1;

        public class BaseSkillInstanceData { }

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;
        public virtual void OnUnassigned(GenericSkill skillSlot) { }
        public virtual int GetMaxStock(GenericSkill skillSlot) => baseMaxStock;
        public virtual float GetRechargeInterval(GenericSkill skillSlot) => baseRechargeInterval;
        public virtual int GetRechargeStock(GenericSkill skillSlot) => rechargeStock;
        protected bool HasRequiredStockAndDelay(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;
        public virtual bool IsReady(GenericSkill skillSlot) => HasRequiredStockAndDelay(skillSlot);
        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            var m = skillSlot.stateMachine;
            return IsReady(skillSlot) && m && !m.HasPendingState() && m.CanInterruptState(interruptPriority);
        }
        protected virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            var state = EntityStateCatalog.InstantiateState(activationState);
            if (state is ISkillState s) s.activatorSkillSlot = skillSlot;
            return state;
        }
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            var body = skillSlot.characterBody;
            if (cancelSprintingOnActivation && body) body.isSprinting = false;
            skillSlot.stock -= stockToConsume;
            if (resetCooldownTimerOnUse) skillSlot.rechargeStopwatch = 0f;
            if (body) body.OnSkillActivated(skillSlot);
        }
        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime) => skillSlot.RunRecharge(deltaTime);
    }

    // A combo skill: each execution tells the state its step, the step resets after a grace time idle.
    public partial class SteppedSkillDef : SkillDef
    {
        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;
        public bool resetStepsOnIdle = true;

        public interface IStepSetter { void SetStep(int i); }
        public class InstanceData : BaseSkillInstanceData { public int step; public float stepResetTimer; }

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => new InstanceData();
        protected override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            var state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter s && skillSlot.skillInstanceData is InstanceData d) s.SetStep(d.step);
            return state;
        }
        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            if (!(skillSlot.skillInstanceData is InstanceData d)) return;
            d.step++;
            if (d.step >= stepCount) d.step = 0;
        }
        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            base.OnFixedUpdate(skillSlot, deltaTime);
            if (!(skillSlot.skillInstanceData is InstanceData d) || !resetStepsOnIdle) return;
            var m = skillSlot.stateMachine;
            if (m && !m.HasPendingState() && m.CanInterruptState(InterruptPriority.Any))
            {
                d.stepResetTimer += deltaTime;
                if (d.stepResetTimer > stepGraceDuration) d.step = 0;
            }
            else d.stepResetTimer = 0f;
        }
    }

    public partial class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }
        public Variant[] variants = Array.Empty<Variant>();
        public uint defaultVariantIndex;
        public int catalogIndex { get; set; } = -1;
        public SkillDef defaultSkillDef => variants.Length > defaultVariantIndex ? variants[defaultVariantIndex].skillDef : null;
    }

    public static class SkillCatalog
    {
        private static SkillDef[] skillDefs = Array.Empty<SkillDef>();
        private static SkillFamily[] skillFamilies = Array.Empty<SkillFamily>();
        internal static void SetSkillDefs(SkillDef[] defs) { skillDefs = defs; for (int i = 0; i < defs.Length; i++) defs[i].skillIndex = i; }
        internal static void SetSkillFamilies(SkillFamily[] families) { skillFamilies = families; for (int i = 0; i < families.Length; i++) families[i].catalogIndex = i; }
    }
}
