/*
 * Acts as a dispatcher for the primary skill. On the authority it immediately replaces itself with
 * a grounded Kusanagi step, an air LightningDive, or an AirSlash. The combo step arrives through
 * SetStep from SteppedSkillDef and is serialized.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    public class SasukePrimary : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        public int step;

        public void SetStep(int i)
        {
            step = i;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            if (!isAuthority) return;

            if (isGrounded)
            {
                outer.SetNextState(new Kusanagi { swingIndex = step });
                return;
            }

            // The dive is used once per AirChain (spent) and only when LookingDown accepts the aim
            // with 35. It is started on the "Body" machine, while this machine returns to main.
            AirChain chain = AirChain.Get(gameObject);
            if (!chain.spent && AirChain.LookingDown(GetAimRay().direction, 35f))
            {
                chain.spent = true;
                EntityStateMachine body = EntityStateMachine.FindByCustomName(gameObject, "Body");
                if (body)
                {
                    body.SetInterruptState(new LightningDive(), InterruptPriority.Skill);
                }
                outer.SetNextStateToMain();
                return;
            }
            // Air slashes alternate by hit count: hits 0, 1 and 2 give slash 0, 1 and 0.
            outer.SetNextState(new AirSlash { slash = chain.hits % 2 });
            chain.hits++;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        public override void OnSerialize(UnityEngine.Networking.NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(step);
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader)
        {
            base.OnDeserialize(reader);
            step = reader.ReadInt32();
        }
    }
}
