/*
 * Two skill states for the Mangekyou form. ShunshinExecution picks the marked enemy nearest the
 * crosshair on the authority peer, works out a landing spot behind it, and sends target, spot and
 * facing to other peers through OnSerialize and OnDeserialize. Every peer then plays the blink at
 * 0.1 s and the cut at 0.16 s, while movement, damage, the stock refund and the exit stay with the
 * authority. AmaterasuStare ticks every 0.3 s starting at 0.25 s. Each tick shows an eye flash
 * everywhere, and on the server it ignites the crosshair target and marked enemies in sight,
 * remembers them in a set, and drains gauge from the second tick on.
 */
using System.Linq;
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm
{
    // Shunshin: vanish, reappear behind the Mangekyo-marked enemy and, with a two-hand cut, kill it.
    public class ShunshinExecution : BaseSkillState, IFormState
    {
        /// <summary>
        /// The strike lands this long after the 0.1 s blink, at fixedAge 0.16.
        /// </summary>
        private const float cutDelay = 0.06f;

        private static readonly Color afterimageRim = new Color(2.6f, 0.1f, 0.15f, 1f);
        private static readonly Color afterimageFill = new Color(0.08f, 0f, 0.02f, 0.55f);

        /// <summary>
        /// When false, the state has already handed over to Shunshin and the rest of OnEnter and
        /// FixedUpdate does nothing. It is set by FindTarget on the authority and by OnDeserialize
        /// on other peers.
        /// </summary>
        private bool hasTarget;
        /// <summary>
        /// The network form of target, which non-authority peers resolve back to a HurtBox in
        /// OnEnter.
        /// </summary>
        private HurtBoxReference targetReference;
        private Vector3 destination;
        private Vector3 facing;
        private HurtBox target;
        private bool blinked;
        private bool struck;
        private bool refunded;
        /// <summary>
        /// fixedAge at the moment of the strike. Cancelling is allowed from 0.12 s after it.
        /// </summary>
        private float strikeTime;

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the authority searches. Other peers depend on OnDeserialize having already
            // filled hasTarget, targetReference, destination and facing.
            if (isAuthority)
            {
                target = FindTarget();
                if (!target)
                {
                    // No living marked enemy within 25 m and 20 degrees, so the plain Shunshin
                    // runs instead.
                    outer.SetNextState(new Shunshin());
                    return;
                }

                hasTarget = true;
                targetReference = HurtBoxReference.FromHurtBox(target);
                PlaceBehind(target.healthComponent.body);
                SkillCancel.CancelCombo(gameObject);
            }
            else if (hasTarget)
            {
                target = targetReference.ResolveHurtBox();
            }

            if (!hasTarget) return;

            // The server adds both buffs for 0.35 s, long enough to cover the blink at 0.1 s and
            // the strike at 0.16 s.
            if (NetworkServer.active)
            {
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.35f);
                characterBody.AddTimedBuff(SasukeBuffs.shunshinDodgeBuff, 0.35f);
            }

            var departure = destination - characterBody.footPosition;
            Components.Afterimage.Spawn(gameObject, afterimageRim, afterimageFill, 0.5f);

            // The burst faces from the current position toward the landing spot. It is skipped
            // when the two are under 0.1 m apart, because the offset then gives no usable
            // direction.
            if (SasukeAssets.shunshinBurstEffect && departure.sqrMagnitude > 0.01f)
                EffectManager.SpawnEffect(SasukeAssets.shunshinBurstEffect,
                    new EffectData { origin = characterBody.corePosition, rotation = Quaternion.LookRotation(departure) }, false);
            Util.PlaySound(MangekyouSounds.executionBlink, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.Execution, 0.35f, false);

            PlayCrossfade("FullBody, Override", "DashChakraStart", "Roll.playbackRate", 0.1f, 0.03f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!hasTarget) return;

            if (!blinked && fixedAge >= 0.1f) Blink();

            // After the blink, the facing is applied again on every tick so the body keeps looking
            // at the target through the cut.
            if (blinked && characterDirection && facing.sqrMagnitude > 0.01f)
                characterDirection.forward = facing;

            if (blinked && !struck && fixedAge >= cutDelay + 0.1f) Strike();

            // Only the authority pins the motor, grants the refund and ends the state.
            if (!isAuthority) return;

            if (characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                characterMotor.velocity = Vector3.zero;
            }

            // Checked every tick after the strike, at most once. The stock comes back only while
            // the target's HurtBox still exists and its health component reports it dead.
            if (struck && !refunded && target && target.healthComponent && !target.healthComponent.alive)
            {
                refunded = true;
                if (skillLocator && skillLocator.utility) skillLocator.utility.AddOneStock();
            }

            // Leaves at 0.45 s at the latest, or from 0.28 s (strike 0.16 + 0.12) if a cancel is
            // requested.
            if (fixedAge >= 0.45f ||
                (struck && fixedAge >= strikeTime + 0.12f && SkillCancel.Requested(skillLocator, inputBank, true)))
                outer.SetNextStateToMain();
        }

        /// <summary>
        /// Because results are sorted by angle, the first living, marked result is the one nearest
        /// the crosshair. Unmarked enemies are skipped, not dropped from the search, and the method
        /// returns null when none qualify.
        /// </summary>
        private HurtBox FindTarget()
        {
            var aim = GetAimRay();
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam()),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = 25f,
                maxAngleFilter = 20f
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);
            return search.GetResults().FirstOrDefault(h => h && h.healthComponent && h.healthComponent.alive &&
                h.healthComponent.body && h.healthComponent.body.HasBuff(SasukeBuffs.sharinganMarkBuff));
        }

        /// <summary>
        /// Aims for a spot past the enemy's core along the flat line from this body to it, at enemy
        /// radius + 1.4. For an enemy of radius 1, that is 2.4 m beyond it. A wall in between pulls
        /// the spot back to 0.6 m before the wall. If that leaves it under radius + 0.4 (1.4 m)
        /// from the core, the same distance on the near side is used instead.
        /// </summary>
        private void PlaceBehind(CharacterBody enemy)
        {
            var feet = enemy.corePosition;
            var awayOffset = feet - characterBody.corePosition;
            awayOffset.y = 0f;
            awayOffset = awayOffset.sqrMagnitude > 0.01f ? awayOffset.normalized :
                         characterDirection ? characterDirection.forward : transform.forward;

            float distance = enemy.radius + 1.4f;
            var spot = feet + awayOffset * distance;
            if (Physics.Linecast(feet, spot, out var wall, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                spot = wall.point - awayOffset * 0.6f;
                if ((spot - feet).magnitude < enemy.radius + 0.4f)
                    spot = feet - awayOffset * distance;
            }

            // The spot is a core position. Adding the core-to-feet offset turns it into the foot
            // position that destination stores.
            var feetOffset = characterBody.footPosition - characterBody.corePosition;
            var feetTarget = spot + feetOffset;

            // snap to the ground under a grounded enemy
            if (enemy.characterMotor && enemy.characterMotor.isGrounded &&
                Physics.Raycast(spot + Vector3.up, Vector3.down, out var ground, 5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                feetTarget = ground.point;

            destination = feetTarget;
            // Faces from the core position at the landing spot toward the enemy, flattened. When
            // the two points nearly coincide it falls back to looking back along awayOffset.
            facing = feet - (feetTarget - feetOffset);
            facing.y = 0f;
            facing = facing.sqrMagnitude > 0.01f ? facing.normalized : -awayOffset;
        }

        /// <summary>
        /// Runs on every peer for the facing, animation and effect, but only the authority moves
        /// the body. Adding (transform.position - footPosition) converts the stored foot position
        /// back into a root position.
        /// </summary>
        private void Blink()
        {
            blinked = true;
            if (isAuthority && characterMotor)
            {
                var correction = destination + (transform.position - characterBody.footPosition);
                characterMotor.Motor.SetPosition(correction, true);
                characterMotor.velocity = Vector3.zero;
            }

            if (characterDirection)
                characterDirection.forward = facing;
            PlayCrossfade("FullBody, Override", "ExecutionSlash", "Roll.playbackRate", 0.45f, 0.03f);

            if (SasukeAssets.shunshinBurstEffect)
                EffectManager.SpawnEffect(SasukeAssets.shunshinBurstEffect,
                    new EffectData { origin = destination + Vector3.up, rotation = Quaternion.LookRotation(facing) }, false);
        }

        /// <summary>
        /// The sound, trail and flash play on every peer, and only the authority fires damage. If
        /// the target is gone, the blast centres 1.5 m ahead of this body.
        /// </summary>
        private void Strike()
        {
            struck = true;
            strikeTime = fixedAge;

            var struckHealth = target ? target.healthComponent : null;
            var strikePoint = (struckHealth && struckHealth.body) ? struckHealth.body.corePosition
                              : characterBody.corePosition + facing * 1.5f;

            Util.PlaySound(MangekyouSounds.executionCut, gameObject);
            BladeTrail.Emit(gameObject, 0.3f, BladeTrail.Style.Mangekyou);
            if (MangekyouContent.executionFlashEffect)
                EffectManager.SpawnEffect(MangekyouContent.executionFlashEffect,
                    new EffectData { origin = strikePoint, rotation = Quaternion.LookRotation(facing) }, false);

            if (!isAuthority) return;

            bool paralyzed = struckHealth && struckHealth.body && struckHealth.body.HasBuff(MangekyouContent.genjutsuBuff);
            // Damage is 4 × damageStat, or 8 × damageStat when the struck enemy has genjutsuBuff.
            // With no falloff, every enemy within 3 m takes the full amount.
            var damage = MangekyouStaticValues.executionDamageCoefficient *
                         (paralyzed ? MangekyouStaticValues.executionTrappedMultiplier : 1f) * damageStat;

            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = strikePoint,
                radius = MangekyouStaticValues.executionRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = damage,
                baseForce = 600f,
                bonusForce = Vector3.zero,
                crit = RollCrit(),
                damageType = DamageTypeCombo.GenericUtility,
                procCoefficient = 1f
            }.Fire();

            ShakeEmitter.CreateSimpleShakeEmitter(strikePoint, new Wave { amplitude = 1.2f, frequency = 25f, cycleOffset = 0f }, 0.15f, 15f, true);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Before the strike, only PrioritySkill or higher can interrupt. After it, Skill is
            // enough.
            return struck ? InterruptPriority.Skill : InterruptPriority.PrioritySkill;
        }

        /// <summary>
        /// The write order must match OnDeserialize exactly. The target, destination and facing are
        /// written only when hasTarget is true, because other peers do not recompute them.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(hasTarget);
            if (!hasTarget) return;
            targetReference.Write(writer);
            writer.Write(destination);
            writer.Write(facing);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            hasTarget = reader.ReadBoolean();
            if (!hasTarget) return;
            targetReference = new HurtBoxReference();
            targetReference.Read(reader);
            destination = reader.ReadVector3();
            facing = reader.ReadVector3();
        }
    }

    // the stare: fire from the eyes, held as long as you keep looking.
    public class AmaterasuStare : BaseSkillState, IFormState
    {
        /// <summary>
        /// After 0.35 s the gesture switches from the cast to the hold loop.
        /// </summary>
        private const float holdPoseTime = 0.35f;

        /// <summary>
        /// The health components this stare has already ignited. It is passed to Ignite and
        /// MarkedInSight, and it starts empty in every new state.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<HealthComponent> lit =
            new System.Collections.Generic.HashSet<HealthComponent>();

        private float nextTick;
        private int ticks;
        private bool holdingPose;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation("Gesture, Override", "Amaterasu", "ThrowBomb.playbackRate", 0.65f, 0f);
            Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.Amaterasu, 1f, true);
            StartAimMode(1f, false);
            // Ticks then fall at 0.25, 0.55, 0.85 s and so on, at most one per FixedUpdate.
            nextTick = 0.25f;  // first tick after the cast
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StartAimMode(0.5f, false);

            if (!holdingPose && fixedAge >= holdPoseTime)
            {
                holdingPose = true;
                PlayCrossfade("Gesture, Override", "AmaterasuHold", 0.1f);
            }

            if (fixedAge >= nextTick)
            {
                Tick();
                ++ticks;
                nextTick += MangekyouStaticValues.stareTickInterval;
            }

            if (!isAuthority) return;

            // after the first tick: stop on release or once the hold runs out
            if (ticks >= 1 && (!IsKeyDownAuthority() ||
                fixedAge >= MangekyouStaticValues.stareCastTime + MangekyouStaticValues.stareMaxHold))
                outer.SetNextStateToMain();
        }

        /// <summary>
        /// The eye flash is spawned on every peer as a child of the eye and removed after 1 s.
        /// Targeting and damage run only on the server.
        /// </summary>
        private void Tick()
        {
            var eye = FindModelChild("EyePoint");
            if (eye && SasukeAssets.mangekyouFlashPrefab)
                Object.Destroy(Object.Instantiate(SasukeAssets.mangekyouFlashPrefab, eye.position, eye.rotation, eye), 1f);

            if (!NetworkServer.active) return;

            var ray = GetAimRay();
            var team = GetTeam();
            bool crit = RollCrit();

            // The crosshair victim counts within 60 m. The fourth argument to Ignite is true only
            // the first time that victim is lit. Ground is burned only on the first tick, and only
            // when no enemy was hit.
            var struck = AmaterasuAim.AtCrosshair(ray, team, healthComponent, 60f,
                out bool hitGround, out Vector3 groundPoint);
            if (struck && struck.healthComponent)
            {
                var victim = struck.healthComponent;
                if (AmaterasuFlames.Ignite(gameObject, victim, crit, !lit.Contains(victim), true, lit, 0f))
                    lit.Add(victim);
            }
            else if (ticks == 0 && hitGround)
            {
                AmaterasuFlames.BurnGround(gameObject, groundPoint, crit);
            }

            // every marked enemy in sight; a wider reach after the first tick
            float reach = ticks == 0 ? 0f : 10f;
            // Marked enemies within 40 m. The reach argument is 0 on the first tick and 10 after
            // it, and lit is passed in with each ignited body added to it.
            foreach (var body in AmaterasuAim.MarkedInSight(ray, team, 40f, reach, true, lit))
            {
                if (AmaterasuFlames.Ignite(gameObject, body.healthComponent, crit, true, true, lit, 0f))
                    lit.Add(body.healthComponent);
            }

            // holding costs gauge on every tick after the first
            if (ticks > 0) FormGauge.Add(characterBody, -MangekyouStaticValues.stareGaugePerSecond * 0.3f);
        }

        public override void OnExit()
        {
            // The gesture layer is cleared only if the hold pose started. Before that, the
            // Amaterasu cast animation is left to play out.
            if (holdingPose)
                PlayCrossfade("Gesture, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
