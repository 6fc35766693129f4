/*
 * Opens a gaze that runs Catch on the server at 1.2 s; the state ends at 2 s. Catch stuns each foe
 * that is close enough, aiming at him and not fully blocked from view, and gives it the genjutsu
 * buff. The buff lasts 2 s, and BossExecution's Cut checks it to choose its heavier hit.
 */
using EntityStates;
using RoR2;
using RoR2.Orbs;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // Genjutsu gaze: the Mangekyou opens, then every nearby foe looking at him with a clear
    // line of sight is stunned and caught in genjutsu.
    public class BossGaze : BossState
    {
        bool cast;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody target = TargetBody;
            if (target) Face(target.footPosition);
            Play("MangekyouAwaken", 1.6f, 0.08f);
            SharinganEyes.Mangekyou(gameObject, 2.2f);
            Util.PlaySound(MangekyouSounds.genjutsu, gameObject);
            if (NetworkServer.active) BossVfx.Eye(gameObject, 1.2f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (!cast && fixedAge >= 1.2f)
            {
                cast = true;
                if (NetworkServer.active) Catch();
            }
            if (isAuthority && fixedAge >= 2f) outer.SetNextStateToMain();
        }

        void Catch()
        {
            Transform point = Child("EyePoint");
            // Without an EyePoint child, the gaze point is taken 3 units above his core.
            Vector3 eye = point ? point.position : characterBody.corePosition + Vector3.up * 3f;
            int caught = 0;
            foreach (CharacterBody foe in TakaBossBrain.Foes(Team))
            {
                InputBankTest input = foe.inputBank;
                if (!input) continue;
                Vector3 at = input.aimOrigin;
                Vector3 toGaze = eye - at;
                // Range is measured from the foe's aim origin to the eye: a foe 36 units away is
                // skipped, and one 34 units away is tested further.
                if (toGaze.sqrMagnitude > 35f * 35f) continue; // out of sight
                Vector3 toBoss = characterBody.corePosition - at;
                // A foe passes if its aim lies within 35° of either the eye or his core, so
                // looking at his body also counts.
                if (Mathf.Min(Vector3.Angle(input.aimDirection, toGaze), Vector3.Angle(input.aimDirection, toBoss)) > 35f) continue;
                // A foe is skipped only when world geometry blocks both lines. A clear line to
                // either the eye or the core is enough.
                if (Physics.Linecast(at, eye, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                    && Physics.Linecast(at, characterBody.corePosition, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                BossStrike.Stun(foe, 2f);
                if (MangekyouContent.genjutsuBuff) foe.AddTimedBuff(MangekyouContent.genjutsuBuff, 2f);
                if (MangekyouContent.genjutsuBurstEffect)
                    EffectManager.SpawnEffect(MangekyouContent.genjutsuBurstEffect, new EffectData { origin = foe.corePosition, scale = Mathf.Max(1f, foe.radius) }, true);
                caught++;
            }
            if (MangekyouContent.genjutsuSoundEvent)
                EffectManager.SimpleSoundEffect(MangekyouContent.genjutsuSoundEvent.index, characterBody.corePosition, true);
            // Logs how many foes were caught, including zero.
            Log.Info($"the Taka rival's gaze: {caught} caught");
        }

        public override void OnExit()
        {
            Release(0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
