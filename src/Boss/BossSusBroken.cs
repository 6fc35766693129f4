/*
 * Plays a timed break. On entry every peer plays the collapse and shatter sound, while the server
 * sets the broken buff, spawns a burst and shakes the area. At five seconds it switches once to
 * the rising animation, and the server lifts the mark and mends the armor. The authority returns
 * to main at 6.5 s.
 */
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // The mid-fight break: the rival's Susanoo shatters and he collapses, marked as broken, for a
    // few seconds; then he rises again, the mark is lifted and his armor is mended.
    public class BossSusBroken : BossState
    {
        /// <summary>
        /// Guards the five-second rise so it runs only once, and gates the exit check.
        /// </summary>
        bool mending;

        public override void OnEnter()
        {
            base.OnEnter();
            Play("Land", 10f, 0.06f, "BufferEmpty");
            Util.PlaySound(SusanooSounds.shatter, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.SusanooGrunt, 1f, true);
            if (!NetworkServer.active) return;
            // Only the server sets the broken mark; the animation and sound above play on every
            // peer.
            TakaBossSusanoo.Set(characterBody, TakaBossSusanoo.brokenBuff, true);
            if (SusanooContent.burstEffect)
                EffectManager.SpawnEffect(SusanooContent.burstEffect,
                    new EffectData { origin = characterBody.corePosition, scale = 8f }, true);
            BossStrike.Shake(characterBody.corePosition, 3f, 0.5f, 70f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (!mending && fixedAge >= 5f)
            {
                mending = true;
                Play("SusEnter", 1.5f, 0.08f, "Land");
                Util.PlaySound(SusanooSounds.rise, gameObject);
                if (NetworkServer.active)
                {
                    // Lifts the mark at the start of the rise, 1.5 s before the state ends.
                    TakaBossSusanoo.Set(characterBody, TakaBossSusanoo.brokenBuff, false);
                    GetComponent<TakaBossArmor>()?.Mend();
                }
            }
            if (mending && base.isAuthority && fixedAge >= 6.5f) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // OnExit repeats the lift and the mend, so a break left before five seconds still ends
            // unmarked and mended. After a full run, Mend is called a second time here.
            if (NetworkServer.active)
            {
                TakaBossSusanoo.Set(characterBody, TakaBossSusanoo.brokenBuff, false);
                GetComponent<TakaBossArmor>()?.Mend();
            }
            Release(0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
