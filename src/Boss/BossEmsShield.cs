/*
 * Runs a timed shield stance for the boss. On entry every peer plays the guard animation and
 * sound, while only the server adds the shield buff and raises TakaBossArmor. Each fixed tick
 * calls Hold and turns him toward the target until the bash fires at four seconds. The bash spends
 * whatever the armor kept and scales the strike with it. The authority returns to the main state
 * one second later, and OnExit clears the buff again.
 */
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // The shield stance: he raises his guard (TakaBossArmor) and turns toward the target; after a
    // few seconds he bashes forward, throwing and burning everyone in front of him, the bash
    // growing with the strength the guard kept, and leaves flames on the ground.
    public class BossEmsShield : BossState
    {
        /// <summary>
        /// Set by Bash, so the bash fires only once, turning stops after it, and the exit check can
        /// start.
        /// </summary>
        bool bashed;

        public override void OnEnter()
        {
            base.OnEnter();
            Play("EmsGuard", 4f, 0.1f, "BufferEmpty");
            Util.PlaySound(SusanooSounds.rise, gameObject);
            if (!NetworkServer.active) return;
            // The buff lasts 4.1 s, just past the 4 s bash time, so it covers the whole wait until
            // Bash or OnExit clears it.
            characterBody.AddTimedBuff(TakaBossSusanoo.shieldBuff, 4.1f);
            GetComponent<TakaBossArmor>()?.Raise();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            var to = TargetBody;
            // The turn step is scaled by the tick length, so the turn rate stays the same whatever
            // the fixed timestep.
            if (!bashed && to) Turn(to.footPosition, 45f * Time.fixedDeltaTime);
            if (!bashed && fixedAge >= 4f) Bash();
            // Only the authority changes state, after the 4 s wait plus one second of
            // follow-through.
            if (bashed && base.isAuthority && fixedAge >= 5f) outer.SetNextStateToMain();
        }

        void Bash()
        {
            bashed = true;
            Play("EmsBash", 0.8f, 0.05f, "BufferEmpty");
            Say(SasukeVoiceLines.EmsBash);
            Util.PlaySound(SusanooSounds.slam, gameObject);
            if (!NetworkServer.active) return;
            characterBody.ClearTimedBuffs(TakaBossSusanoo.shieldBuff);
            var armor = GetComponent<TakaBossArmor>();
            // Without an armor component nothing is kept. The kept strength is capped at 5, so the
            // multiplier runs from 3 to 8. For example, kept 2.5 gives 5.5x and kept 7 gives 8x.
            var kept = armor ? armor.Spend() : 0f;
            var strength = 3f + Mathf.Min(kept, 5f);
            var forward = Forward;
            // Moving the sector's apex 2 units behind his core gives the sector some width already
            // at his own position, so bodies close beside him can still be inside it.
            var apex = characterBody.corePosition - forward * 2f;
            var self = characterBody;
            var caught = new System.Collections.Generic.List<CharacterBody>();
            // The filter records each body it accepts, so exactly those bodies are burned after
            // the hit. Each of them is thrown forward and up.
            BossStrike.Hit(self, body => {
                var hit = BossStrike.InSector(apex, forward, 14f, 60f, body, 10f);
                if (hit) caught.Add(body);
                return hit;
            }, strength, body => forward * 2600f + Vector3.up * 700f, DamageTypeCombo.GenericSecondary);
            foreach (var body in caught) BossStrike.Burn(self, body, 4f, 0.4f);
            // The flames are centred 6 units ahead, half of the 12 used for the flame scale, and
            // placed on the ground by BossStrike.Ground. The burst grows with the kept strength,
            // from 4 with nothing kept.
            var spot = BossStrike.Ground(characterBody.footPosition + forward * 12f * 0.5f, 4f, 10f);
            if (SasukeAssets.amaterasuGroundEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect,
                    new EffectData { origin = spot, rotation = Quaternion.identity, scale = 12f * 0.6f },
                    true);
            if (SusanooContent.burstEffect)
                EffectManager.SpawnEffect(SusanooContent.burstEffect,
                    new EffectData { origin = spot, scale = 4f + kept }, true);
            Log.Info($"the Taka rival's shield bash: {strength:0.0}x (kept {kept:0.0}x)");
        }

        public override void OnExit()
        {
            // Clearing the buff here too ends the stance if the state is left before Bash runs.
            if (NetworkServer.active) characterBody.ClearTimedBuffs(TakaBossSusanoo.shieldBuff);
            Release(0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
