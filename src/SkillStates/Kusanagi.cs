/*
 * Runs one step of the grounded four-hit sword combo. The step comes from swingIndex clamped to
 * 0–3, and each table row sets that step's hit windows; steps 1 and 2 add a second hit through
 * DoubleBlow. Step 3 is the finisher, with higher damage, a stun, a lightning blade model and
 * bolts, longer hit stop and a forward-upward launch. On the authority, each step also moves the
 * character forward by root motion during its opening part.
 */
using RoR2;
using UnityEngine;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    public class Kusanagi : DoubleBlow
    {
        private static readonly string[] states = { "Kusanagi1", "Kusanagi2", "Kusanagi3", "Kusanagi4" };
        private static readonly float[] hitStarts = { 0.04f, 0.08f, 0.26f, 0.24f };
        private static readonly float[] hitEnds = { 0.35f, 0.24f, 0.38f, 0.38f };
        private static readonly float[] secondStarts = { -1f, 0.32f, 0.55f, -1f };
        private static readonly float[] secondEnds = { -1f, 0.47f, 0.70f, -1f };

        private int step { get { return Mathf.Clamp(swingIndex, 0, 3); } }
        private bool finisher { get { return step == 3; } }

        private float stepped;
        private GameObject bladeLightning;

        public override void OnEnter()
        {
            // Step 0 uses the narrower hitbox group; all later steps use the wide one.
            hitboxGroupName = step == 0 ? "KusanagiGroup" : "KusanagiWideGroup";
            damageType = DamageTypeCombo.GenericPrimary;
            if (finisher) damageType.damageType |= DamageType.Stun1s;
            // Step 0 deals 1.6, steps 1 and 2 deal 1.0 plus a 1.0 second hit, and the finisher
            // deals 3.5.
            damageCoefficient = step == 0 ? 1.6f : finisher ? 3.5f : 1.0f;
            secondDamageCoefficient = 1.0f;
            procCoefficient = 1.0f;
            // The finisher has no push force because ModifyOverlapAttack gives it its own launch
            // vector.
            pushForce = finisher ? 0f : 300f;
            bonusForce = Vector3.zero;
            baseDuration = SasukeStaticValues.kusanagiDurations[step];
            attackStartPercentTime = hitStarts[step];
            attackEndPercentTime = hitEnds[step];
            secondStartPercentTime = secondStarts[step];
            secondEndPercentTime = secondEnds[step];
            earlyExitPercentTime = finisher ? 0.75f : 0.6f;
            hitStopDuration = finisher ? 0.08f : 0.04f;
            attackRecoil = finisher ? 1.0f : 0.4f;
            hitHopVelocity = 4f;
            swingSoundString = SasukeSounds.kusanagiSwing;
            hitSoundString = "";
            muzzleString = "SwingCenter";
            swingEffectPrefab = null;
            hitEffectPrefab = SasukeAssets.hitSparkEffect;
            impactSound = (finisher ? SasukeAssets.bladeLightningHitSoundEvent : SasukeAssets.kusanagiHitSoundEvent).index;
            playbackRateParam = "Roll.playbackRate";

            base.OnEnter();
            TrailBlade(finisher);
            if (UnityEngine.Networking.NetworkServer.active)
            {
                // The slow buff, added only on the server, lasts until the early-exit point; for
                // the finisher that is 0.75 of the duration.
                characterBody.AddTimedBuff(SasukeBuffs.slowedBuff, duration * earlyExitPercentTime);
            }
            if (finisher) LightBlade();
            if (finisher)
            {
                Modules.StormVoice.Say(gameObject, SasukeVoiceLines.Finisher, 0.5f, true);
            }
            else
            {
                Modules.StormVoice.Say(gameObject, SasukeVoiceLines.Grunt, 0.3f, false);
            }
        }

        private void LightBlade()
        {
            Transform point = FindModelChild("BladeCenter");
            if (point && SasukeAssets.chidoriBladePrefab)
            {
                // The blade effect is parented to BladeCenter and destroyed in OnExit.
                bladeLightning = Object.Instantiate(SasukeAssets.chidoriBladePrefab, point);
                bladeLightning.transform.localPosition = Vector3.zero;
                bladeLightning.transform.localRotation = Quaternion.identity;
            }
            Util.PlaySound(SasukeSounds.bladeLightning, gameObject);
        }

        protected override void PlaySwingEffect()
        {
            base.PlaySwingEffect();
            // The finisher adds lightning bolts whenever a swing effect is played.
            if (finisher) Discharge();
        }

        private void Discharge()
        {
            // Facing is flattened. If the character faces straight up or down, the world forward
            // axis is used instead, so the cross product below stays valid.
            Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
            forward.y = 0f;
            forward = forward.sqrMagnitude > 0.001f ? forward.normalized : Vector3.forward;
            Vector3 across = Vector3.Cross(Vector3.up, forward);
            Transform point = FindModelChild("BladeCenter");
            Vector3 origin = point ? point.position : characterBody.corePosition + forward;

            const float reach = 3.8f;
            for (int i = 0; i < 2; i++)
            {
                // Each of the two bolts is turned a random -30 to 30 degrees around up and -10 to
                // 15 degrees around the side axis. Each spans 60–100% of the 3.8 reach.
                Vector3 aim = Quaternion.AngleAxis(Random.Range(-30f, 30f), Vector3.up)
                    * Quaternion.AngleAxis(Random.Range(-10f, 15f), across) * forward;
                LightningBolt.Create(origin, origin + aim * reach * Random.Range(0.6f, 1f), 0.045f, 0.18f, false);
            }
        }

        protected override void PlayAttackAnimation()
        {
            string state = SasukeAnimator.Resolve(animator, "FullBody, Override", states[step], "BufferEmpty");
            PlayCrossfade("FullBody, Override", state, "Roll.playbackRate", duration, 0.05f);
        }

        protected override void ModifyOverlapAttack(OverlapAttack attack)
        {
            base.ModifyOverlapAttack(attack);
            if (finisher)
            {
                Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
                // Adding 0.35 up before normalising lifts the launch about 19 degrees. Facing
                // (0,0,1) gives roughly (0, 264, 755).
                attack.forceVector = (forward + Vector3.up * 0.35f).normalized * 800f;
            }
        }

        protected override void OnHitEnemyAuthority()
        {
            base.OnHitEnemyAuthority();
            if (finisher)
            {
                ShakeEmitter.CreateSimpleShakeEmitter(characterBody.corePosition, new Wave
                {
                    amplitude = 1f,
                    frequency = 25f,
                    cycleOffset = 0f
                }, 0.2f, 20f, true);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor || inHitPause) return;

            // The step distance from kusanagiSteps is spread linearly over window, which is at
            // least 0.1 of the duration. For step 2, window is 0.36 of the duration.
            float window = duration * Mathf.Max(0.1f, attackStartPercentTime + 0.1f);
            float target = SasukeStaticValues.kusanagiSteps[step] * Mathf.Clamp01(stopwatch / window);
            // Only the growth since the last tick is added, so the total movement never exceeds
            // the table distance.
            if (target > stepped)
            {
                Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
                forward.y = 0f;
                characterMotor.rootMotion += forward.normalized * (target - stepped);
                stepped = target;
            }
        }

        public override void OnExit()
        {
            if (bladeLightning) Destroy(bladeLightning);
            base.OnExit();
        }
    }
}
