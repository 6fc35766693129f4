/*
 * Forwards the form's Primary to the sword swing. SteppedSkillDef gives the combo step through
 * SetStep, and the authority then swaps straight to SusanooBlow with that step as swingIndex.
 * Serialization carries the step to the other copies of the state.
 */
namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    using EntityStates;
    using RoR2.Skills;
    using SasukeMangekyouMod.Forms;
    using UnityEngine.Networking;

    /// <summary>
    /// The form's Primary: hands the current combo step on to the sword swing.
    /// </summary>
    public class SusanooPrimary : BaseSkillState, SteppedSkillDef.IStepSetter, IFormState
    {
        public int step;

        public void SetStep(int i)
        {
            step = i;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            if (isAuthority)
            {
                // Only the authority picks the next state, so the swing starts once rather than
                // once per copy.
                outer.SetNextState(new SusanooBlow { swingIndex = step});
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The read in OnDeserialize must mirror this write, in the same order and after the
            // base data.
            writer.Write(step);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            step = reader.ReadInt32();
        }
    }
}
