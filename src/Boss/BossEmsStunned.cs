using EntityStates;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // The stunned pause: his guard shatters and he is down for a couple of seconds, the shield
    // stance ended and whatever strength it kept spent.
    public class BossEmsStunned : BossState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            Play("Land", 4f, 0.05f, "BufferEmpty");
            Util.PlaySound(SusanooSounds.shatter, gameObject);
            // He turns to face away from his former front.
            Face(characterBody.footPosition - Forward);
            if (!NetworkServer.active) return;
            characterBody.ClearTimedBuffs(TakaBossSusanoo.shieldBuff); // the stance ends here too
            // The kept strength is spent and discarded, so no bash uses it.
            GetComponent<TakaBossArmor>()?.Spend();
            if (SusanooContent.impactEffect)
                EffectManager.SpawnEffect(SusanooContent.impactEffect,
                    new EffectData { origin = characterBody.corePosition, scale = 5f }, true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            // Down for 2 s; only death interrupts it.
            if (base.isAuthority && fixedAge >= 2f) outer.SetNextStateToMain();
        }

        public override void OnExit() { Release(0.2f); base.OnExit(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
