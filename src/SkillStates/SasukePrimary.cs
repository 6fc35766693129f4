using EntityStates;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    // The primary resolves by state at press time. Grounded presses run the ground chain;
    // airborne presses alternate the air slashes, and the first airborne press aimed downward
    // hands the body over to the Lightning Double instead.
    public class SasukePrimary : BaseSkillState, RoR2.Skills.SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// Set by the stepped skill and serialized, so every peer sees the same swing index.
        /// </summary>
        public int step;
        public void SetStep(int i) { step = i; }

        public override void OnEnter()
        {
            base.OnEnter();
            // The branch is picked once, on the authority. Grounded presses always take the ground
            // chain at the current step.
            if (!isAuthority) return;
            if (isGrounded) { outer.SetNextState(new Kusanagi { swingIndex = step }); return; }

            AirChain chain = AirChain.Get(gameObject);
            if (!chain.spent)
            {
                if (AirChain.LookingDown(GetAimRay().direction, 35f))
                {
                    // Marked before the Body machine is looked up, so the chain is spent even if
                    // no machine is found.
                    chain.spent = true;     // the dive can only open once per air chain
                    EntityStateMachine body = EntityStateMachine.FindByCustomName(gameObject, "Body");
                    // The dive goes into the Body machine at Skill priority, and this state exits
                    // to main.
                    if (body) body.SetInterruptState(new LightningDive(), InterruptPriority.Skill);
                    outer.SetNextStateToMain();
                    return;
                }
            }
            // The air slashes alternate 0, 1, 0, 1 as hits grows after each one.
            outer.SetNextState(new AirSlash { slash = chain.hits % 2 });
            chain.hits++;
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Skill; }

        public override void OnSerialize(NetworkWriter writer)  { base.OnSerialize(writer); writer.Write(step); }
        public override void OnDeserialize(NetworkReader reader) { base.OnDeserialize(reader); step = reader.ReadInt32(); }
    }
}
