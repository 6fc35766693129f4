using System.Linq;
using EntityStates;
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // the rival's fall: he drops, any Susanoo shatters, the fires he lit go out, and after a
    // last awakening pose the model vanishes and the body is removed.
    public class BossDeath : BossState
    {
        private bool holding;
        private bool gone;

        public override void OnEnter()
        {
            base.OnEnter();
            Play("Land", 1.2f, 0.05f, "BufferEmpty");
            // The form death line plays if he was awakened or in any Susanoo stage.
            Say(Awakened || TakaBossSusanoo.Stage(characterBody) > 0 ? SasukeVoiceLines.FormDeath : SasukeVoiceLines.Death, true);
            // only the authority moves the body from here
            if (characterMotor) characterMotor.enabled = isAuthority;
            // a final strike out of the Susanoo shatters it: the shell blows apart, he stays down
            if (TakaBossSusanoo.Stage(characterBody) > 0 || TakaBossSusanooLook.Shown(gameObject) > 0)
            {
                // The shell is hidden at once, without fading, as it blows apart.
                TakaBossSusanooLook.ShowNow(gameObject, 0);
                Util.PlaySound(SusanooSounds.shatter, gameObject);
                if (NetworkServer.active && SusanooContent.burstEffect)
                    EffectManager.SpawnEffect(SusanooContent.burstEffect, new EffectData { origin = characterBody.corePosition, scale = 8f }, true);
            }
            if (NetworkServer.active)
            {
                // clear the Susanoo stage and put out every fire he lit
                TakaBossSusanoo.SetStage(characterBody, 0);
                BossStrike.PutOutPatches(characterBody);
                BossStrike.GrassFire.PutOut();
                // A copy is iterated, so changes to FlameRing.all do not disturb the loop.
                foreach (BossStrike.FlameRing ring in BossStrike.FlameRing.all.ToArray())
                    if (ring) Object.Destroy(ring.gameObject);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // pinned in place: no sideways drift, no rising
            if (isAuthority && characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                // Only downward velocity is kept. He can still fall, but sideways and upward
                // motion are zeroed.
                characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);
            }
            // Timeline: the pose at 0.6 s, the model hidden at 2.6 s, and the body destroyed 0.6 s
            // later.
            if (!holding && fixedAge >= 0.6f)
            {
                holding = true;
                // a last awakening pose
                Play("MangekyouAwaken", 2f, 0.1f, "BufferEmpty");
            }
            if (holding && !gone && fixedAge >= 2.6f)
            {
                gone = true;
                Flicker(true);
                if (modelLocator && modelLocator.modelTransform)
                    modelLocator.modelTransform.gameObject.SetActive(false);
                if (NetworkServer.active) Object.Destroy(gameObject, 0.6f);
            }
        }

        /// <summary>
        /// Ranked above Death, so the death sequence is not cut short by a Death-priority
        /// interrupt.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death + 2;
    }
}
