/*
 * Drops the form on leaving: every copy calls FormController.ShowNow with false, and only the
 * server calls FormController.ServerExit. The exit clip is chosen by EmsContent.Stage, and a
 * revert sound plays with it. The authority returns to the main state after 0.45s, or sooner once
 * a skill cancel is requested after minimumAge. The same minimumAge also decides how hard the
 * state is to interrupt.
 */
namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    using EntityStates;
    using RoR2;
    using SasukeMangekyouMod.Forms;
    using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
    using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
    using UnityEngine.Networking;

    /// <summary>
    /// Leaving the form: the exit animation, cancellable by a skill after a short minimum age.
    /// </summary>
    public class SusanooFade : BaseState
    {
        private const float minimumAge = 0.1f;

        public override void OnEnter()
        {
            base.OnEnter();

            FormController.ShowNow(gameObject, false);

            if (NetworkServer.active)
            {
                FormController.ServerExit(characterBody);
            }

            PlayCrossfade("FullBody, Override", EmsContent.Stage(characterBody) == 1 ? "EmsExit" : "SusExit", "Roll.playbackRate", 0.63f, 0.05f);
            Util.PlaySound(MangekyouSounds.revert, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!isAuthority)
            {
                return;
            }

            // At fixedAge 0.05 a requested cancel is ignored; at 0.2 it ends the state; at 0.45
            // the state ends with or without a request.
            if (fixedAge >= 0.45f || (fixedAge >= minimumAge && SkillCancel.Requested(skillLocator, inputBank, true)))
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // Crossfades the full-body layer out, whether the state ran its 0.45s or was cut
            // short.
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Below 0.1s only PrioritySkill or higher can interrupt; after that, anything can.
            return fixedAge < minimumAge ? InterruptPriority.PrioritySkill : InterruptPriority.Any;
        }
    }
}
