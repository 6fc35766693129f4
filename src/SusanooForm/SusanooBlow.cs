/*
 * Performs one swing of a four-step Susanoo melee combo built on BaseMeleeAttack. The combo step,
 * the clamped swingIndex, selects damage, timing and step distance from the SusanooStaticValues
 * tables, along with the hitbox group and animation. The fourth step is a finisher: it adds bleed,
 * replaces push with a forward-and-up launch force, lights flames along the sword, and fires a
 * blast in front of the body at attack start. FixedUpdate moves the body: on the ground it slides
 * forward by the step distance, and in the air it applies any lunge and limits falling.
 */
using System.Collections.Generic;
using RoR2;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Modules.BaseStates;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    public class SusanooBlow : BaseMeleeAttack, SasukeMangekyouMod.Forms.IFormState
    {
        private static readonly string[] states = new[] { "SusSlash1", "SusSlash2", "SusSlash3", "SusSlash4" };
        /// <summary>
        /// Any swingIndex above 3 repeats the finisher values.
        /// </summary>
        private int step => Mathf.Clamp(swingIndex, 0, 3);
        private bool finisher => step == 3;

        /// <summary>
        /// Distance already applied in this swing, so only the new part is added each tick.
        /// </summary>
        private float stepped;
        /// <summary>
        /// Set only on the authority instance when the swing starts in the air; zero otherwise.
        /// </summary>
        private Vector3 lunge;
        private bool inAir;
        private bool blasted;

        private Transform swordBase;
        private Transform swordTip;
        private readonly List<GameObject> bladeFlames = new List<GameObject>();

        public override void OnEnter()
        {
            // The first step uses the claw hitbox group, and the rest use the sword group.
            hitboxGroupName = step == 0 ? "SusanooClawGroup" : "SusanooSwordGroup";

            DamageTypeCombo damage = DamageTypeCombo.GenericPrimary;
            if (finisher)
                damage.damageType |= DamageType.BleedOnHit;
            damageType = damage;

            // Each table is indexed by step and needs at least four entries.
            damageCoefficient = SusanooStaticValues.blowDamageCoefficients[step];
            procCoefficient = 1f;
            // The finisher has no push force because ModifyOverlapAttack sets its force vector
            // directly.
            pushForce = finisher ? 0f : 500f;
            bonusForce = Vector3.zero;

            baseDuration = SusanooStaticValues.blowDurations[step];
            attackStartPercentTime = SusanooStaticValues.blowStarts[step];
            attackEndPercentTime = SusanooStaticValues.blowEnds[step];
            earlyExitPercentTime = SusanooStaticValues.blowEarlyExits[step];

            hitStopDuration = finisher ? 0.08f : 0.05f;
            attackRecoil = finisher ? 1.5f : 0.8f;
            hitHopVelocity = 3f;

            swingSoundString = step == 0 ? SusanooSounds.claw : SusanooSounds.swordSwing;
            hitSoundString = "";
            muzzleString = "SwingCenter";
            swingEffectPrefab = null;
            hitEffectPrefab = SusanooContent.impactEffect ? SusanooContent.impactEffect : SasukeAssets.hitSparkEffect;
            impactSound = SusanooContent.hitSoundEvent.index;
            playbackRateParam = "Roll.playbackRate";

            base.OnEnter();

            inAir = characterMotor && !characterMotor.isGrounded;
            if (isAuthority && inAir)
                lunge = AirFollow.Lunge(characterBody, GetAimRay(), GetTeam(), 10f, 25f, 2f, 5f);

            if (NetworkServer.active)
                characterBody.AddTimedBuff(SasukeBuffs.slowedBuff, duration * earlyExitPercentTime);

            swordBase = FindModelChild("SusanooSwordBase");
            swordTip = FindModelChild("SusanooSwordTip");

            if (finisher)
            {
                StormVoice.Say(gameObject, SasukeVoiceLines.SusanooFinisher, 0.6f, true);
                Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
                LightBlade();
            }
            else
            {
                StormVoice.Say(gameObject, SasukeVoiceLines.SusanooGrunt, 0.3f, false);
            }
        }

        private void LightBlade()
        {
            // If the model lacks either sword child, no flames are spawned.
            if (!swordBase || !swordTip)
                return;
            for (int i = 0; i < 4; i++)
            {
                GameObject flame = EntonVisuals.Flames(BladePoint(i), 1.053f, 2f);
                if (flame)
                    bladeFlames.Add(flame);
            }
        }

        private Vector3 BladePoint(int i)
        {
            // The points fall at 1, 2, 3 and 4 over 4.4 along the blade, about 0.23, 0.45, 0.68
            // and 0.91, so the last stops short of the tip.
            return Vector3.Lerp(swordBase.position, swordTip.position, (i + 1f) / 4.4f);
        }

        private void DouseBlade()
        {
            foreach (GameObject flame in bladeFlames)
                EntonVisuals.Douse(flame, 0.6f);
            bladeFlames.Clear();
        }

        public override void OnExit()
        {
            // Flames are doused even when the swing is interrupted.
            DouseBlade();
            base.OnExit();
        }

        protected override void PlayAttackAnimation()
        {
            string reset = SasukeAnimator.Resolve(animator, "FullBody, Override", states[step], "BufferEmpty");
            PlayCrossfade("FullBody, Override", reset, "Roll.playbackRate", duration, 0.06f);
        }

        protected override void ModifyOverlapAttack(OverlapAttack attack)
        {
            base.ModifyOverlapAttack(attack);

            if (finisher)
            {
                Vector3 facing = characterDirection ? characterDirection.forward : transform.forward;
                // The finisher launches targets forward and slightly upward: (facing + 0.25 up),
                // normalized, times 1500.
                attack.forceVector = (facing + Vector3.up * 0.25f).normalized * 1500f;
            }
        }

        public override void Update()
        {
            base.Update();

            if (bladeFlames.Count == 0)
                return;
            // Flames go out once the stopwatch passes the attack end plus 15% of duration, or when
            // a sword child is gone.
            if (!swordBase || !swordTip || stopwatch > duration * (attackEndPercentTime + 0.15f))
            {
                DouseBlade();
                return;
            }
            for (int i = 0; i < bladeFlames.Count; i++)
            {
                if (bladeFlames[i])
                    bladeFlames[i].transform.position = BladePoint(i);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Movement and the burst wait while hit pause is active.
            if (inHitPause)
                return;

            // Not gated by authority, so every instance calls Burst once; Burst itself divides the
            // work by authority.
            if (finisher && !blasted && stopwatch >= duration * attackStartPercentTime)
            {
                blasted = true;
                Burst();
            }

            if (!isAuthority || !characterMotor)
                return;

            Vector3 facing = characterDirection ? characterDirection.forward : transform.forward;
            facing.y = 0f;
            // Flattened facing, with world forward as a fallback when the body faces straight up
            // or down.
            facing = facing.sqrMagnitude > 0.001f ? facing.normalized : Vector3.forward;

            if (!characterMotor.isGrounded)
            {
                // The lunge is spread over the wind-up, but never over less than 10% of the
                // duration.
                float span = duration * Mathf.Max(0.1f, attackStartPercentTime);
                bool rising = lunge != Vector3.zero && stopwatch < span;
                if (rising)
                    characterMotor.rootMotion += lunge * (Time.fixedDeltaTime / span);

                Vector3 velocity = characterMotor.velocity;
                // During the lunge, vertical speed cannot drop below 0; afterwards, falling is
                // capped at 3.
                velocity.y = Mathf.Max(velocity.y, rising ? 0f : -3f);
                characterMotor.velocity = velocity;
                return;
            }

            float stride = duration * Mathf.Max(0.1f, attackStartPercentTime + 0.1f);
            // Target distance grows linearly to the step distance over the stride; with duration
            // 0.5 and start 0.3, the stride is 0.2, so at 0.1 s the target is half.
            float target = SusanooStaticValues.blowSteps[step] * Mathf.Clamp01(stopwatch / stride);
            // Only increases are applied, so the body moves forward and never back.
            if (target > stepped)
            {
                characterMotor.rootMotion += facing * (target - stepped);
                stepped = target;
            }
        }

        private void Burst()
        {
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);

            Vector3 facing = characterDirection ? characterDirection.forward : transform.forward;
            facing.y = 0f;
            facing = facing.sqrMagnitude > 0.001f ? facing.normalized : Vector3.forward;
            // The burst point sits 5.5 ahead of the feet and 0.8 up.
            Vector3 point = characterBody.footPosition + facing * 5.5f + Vector3.up * 0.8f;

            // Non-authority instances only shake the camera; the authority spawns the visual and
            // the blast.
            if (!isAuthority)
            {
                ShakeEmitter.CreateSimpleShakeEmitter(point, new Wave
                {
                    amplitude = 2f,
                    frequency = 25f,
                    cycleOffset = 0f,
                }, 0.25f, 25f, true);
                return;
            }

            EntonVisuals.Burst(point, 4.8f);

            DamageTypeCombo damage = DamageTypeCombo.GenericPrimary;
            damage.damageType |= DamageType.BleedOnHit;
            // Fires a 6 radius blast with no falloff for 1.5x damage, with bleed, plus an upward
            // push.
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = point,
                radius = 6f,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = 1.5f * damageStat,
                baseForce = 750f,
                bonusForce = Vector3.up * 400f,
                crit = RollCrit(),
                damageType = damage,
                procCoefficient = 1f,
            }.Fire();
        }
    }
}
