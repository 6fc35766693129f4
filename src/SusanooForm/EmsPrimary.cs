/*
 * Entry state for the stepped sword skill. The skill def sets the step, and the authority
 * immediately replaces this state with EmsBlow using that step as the swing index.
 */
using EntityStates;
using RoR2.Skills;
using UnityEngine.Networking;
using SasukeMangekyouMod.Forms;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
	public class EmsPrimary : BaseSkillState, SteppedSkillDef.IStepSetter, IFormState
	{
		public int step;

		public void SetStep(int i)
		{
			step = i;
		}

		public override void OnEnter()
		{
			base.OnEnter();
			if (isAuthority) outer.SetNextState(new EmsBlow { swingIndex = step });
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Skill;
		}

		/// <summary>
		/// The step is written here and read back in OnDeserialize, so remote copies of the state
		/// carry the same swing step.
		/// </summary>
		public override void OnSerialize(NetworkWriter writer)
		{
			base.OnSerialize(writer);
			writer.Write(step);
		}

		public override void OnDeserialize(NetworkReader reader)
		{
			base.OnDeserialize(reader);
			step = reader.ReadInt32();
		}
	}
}
