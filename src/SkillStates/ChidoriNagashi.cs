/*
 * All the work happens once in OnEnter. FixedUpdate only waits until the authority hands back to
 * main after a quarter second, and any state may interrupt it.
 */
using EntityStates;
using KinematicCharacterController;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    // A short state: grants the nagashi buff on the server, plays the gather sound, the voice
    // line and a burst effect at the body's core.
    public class ChidoriNagashi : BaseSkillState
    {
        private const float duration = 0.25f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (NetworkServer.active)
                characterBody.AddTimedBuff(SasukeBuffs.nagashiBuff, 2f);
            Util.PlaySound(SasukeSounds.chidoriGather, gameObject);
            SasukeMangekyouMod.Modules.StormVoice.SayInTurn(gameObject, SasukeVoiceLines.Chidori, "chidori", true);
            // The burst is skipped when the effect asset is absent.
            if (SasukeAssets.nagashiBurstEffect)
                EffectManager.SpawnEffect(SasukeAssets.nagashiBurstEffect,
                    new EffectData { origin = characterBody.corePosition, scale = 4f }, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Any; }
    }
}
