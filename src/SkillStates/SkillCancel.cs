using EntityStates;
using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    /// <summary>
    /// Reads whether a skill button asks to cut the current state short, and empties the
    /// weapon machine for states that take over the body.
    /// </summary>
    internal static class SkillCancel
    {
        /// <summary>True when a ready skill's button is down. A press already claimed
        /// counts only with <paramref name="heldCounts"/>, and never for a skill that must
        /// be key-pressed.</summary>
        public static bool Requested(SkillLocator skills, InputBankTest inputs, bool heldCounts)
        {
            // Missing skills or input never count as a cancel request.
            if (!skills || !inputs) return false;
            return Wants(skills.primary, inputs.skill1, heldCounts) ||
                   Wants(skills.secondary, inputs.skill2, heldCounts) ||
                   Wants(skills.utility, inputs.skill3, heldCounts) ||
                   Wants(skills.special, inputs.skill4, heldCounts);
        }

        private static bool Wants(GenericSkill skill, InputBankTest.ButtonState button, bool heldCounts)
        {
            if (!skill || !button.down) return false;
            // A held press already claimed by another skill counts only when heldCounts is set,
            // and never for a skill that needs a fresh press.
            if (button.hasPressBeenClaimed && (skill.mustKeyPress || !heldCounts)) return false;
            // Only a ready skill cancels, so pressing one on cooldown does not end the state.
            return skill.IsReady();
        }

        /// <summary>
        /// Ends whatever the weapon machine is running, unless it is already in its main
        /// state.
        /// </summary>
        public static void CancelCombo(GameObject body)
        {
            var machine = EntityStateMachine.FindByCustomName(body, "Weapon");
            // A machine already in its main state is left alone, so its state is not restarted.
            if (machine && !machine.IsInMainState()) machine.SetState(new Idle());
        }
    }
}
