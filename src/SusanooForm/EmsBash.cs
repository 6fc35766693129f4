using EntityStates;
using RoR2;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Modules.BaseStates;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    // R2 / X released
    // a forward sword bash that pays back what the shield stopped, and opens the
    // window in which the charge comes out linked.
    public class EmsBash : BaseState, IFormState
    {
        private bool struck;

        public override void OnEnter()
        {
            base.OnEnter();

            PlayCrossfade("FullBody, Override", "EmsBash", "Roll.playbackRate", EmsStaticValues.bashDuration, 0.05f);
            Util.PlaySound(SusanooSounds.swordSwing, gameObject);

            StormVoice.SayInTurn(gameObject, SasukeVoiceLines.EmsBash, "bash", false);

            // the link window covers the bash itself and the time after it
            EmsLink.Get(characterBody).Open(EmsStaticValues.chargeLinkWindow + EmsStaticValues.bashDuration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // the strike lands when the arms come down, server-side since the shield lives there
            if (!struck && fixedAge >= EmsStaticValues.bashTime)
            {
                // struck is set on every peer so the sound plays once; the damage happens only on
                // the server.
                struck = true;

                Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);

                if (NetworkServer.active)
                {
                    Bash();
                }
            }

            if (isAuthority && fixedAge >= EmsStaticValues.bashDuration)
            {
                outer.SetNextStateToMain();
            }
        }

        // a burst in front of him, the damage stopped by the shield adds on up to a cap
        private void Bash()
        {
            Vector3 forward = EmsShared.Forward(characterDirection, transform);
            Vector3 at = characterBody.footPosition + forward * EmsStaticValues.bashReach + Vector3.up * 2f;

            float stopped = EmsShield.Get(characterBody).stopped;
            // Example with damageStat 12: 3 × 12 = 36, plus stopped damage capped at 30 × 12 =
            // 360. So 500 stopped gives 36 + 360 = 396.
            float damage = EmsStaticValues.bashDamageCoefficient * damageStat + Mathf.Min(stopped * EmsStaticValues.reflectShare, EmsStaticValues.reflectCap * damageStat);

            EmsShared.Amaterasu(this, gameObject, GetTeam(), at, EmsStaticValues.bashRadius, damage, RollCrit(), DamageSource.Secondary, 0f, forward * EmsStaticValues.bashForce + Vector3.up * 600f);

            EmsShield.Get(characterBody).Raised();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // For the first 0.2s, through the strike at 0.15s, only higher-priority states cut in;
            // after that any skill can.
            return fixedAge < 0.2f
                ? InterruptPriority.PrioritySkill
                : InterruptPriority.Skill;
        }
    }
}
