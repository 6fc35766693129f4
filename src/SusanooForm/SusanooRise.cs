/*
 * Enters the form. OnEnter shows the form, plays the entry clip chosen by EmsContent.Stage, and
 * plays the eye flash, sounds and voice line. The server starts the form and grants 0.7s of
 * HiddenInvincibility. While the state runs, the authority stops steering input and damps
 * horizontal speed on each tick. At 0.35s Burst runs once, and at 0.7s the authority returns to
 * the main state. Burst plays its sound and shake on every copy, then, on the server only, it
 * fires a blast and ignites up to three of the nearest enemies.
 */
namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    using System.Collections.Generic;
    using System.Linq;
    using EntityStates;
    using RoR2;
    using SasukeMangekyouMod.Forms;
    using SasukeMangekyouMod.Modules;
    using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
    using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
    using UnityEngine;
    using UnityEngine.Networking;

    /// <summary>
    /// Entering the form: the rise animation, sounds and voice line, brief invincibility, and at
    /// 0.35s a blast at his feet that ignites up to the three nearest enemies.
    /// </summary>
    public class SusanooRise : BaseState
    {
        /// <summary>
        /// Keeps Burst to one run per state instance, even though FixedUpdate keeps passing the
        /// 0.35s check.
        /// </summary>
        private bool burst;

        public override void OnEnter()
        {
            base.OnEnter();

            FormController.ShowNow(gameObject, true);
            PlayCrossfade("FullBody, Override", EmsContent.Stage(characterBody) == 1 ? "EmsEnter" : "SusEnter", "Roll.playbackRate", 0.525f, 0.05f);
            SharinganEyes.Mangekyou(gameObject, 1.5f);
            Util.PlaySound(SusanooSounds.awaken, gameObject);
            Util.PlaySound(SusanooSounds.rise, gameObject);
            StormVoice.Say(gameObject, EmsContent.Stage(characterBody) == 1 ? SasukeVoiceLines.EmsAwaken : SasukeVoiceLines.SusanooAwaken, 1f, true);

            Transform eye = FindModelChild("EyePoint");
            if (eye && SasukeAssets.mangekyouFlashPrefab)
            {
                // The flash is parented to EyePoint so it follows the head, and it is destroyed
                // after 1s.
                Object.Destroy(Object.Instantiate(SasukeAssets.mangekyouFlashPrefab, eye.position, eye.rotation, eye), 1f);
            }

            if (NetworkServer.active)
            {
                FormController.ServerEnter(characterBody);
                // The buff lasts 0.7s, the same as the state's full run.
                characterBody.AddTimedBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility, 0.7f);
            }

            if (isAuthority)
            {
                SkillCancel.CancelCombo(gameObject);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority && characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;

                // Decel with vertical speed left alone.
                Vector3 velocity = characterMotor.velocity;
                // Halving on each tick decays quickly: 10 becomes 5, then 2.5, then 1.25. Vertical
                // speed is kept, so he can still fall or rise.
                characterMotor.velocity = new Vector3(velocity.x * 0.5f, velocity.y, velocity.z * 0.5f);
            }

            // This check is not limited to the authority, so every copy runs Burst for its local
            // sound and shake.
            if (!burst && fixedAge >= 0.35f)
            {
                burst = true;
                Burst();
            }

            if (isAuthority && fixedAge >= 0.7f)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Burst()
        {
            Util.PlaySound(SusanooSounds.slam, gameObject);
            ShakeEmitter.CreateSimpleShakeEmitter(characterBody.corePosition,  new Wave
            {
                amplitude = 2.5f,
                frequency = 18f,
                cycleOffset = 0f,
            }, 0.35f, 20f, true);

            // Everything below this point is gameplay and runs on the server only.
            if (!NetworkServer.active)
            {
                return;
            }

            if (SusanooContent.burstEffect)
            {
                EffectManager.SpawnEffect(SusanooContent.burstEffect, new EffectData
                {
                    origin = characterBody.footPosition,
                    scale = 8f,
                }, true);
            }

            // One crit roll is shared by the blast and every ignition it causes.
            bool crit = RollCrit();
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = characterBody.corePosition,
                radius = 8f,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = 2.5f * damageStat,
                baseForce = 800f,
                bonusForce = Vector3.up * 300f,
                crit = crit,
                damageType = DamageTypeCombo.GenericSpecial,
                procCoefficient = 1f
            }.Fire();

            List<HealthComponent> hit = new List<HealthComponent>();
            // Sorting by squared distance gives the same order as by distance. With five enemies
            // inside 8 units, the three closest are tried first.
            foreach (HurtBox target in SusanooTargets.Enemies(characterBody, characterBody.corePosition, 8f).OrderBy(h => (h.healthComponent.body.corePosition - characterBody.corePosition).sqrMagnitude))
            {
                // Only successful ignitions are counted. A failed Ignite does not use up a slot,
                // so a fourth or later enemy can still be lit.
                if (hit.Count >= 3)
                {
                    break;
                }

                // The hit list is also passed to Ignite, so it can see which targets have already
                // been lit.
                if (AmaterasuFlames.Ignite(gameObject, target.healthComponent, crit, false, true, hit))
                {
                    hit.Add(target.healthComponent);
                }
            }
        }

        public override void OnExit()
        {
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);
            Util.PlaySound(SusanooSounds.awakenHumStop, gameObject);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Before 0.35s only Death can interrupt, so the burst is not skipped. After that, a
            // skill can cut the state short.
            return fixedAge < 0.35f ? InterruptPriority.Death : InterruptPriority.Skill;
        }
    }
}
