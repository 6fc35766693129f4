using EntityStates;
using RoR2;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    internal static class Targets
    {
        // True when a living enemy hurtbox, other than his own, lies within radius of the point.
        public static bool EnemyNear(GameObject self, TeamIndex team, Vector3 point, float radius)
        {
            HealthComponent ignored = self ? self.GetComponent<HealthComponent>() : null;
            Collider[] hits = Physics.OverlapSphere(point, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            foreach (Collider hit in hits)
            {
                HurtBox hurtBox = hit.GetComponent<HurtBox>();
                if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.alive
                    && hurtBox.healthComponent != ignored
                    && FriendlyFireManager.ShouldDirectHitProceed(hurtBox.healthComponent, team))
                    return true;
            }
            return false;
        }
    }

    // A short, fast dash along the aim with a brief invulnerability window, a fading red afterimage trail
    // and a burst at the takeoff point.
    public class Shunshin : BaseSkillState
    {
        const float trailFor = 0.25f;
        const float afterimageInterval = 0.05f;
        const float afterimageLifetime = 0.35f;
        static readonly Color afterimageRim = new Color(2.2f, 0.15f, 0.2f, 1f);
        static readonly Color afterimageFill = new Color(0.04f, 0f, 0.06f, 0.5f);
        const float leanIn = 0.12f;
        const float liftOff = 0.1f;

        Vector3 direction;
        Vector3 facing;
        float nextAfterimage;
        bool dashLooping;

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
            {
                // Only the authority picks the direction; other clients get it through
                // serialization.
                direction = GetAimRay().direction.normalized;
                // On the ground he does not dash down into the floor; in the air he keeps the full aim.
                if (isGrounded && direction.y < 0f)
                {
                    direction.y = 0f;
                    // A dash aimed straight down from the ground flattens to nothing, so the
                    // body's forward is used instead.
                    direction = direction.sqrMagnitude > 0.001f ? direction.normalized : (characterDirection ? characterDirection.forward : transform.forward);
                }
                facing = direction;
                facing.y = 0f;
                // Aiming straight up or down leaves no flat heading, so fall back to the body's facing.
                if (facing.sqrMagnitude < 0.001f) facing = characterDirection ? characterDirection.forward : transform.forward;
                facing.Normalize();
                SkillCancel.CancelCombo(gameObject);
                // An upward dash lifts him off the ground first.
                if (characterMotor && direction.y > liftOff)
                    characterMotor.Motor.ForceUnground(liftOff);
                if (!isGrounded || direction.y > liftOff)
                {
                    LaunchFlight.Begin(characterBody, true);
                }
            }

            // A short window of invincibility and dodge under every dash.
            if (NetworkServer.active)
            {
                // Buffs can only be added on the server, so this window is granted there whoever
                // owns the dash.
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.3f);
                characterBody.AddTimedBuff(SasukeBuffs.shunshinDodgeBuff, 0.3f);
            }

            PlayCrossfade("FullBody, Override", "DashChakraStart", "Roll.playbackRate", leanIn, 0.04f);
            Util.PlaySound(SasukeSounds.shunshin, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.Shunshin, trailFor, false);

            // Tilts the model along the dash direction.
            ModelTilt.Set(gameObject, ModelTilt.PitchOf(direction));
            if (SasukeAssets.shunshinBurstEffect && direction.sqrMagnitude > 0.01f)
                EffectManager.SpawnEffect(SasukeAssets.shunshinBurstEffect, new EffectData
                {
                    origin = characterBody.corePosition,
                    rotation = Quaternion.LookRotation(direction)
                }, false);

            Transform chest = FindModelChild("Chest");
            if (chest && SasukeAssets.dashTrailPrefab)
            {
                var trail = Object.Instantiate(SasukeAssets.dashTrailPrefab, chest);
                trail.transform.localPosition = Vector3.zero;
                trail.AddComponent<FadingTrail>().emitFor = trailFor;
            }
        }

        public override void Update()
        {
            base.Update();
            // Afterimages appear every 0.05 seconds during the 0.25 second trail window, about
            // five per dash.
            if (age < trailFor && age >= nextAfterimage)
            {
                nextAfterimage = age + afterimageInterval;
                Afterimage.Spawn(gameObject, afterimageRim, afterimageFill, afterimageLifetime);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Keep him facing along the dash.
            if (characterDirection && facing.sqrMagnitude > 0.01f)
                characterDirection.forward = facing;
            // The lean plays once, then the loop pose holds.
            if (!dashLooping && fixedAge >= leanIn)
            {
                dashLooping = true;
                PlayCrossfade("FullBody, Override", "DashChakra", 0.04f);
            }

            // Only the authority drives the motor; the animation and facing above run on every
            // client.
            if (!isAuthority || !characterMotor) return;

            // Full dash speed for the trail window, then he leaves at move speed.
            if (fixedAge < trailFor)
            {
                characterMotor.moveDirection = Vector3.zero;
                // At 40 units a second for 0.25 seconds the dash covers about 10 units.
                characterMotor.velocity = direction * 40f;
                return;
            }
            characterMotor.velocity = direction * characterBody.moveSpeed;
            // Leaving at move speed rather than stopping dead keeps his momentum when control
            // returns.
            outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // Back to his own pose, upright.
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);
            ModelTilt.Set(gameObject, 0f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Both vectors are written so clients can face and tilt along the same dash as the
            // authority.
            writer.Write(direction);
            writer.Write(facing);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            direction = reader.ReadVector3();
            facing = reader.ReadVector3();
        }
    }
}
