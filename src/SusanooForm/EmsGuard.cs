using EntityStates;
using RoR2;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Modules.BaseStates;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    // R2 / X
    // the held guard: the shield goes up while the key is held, letting go
    // after the minimum hold turns it into the bash.
    public class EmsGuard : BaseSkillState, IFormState
    {
        // outlasts any hold, the buff is cleared on exit
        private const float buffSpan = 9999f;

        public override void OnEnter()
        {
            base.OnEnter();

            PlayCrossfade("FullBody, Override", "EmsGuard", 0.1f);
            Util.PlaySound(SusanooSounds.slam, gameObject);
            StartAimMode(0.5f, true);

            // Cleared in OnExit however the guard ends, whether by bash, charge or interrupt.
            EmsLink.Get(characterBody).guarding = true;

            if (NetworkServer.active)
            {
                EmsShield.Get(characterBody).Raised();

                if (EmsContent.guardBuff)
                {
                    characterBody.AddTimedBuff(EmsContent.guardBuff, buffSpan);
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!isAuthority)
            {
                return;
            }

            // Sprinting is dropped on every tick the guard is held.
            if (characterBody.isSprinting)
            {
                characterBody.isSprinting = false;
            }

            StartAimMode(0.3f, false);

            // the guard steps aside once the charge has taken over the body
            EntityStateMachine bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");

            // After 0.05s, a charge on the Body machine ends the guard without a bash.
            if (bodyMachine && bodyMachine.state is EmsCharge && fixedAge >= 0.05f)
            {
                outer.SetNextStateToMain();

                return;
            }

            // The bash needs 0.25s of guard, the same as guardMinTime. A tap shorter than that
            // still bashes once 0.25s is reached. A missing input bank counts as released.
            if (!(inputBank && inputBank.skill2.down) && fixedAge >= 0.25f)
            {
                outer.SetNextState(new EmsBash());
            }
        }

        public override void OnExit()
        {
            EmsLink.Get(characterBody).guarding = false;

            if (NetworkServer.active && EmsContent.guardBuff)
            {
                characterBody.ClearTimedBuffs(EmsContent.guardBuff);
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
