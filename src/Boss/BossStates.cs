/*
 * Runs the rival boss's timed moves as entity states built on one shared base. The base drives the
 * full-body and gesture animator layers, holds him in place, turns him, hides him and places his
 * feet. Each move counts fixedAge and fires its events once each, guarded by bool flags. When its
 * time runs out, the authority hands control back to the main state. Buffs, damage and blasts run
 * only where NetworkServer.active, while the target, blink destination and rest settings travel
 * through OnSerialize and OnDeserialize. The ribcage component below enters the stagger state when
 * the cage breaks, and the stagger sets and clears the down buff that raises his damage taken.
 */
using EntityStates;
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    /// <summary>The stagger after the ribcage breaks: he drops, holds still and takes extra damage while it lasts.</summary>
    public class BossRibStagger : BossState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            // The Land pose is paced over 3.2 seconds, longer than the 2-second stagger, so the
            // clip is still playing when OnExit blends it out.
            this.Play("Land", 3.2f, 0.05f, "BufferEmpty");
            Util.PlaySound(SusanooSounds.shatter, base.gameObject);
            if (NetworkServer.active)
            {
                // Only the server may add the buff; while it is on,
                // TakaBossRibcage.OnIncomingDamageServer multiplies each incoming blow by 1.5.
                TakaBossRibcage.SetDown(base.characterBody, true);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            this.Hold();
            // Only the authority ends the state, after 2 seconds; other peers follow through the
            // state machine.
            if (base.isAuthority && base.fixedAge >= 2f)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            if (NetworkServer.active)
            {
                // Clearing the buff here ends the extra damage whenever the state exits, whether
                // by its timer or by a Death-level interrupt.
                TakaBossRibcage.SetDown(base.characterBody, false);
            }
            this.Release(0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Death priority means only an interrupt at Death or above can cut the stagger short.
            return InterruptPriority.Death;
        }
    }

    /// <summary>The shared base of the boss moves: the full-body layer for his poses and the gesture layer for the hand.</summary>
    public abstract class BossState : BaseState
    {
        /// <summary>
        /// The move's target is written and read in OnSerialize/OnDeserialize so the receiving side
        /// aims at the same object.
        /// </summary>
        public GameObject target;

        /// <summary>
        /// Records whether this state has added to the model's invisibility count, so Hide changes
        /// the count at most once in each direction.
        /// </summary>
        private bool hidden;

        protected CharacterBody TargetBody
        {
            get
            {
                // Looked up on every read; null when there is no target or it has no
                // CharacterBody.
                return (target != null) ? target.GetComponent<CharacterBody>() : null;
            }
        }

        /// <summary>Whether the boss has awakened.</summary>
        protected bool Awakened
        {
            get
            {
                return TakaBoss.IsAwakened(this.characterBody);
            }
        }

        protected TeamIndex Team
        {
            get
            {
                // Falls back to the Monster team when the body has no team component.
                return (this.characterBody.teamComponent == null) ? TeamIndex.Monster : this.characterBody.teamComponent.teamIndex;
            }
        }

        protected void Play(string state, float duration, float crossfade = 0.08f, string fallback = "BufferEmpty")
        {
            // The state name comes from SasukeAnimator.Resolve for the full-body layer, with the
            // fallback passed on; the duration is floored at 0.05 seconds before it is used to
            // pace the clip.
            string resolved = SasukeAnimator.Resolve(base.GetModelAnimator(), "FullBody, Override", state, fallback);
            base.PlayCrossfade("FullBody, Override", resolved, "Roll.playbackRate", Mathf.Max(0.05f, duration), crossfade);
        }

        protected void Loop(string state, float crossfade = 0.1f)
        {
            Animator modelAnimator = base.GetModelAnimator();
            if (modelAnimator)
            {
                // Resets the shared rate parameter to 1, because an earlier Play or Pace may have
                // left it stretched and the loop would otherwise run at that speed.
                modelAnimator.SetFloat("Roll.playbackRate", 1f);
            }
            base.PlayCrossfade("FullBody, Override", SasukeAnimator.Resolve(modelAnimator, "FullBody, Override", state, "BufferEmpty"), crossfade);
        }

        protected void Release(float crossfade = 0.2f)
        {
            // Blending the full-body layer to BufferEmpty hands the pose back to the underlying
            // animation.
            base.PlayCrossfade("FullBody, Override", "BufferEmpty", crossfade);
        }

        /// <summary>Raises the hand to the eye with the Amaterasu gesture, and holds it there if asked.</summary>
        protected void HandToEye(bool hold)
        {
            base.PlayAnimation("Gesture, Override", "Amaterasu", "ThrowBomb.playbackRate", 0.65f, 0f);
            if (hold)
            {
                // With hold set, the gesture crossfades straight on into AmaterasuHold over 0.3
                // seconds, which keeps the hand raised until HandDown.
                base.PlayCrossfade("Gesture, Override", "AmaterasuHold", 0.3f);
            }
        }

        protected void HandDown()
        {
            base.PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
        }

        protected void Face(Vector3 point)
        {
            // Below a squared length of 0.01 (0.1 units) the facing is left alone, so a point at
            // his own feet cannot give a zero direction.
            Vector3 v = BossStrike.Flat(point - base.transform.position);
            if (base.characterDirection && v.sqrMagnitude > 0.01f)
            {
                base.characterDirection.forward = v.normalized;
            }
        }

        /// <summary>Turns toward the point by at most the given number of degrees.</summary>
        protected void Turn(Vector3 point, float most)
        {
            Vector3 v = BossStrike.Flat(point - base.transform.position);
            if (base.characterDirection && v.sqrMagnitude > 0.01f)
            {
                // RotateTowards caps the turn at most degrees per call; with most 30 and the point
                // behind him, one call turns him 30 degrees, and with 180 he faces it outright.
                base.characterDirection.forward = Vector3.RotateTowards(this.Forward, v.normalized, most * Mathf.Deg2Rad, 0f);
            }
        }

        /// <summary>Sets the playback rate so the clip fills the given duration.</summary>
        protected void Pace(string state, float duration)
        {
            Animator modelAnimator = base.GetModelAnimator();
            if (modelAnimator)
            {
                // The rate is clip length over duration: a 1.3-second clip paced to 0.65 seconds
                // gets a rate of 2; the 0.05 floor keeps the divisor off zero.
                modelAnimator.SetFloat("Roll.playbackRate", SasukeAnimator.ClipLength(state) / Mathf.Max(0.05f, duration));
            }
        }

        protected Vector3 Forward
        {
            get
            {
                Vector3 v = base.characterDirection ? base.characterDirection.forward : base.transform.forward;
                v.y = 0f;
                // The facing is flattened; if it is nearly vertical (squared length under 0.001),
                // world forward is used instead.
                return (v.sqrMagnitude > 0.001f) ? v.normalized : Vector3.forward;
            }
        }

        /// <summary>No walking: he stands still, and only falls.</summary>
        protected void Hold()
        {
            // Only the authority drives the motor; elsewhere this does nothing.
            if (!base.isAuthority || !base.characterMotor)
            {
                return;
            }
            base.characterMotor.moveDirection = Vector3.zero;
            // Horizontal speed and any upward speed are dropped and only falling is kept: a
            // velocity of (5, 3, 2) becomes (0, 0, 0), and (5, -4, 2) becomes (0, -4, 0).
            base.characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, base.characterMotor.velocity.y), 0f);
        }

        /// <summary>Puts his feet on the given point at once.</summary>
        protected void PlaceFeet(Vector3 feet)
        {
            if (!base.isAuthority || !base.characterMotor)
            {
                return;
            }
            base.characterMotor.moveDirection = Vector3.zero;
            base.characterMotor.velocity = Vector3.zero;
            // Adding the offset between his transform and his foot position puts his feet, not his
            // pivot, on the point; speed is zeroed first so he does not carry momentum out of the
            // jump.
            base.characterMotor.Motor.SetPosition(feet + (base.transform.position - base.characterBody.footPosition), false);
        }

        /// <summary>A landing point beside the target, short of it along the way he comes or past it, on ground near the target's height; the target's own point if there is none.</summary>
        protected Vector3 Short(Vector3 from, Vector3 to)
        {
            Vector3 v = BossStrike.Flat(to - from);
            // The gap from the target is his radius (at least 1.5) plus 2: a radius of 1 gives 3.5
            // units.
            float gap = Mathf.Max(base.characterBody.radius, 1.5f) + 2f;
            // When the approach is under 0.5 units horizontally it gives no usable direction, so
            // his own facing stands in.
            v = (v.sqrMagnitude > 0.25f) ? v.normalized : this.Forward;
            // Side -1 is tried first, the spot short of the target on his way in; side +1, the
            // spot past it, is used only if the first finds no ground.
            foreach (float side in new float[]
            {
                -1f,
                1f
            })
            {
                RaycastHit raycastHit;
                // The ray starts 4 units above the candidate and reaches 8 down through world
                // geometry; a hit counts only within 3 units of the target's height, which rejects
                // ledges and pits.
                if (Physics.Raycast(to + v * gap * side + Vector3.up * 4f, Vector3.down, out raycastHit, 8f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore) && Mathf.Abs(raycastHit.point.y - to.y) < 3f)
                {
                    return raycastHit.point;
                }
            }
            // With neither side usable he lands on the target's point itself.
            return to;
        }

        protected UnityEngine.Transform Child(string name)
        {
            return base.FindModelChild(name);
        }

        /// <summary>Speaks one of the given lines.</summary>
        protected void Say(string[] lines, bool important = true)
        {
            SasukeMangekyouMod.Modules.StormVoice.Say(base.gameObject, lines, 1f, important);
        }

        /// <summary>Hides or shows his model.</summary>
        protected void Hide(bool hide)
        {
            Transform modelTransform = base.GetModelTransform();
            CharacterModel characterModel = modelTransform ? modelTransform.GetComponent<CharacterModel>() : null;
            if (!characterModel || hide == this.hidden)
            {
                return;
            }
            this.hidden = hide;
            // invisibilityCount is a counter shared with other hiders, so each hide must be paired
            // with one show; the hidden flag keeps repeated calls from unbalancing it.
            characterModel.invisibilityCount += (hide ? 1 : -1);
        }

        /// <summary>The Shunshin burst and sound, with an afterimage if asked.</summary>
        protected void Flicker(bool afterimage)
        {
            if (SasukeAssets.shunshinBurstEffect)
            {
                EffectManager.SpawnEffect(SasukeAssets.shunshinBurstEffect, new EffectData
                {
                    origin = base.characterBody.corePosition,
                    rotation = Quaternion.LookRotation(this.Forward)
                }, false);
            }
            if (afterimage)
            {
                // Colour components above 1 give the afterimage an over-bright red tint.
                Afterimage.Spawn(base.gameObject, new Color(3f, 0.25f, 0.25f, 1f), new Color(0.25f, 0f, 0.03f, 0.5f), 0.5f);
            }
            Util.PlaySound(SasukeSounds.shunshin, base.gameObject);
        }

        /// <summary>Lights the Chidori blade on his sword.</summary>
        protected GameObject LightBlade()
        {
            Transform bladeCenter = base.FindModelChild("BladeCenter");
            if (!bladeCenter || !SasukeAssets.chidoriBladePrefab)
            {
                return null;
            }
            // The blade is parented to BladeCenter at zero offset, so it follows the sword; the
            // caller owns the returned object and must destroy it, and gets null when the child or
            // prefab is missing.
            GameObject blade = UnityEngine.Object.Instantiate<GameObject>(SasukeAssets.chidoriBladePrefab, bladeCenter);
            blade.transform.localPosition = Vector3.zero;
            blade.transform.localRotation = Quaternion.identity;
            Util.PlaySound(SasukeSounds.bladeLightning, base.gameObject);
            return blade;
        }

        public override void OnExit()
        {
            // Showing the model on exit undoes any Hide(true) left by a state that ends early.
            this.Hide(false);
            base.OnExit();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Only the target is sent here; subclasses with more to send write it after this call
            // and read it in the same order.
            writer.Write(this.target);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            this.target = reader.ReadGameObject();
        }
    }

    public class BossMain : GenericCharacterMain
    {
    }

    /// <summary>His entrance: the ground around him is lit, he appears, his eye turns and the Susanoo rises with a blast.</summary>
    public class BossEntrance : BossState
    {
        /// <summary>
        /// The ground point under him, found once on entry; every effect and the blast are placed
        /// around it.
        /// </summary>
        private Vector3 feet;

        /// <summary>
        /// His facing after he turns to the nearest player, kept so the ring of fire is laid out
        /// around that facing even if he turns later.
        /// </summary>
        private Vector3 forward;

        /// <summary>
        /// How many of the 12 fire spots have been lit so far.
        /// </summary>
        private int lit;

        private bool ground;

        private bool arrived;

        private bool eye;

        private bool susanoo;

        public override void OnEnter()
        {
            base.OnEnter();
            this.feet = BossStrike.Ground(base.characterBody.footPosition, 3f, 10f);
            CharacterBody nearest = null;
            float nearestDistance = float.PositiveInfinity;
            // Picks the living player-controlled body closest to his feet by squared distance;
            // with none alive he keeps his spawn facing.
            foreach (CharacterBody player in CharacterBody.readOnlyInstancesList)
            {
                if (player.isPlayerControlled && player.healthComponent && player.healthComponent.alive)
                {
                    float sqrMagnitude = (player.corePosition - this.feet).sqrMagnitude;
                    if (sqrMagnitude < nearestDistance)
                    {
                        nearestDistance = sqrMagnitude;
                        nearest = player;
                    }
                }
            }
            if (nearest)
            {
                this.Face(nearest.footPosition);
            }
            this.forward = this.Forward;
            // He stays hidden, and on the server invincible, until he appears at 0.7 seconds; the
            // buff comes off in OnExit.
            this.Hide(true);
            if (NetworkServer.active)
            {
                base.characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
            }
            Util.PlaySound(SasukeSounds.amaterasuCast, base.gameObject);
            BossStrike.Shake(this.feet, 1f, 0.6f, 60f);
            KizunaBossCinematic.Play(base.characterBody, KizunaBossCinematic.Kind.Entrance, 3.5f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            this.Hold();
            // Spot i is due at i × 0.05 seconds, and the while loop lights every spot that has
            // come due, so a long tick cannot skip any; all 12 are lit by 0.55 seconds.
            while (this.lit < 12 && fixedAge >= this.lit * 0.05f)
            {
                // The bearings alternate out from behind him: lit 0 gives 180, lit 1 gives 150,
                // lit 2 gives 210, lit 3 gives 120, and so on until lit 11 gives 0, directly
                // ahead, closing a ring of twelve spots 30 degrees apart at 8 units.
                int pair = (this.lit + 1) / 2;
                float side = (this.lit % 2 == 0) ? 1f : -1f;
                float bearing = 180f + side * pair * 30f;
                Vector3 spot = BossStrike.Ground(this.feet + Quaternion.AngleAxis(bearing, Vector3.up) * this.forward * 8f, 4f, 8f);
                if (SasukeAssets.amaterasuIgniteEffect)
                {
                    EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect, new EffectData
                    {
                        origin = spot,
                        scale = 2.6f
                    }, false);
                }
                // The ignite sound plays on every third spot (0, 3, 6, 9), four times in all,
                // rather than twelve overlapping times.
                if (this.lit % 3 == 0)
                {
                    Util.PlaySound(SasukeSounds.amaterasuIgnite, base.gameObject);
                }
                this.lit++;
            }
            if (!this.ground && fixedAge >= 0.3f)
            {
                this.ground = true;
                if (SasukeAssets.amaterasuGroundEffect)
                {
                    EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect, new EffectData
                    {
                        origin = this.feet,
                        rotation = Quaternion.identity,
                        scale = 7.2f
                    }, false);
                }
            }
            // At 0.7 seconds he appears in a flicker with a larger ignite at his feet.
            if (!this.arrived && fixedAge >= 0.7f)
            {
                this.arrived = true;
                this.Hide(false);
                Play("MangekyouAwaken", 1.1f, 0.02f, "BufferEmpty");
                Flicker(false);
                if (SasukeAssets.amaterasuIgniteEffect)
                {
                    EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect, new EffectData
                    {
                        origin = this.feet,
                        scale = 4.5f
                    }, false);
                }
                Util.PlaySound(SasukeSounds.amaterasuIgnite, base.gameObject);
            }
            // At 1 second the Mangekyou eye turns, with a flash parented to EyePoint that is
            // destroyed after 1 second, and he speaks his intro line.
            if (!this.eye && fixedAge >= 1f)
            {
                this.eye = true;
                SharinganEyes.Mangekyou(base.gameObject, 2.6000001f);
                Transform eyePoint = Child("EyePoint");
                if (eyePoint && SasukeAssets.mangekyouFlashPrefab)
                {
                    UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate<GameObject>(SasukeAssets.mangekyouFlashPrefab, eyePoint.position, eyePoint.rotation, eyePoint), 1f);
                }
                Util.PlaySound(SasukeSounds.perfectDodge, base.gameObject);
                this.Say(SasukeVoiceLines.Intro, true);
            }
            // At 1.85 seconds the Susanoo shows and, on the server only, the blast and heavy shake
            // land at his feet.
            if (!this.susanoo && fixedAge >= 1.85f)
            {
                this.susanoo = true;
                this.Release(0.3f);
                SusanooGuard.Show(base.gameObject, 1.15f);
                Util.PlaySound(SasukeSounds.susanooForm, base.gameObject);
                if (SasukeAssets.amaterasuIgniteEffect)
                {
                    EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect, new EffectData
                    {
                        origin = base.characterBody.corePosition,
                        scale = 8f
                    }, false);
                }
                if (NetworkServer.active)
                {
                    BossStrike.Blast(base.characterBody, this.feet, 8f, 1.5f, 2500f, 600f, DamageTypeCombo.Generic, 1f);
                    BossStrike.Shake(this.feet, 3f, 0.5f, 80f);
                }
            }
            // The entrance hands control back at 3.2 seconds.
            if (base.isAuthority && fixedAge >= 3.2f)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            KizunaBossCinematic.Stop(base.characterBody);
            // The buff is removed only if present, so a second removal cannot be attempted.
            if (NetworkServer.active && base.characterBody.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
            {
                base.characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
            }
            this.Release(0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Two steps above Death, so even a Death-level interrupt, such as the stagger the
            // ribcage triggers, cannot cut the entrance short.
            return InterruptPriority.Death + 2;
        }
    }

    /// <summary>The four-blow Kusanagi string: each blow turns him toward the target, steps him forward and strikes in an arc in front of him; the last one is carried by the lightning blade.</summary>
    public class BossCombo : BossState
    {
        private bool Last
        {
            get
            {
                // The blow index runs from 0 to 3, so the fourth blow is the last.
                return this.blow == BossCombo.states.Length - 1;
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // blow starts at -1, so the first Next makes it 0.
            this.Next();
        }

        private void Next()
        {
            this.blow++;
            this.blowStart = base.fixedAge;
            this.struck = false;
            this.stepped = 0f;
            CharacterBody targetBody = this.TargetBody;
            if (targetBody)
            {
                // The opening blow may turn him fully toward the target; each later blow turns him
                // by at most 30 degrees, so a moving target can slip past the string.
                this.Turn(targetBody.footPosition, (this.blow == 0) ? 180f : 30f);
            }
            if (this.blow == 0)
            {
                // The opening blow always strikes at 0.65 seconds, however it is tuned. The clip
                // is paced so the hit fraction is reached then, and the blow lasts 0.65 plus the
                // normal time left after the hit. With a duration of 1 and a hit of 0.5, the clip
                // plays over 1.3 seconds and the blow lasts 1.15.
                this.hitAt = 0.65f;
                this.duration = 0.65f + TakaBossValues.comboDurations[0] * (1f - TakaBossValues.comboHits[0]);
                this.Play(BossCombo.states[0], 0.65f / TakaBossValues.comboHits[0], 0.12f, "BufferEmpty");
            }
            else
            {
                // Later blows take their duration from the table and strike at that fraction of
                // it; the values tables need one entry per state, four in all.
                this.duration = TakaBossValues.comboDurations[this.blow];
                this.hitAt = this.duration * TakaBossValues.comboHits[this.blow];
                this.Play(BossCombo.states[this.blow], this.duration, 0.06f, "BufferEmpty");
                Util.PlaySound(SasukeSounds.kusanagiSwing, base.gameObject);
            }
            if (this.Last)
            {
                // The blade lit for the last blow is destroyed when recovery starts or in OnExit.
                this.lightning = this.LightBlade();
                this.Say(SasukeVoiceLines.Finisher, false);
            }
            else
            {
                SasukeMangekyouMod.Modules.StormVoice.Say(base.gameObject, SasukeVoiceLines.Grunt, 0.4f, false);
            }
            // The trail lasts the whole blow, and the last flag is passed on.
            BladeTrail.Emit(base.gameObject, this.duration, this.Last);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            float sinceBlow = base.fixedAge - this.blowStart;
            // After the last blow he stands still for 0.9 seconds, counted from its end, before
            // control goes back to the main state.
            if (this.recovering)
            {
                this.Hold();
                if (base.isAuthority && sinceBlow >= 0.9f)
                {
                    this.outer.SetNextStateToMain();
                }
                return;
            }
            // At the opening blow's hit moment the clip is repaced to the normal duration and the
            // swing sound plays, once, thanks to the paced flag.
            if (this.blow == 0 && !this.paced && sinceBlow >= this.hitAt)
            {
                this.paced = true;
                this.Pace(BossCombo.states[0], TakaBossValues.comboDurations[0]);
                Util.PlaySound(SasukeSounds.kusanagiSwing, base.gameObject);
            }
            if (base.isAuthority && base.characterMotor)
            {
                base.characterMotor.moveDirection = Vector3.zero;
                base.characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, base.characterMotor.velocity.y), 0f);
                // The step target grows from 0 to the full step by the hit moment, and only the
                // increase is added as root motion. With a step of 3 and a hit at 0.3 seconds, he
                // has moved 1.5 by 0.15 seconds and 3 by 0.3, then no more.
                float step = TakaBossValues.comboSteps[this.blow] * Mathf.Clamp01(sinceBlow / Mathf.Max(0.05f, this.hitAt));
                if (step > this.stepped)
                {
                    base.characterMotor.rootMotion += this.Forward * (step - this.stepped);
                    this.stepped = step;
                }
            }
            if (!this.struck && sinceBlow >= this.hitAt)
            {
                this.struck = true;
                this.Strike();
            }
            // Next returns at once so the new blow's timing starts fresh; the last blow instead
            // switches to recovery and restarts blowStart for the 0.9-second count.
            if (sinceBlow >= this.duration)
            {
                if (!this.Last)
                {
                    this.Next();
                    return;
                }
                this.recovering = true;
                this.blowStart = base.fixedAge;
                if (this.lightning)
                {
                    Destroy(this.lightning);
                }
            }
        }

        private void Strike()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            bool last = this.Last;
            // The sector's apex sits 1.5 units behind his core and the radius is 1.5 longer, so
            // the arc reaches 8.5 units (10 on the last blow) in front of his core and still
            // covers bodies pressed against him.
            Vector3 apex = base.characterBody.corePosition - this.Forward * 1.5f;
            Vector3 forward = this.Forward;
            float radius = (last ? 10f : 8.5f) + 1.5f;
            float half = last ? 75f : 60f;
            // Hit returns how many bodies were struck; the last blow knocks them back at 3200
            // forward and 600 up, the others at 600 forward.
            int hit = BossStrike.Hit(base.characterBody, (CharacterBody body) => BossStrike.InSector(apex, forward, radius, half, body, 6f), TakaBossValues.comboDamages[this.blow], (CharacterBody body) => last ? (forward * 3200f + Vector3.up * 600f) : (forward * 600f), DamageTypeCombo.GenericPrimary, 1f, null, SasukeAssets.hitSparkEffect);
            if (last && SasukeAssets.lightningBurstEffect)
            {
                EffectManager.SpawnEffect(SasukeAssets.lightningBurstEffect, new EffectData
                {
                    origin = base.characterBody.corePosition + forward * 5f,
                    scale = 4f
                }, true);
            }
            // The burst on the last blow shows even on a miss, but the hit sound and the extra
            // shake play only when something was struck.
            if (hit > 0)
            {
                EffectManager.SimpleSoundEffect((last ? SasukeAssets.bladeLightningHitSoundEvent : SasukeAssets.kusanagiHitSoundEvent).index, base.characterBody.corePosition, true);
                if (last)
                {
                    BossStrike.Shake(base.characterBody.corePosition, 2f, 0.3f, 30f);
                }
            }
        }

        public override void OnExit()
        {
            if (this.lightning)
            {
                Destroy(this.lightning);
            }
            Release(0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        /// <summary>
        /// -1 means no blow has started yet.
        /// </summary>
        private int blow = -1;

        private float blowStart;

        private float duration;

        private float hitAt;

        private float stepped;

        private bool struck;

        private bool paced;

        private bool recovering;

        private GameObject lightning;

        /// <summary>
        /// The clip names are indexed by blow, in step with the TakaBossValues arrays.
        /// </summary>
        private static readonly string[] states = new string[]
        {
            "Kusanagi1",
            "Kusanagi2",
            "Kusanagi3",
            "Kusanagi4"
        };
    }

    /// <summary>A blink: he vanishes in a burst, reappears just short of the destination facing the target, and lands.</summary>
    public class BossShunshin : BossState
    {
        /// <summary>
        /// Set before the state starts and written in OnSerialize, so every peer aims at the same
        /// destination.
        /// </summary>
        public Vector3 destination;

        private Vector3 to;

        private bool gone;

        private bool arrived;

        public override void OnEnter()
        {
            base.OnEnter();
            // The landing point is found by grounding the destination and then taking a spot
            // beside it with Short, so he arrives next to it rather than on it.
            this.to = this.Short(base.characterBody.footPosition, BossStrike.Ground(this.destination, 6f, 30f));
            this.Face(this.to);
            this.Play("DashChakraStart", 0.3f, 0.04f, "BufferEmpty");
            this.Say(SasukeVoiceLines.Shunshin, false);
            if (NetworkServer.active)
            {
                // 0.65 seconds of invincibility covers the vanish at 0.15 and the arrival at 0.55,
                // with 0.1 to spare; the red circle warns of the landing spot.
                base.characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.65000004f);
                BossVfx.Warn(BossVfx.Shape.Circle, this.to, this.Forward, 4f, 0.55f, BossVfx.red, 0f, null, 0f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            this.Hold();
            // He vanishes at 0.15 seconds with an afterimage, and reappears at 0.55 seconds
            // without one.
            if (!this.gone && base.fixedAge >= 0.15f)
            {
                this.gone = true;
                this.Flicker(true);
                this.Hide(true);
            }
            if (!this.arrived && base.fixedAge >= 0.55f)
            {
                this.arrived = true;
                this.PlaceFeet(this.to);
                CharacterBody targetBody = this.TargetBody;
                if (targetBody)
                {
                    // Once placed he faces the target, not the way he came.
                    this.Face(targetBody.footPosition);
                }
                this.Hide(false);
                this.Flicker(false);
                this.Play("Land", 0.7f, 0.03f, "BufferEmpty");
            }
            // He lands for 0.5 seconds after arriving, then control goes back to the main state.
            if (this.arrived && base.isAuthority && base.fixedAge >= 1.05f)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            this.Release(0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(this.destination);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            this.destination = reader.ReadVector3();
        }
    }

    /// <summary>A held pose, played once or looped, for a set time.</summary>
    public class BossRest : BossState
    {
        /// <summary>
        /// All three settings are set before the state starts and written in OnSerialize.
        /// </summary>
        public float duration = 1f;

        public string pose = "";

        public bool loop;

        public override void OnEnter()
        {
            base.OnEnter();
            // With no pose he plays no animation and only stands still for the duration.
            if (string.IsNullOrEmpty(this.pose))
            {
                return;
            }
            if (this.loop)
            {
                // A looping pose runs at natural speed; a single pose is stretched to fill the
                // whole duration.
                this.Loop(this.pose, 0.12f);
                return;
            }
            this.Play(this.pose, this.duration, 0.12f, "BufferEmpty");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            this.Hold();
            if (base.isAuthority && base.fixedAge >= this.duration)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // Blends out only if a pose was played, so a no-pose rest leaves the animator alone.
            if (!string.IsNullOrEmpty(this.pose))
            {
                this.Release(0.25f);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(this.duration);
            // An unset pose is sent as an empty string, which the receiving side treats as no
            // pose.
            writer.Write(this.pose ?? "");
            writer.Write(this.loop);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            this.duration = reader.ReadSingle();
            this.pose = reader.ReadString();
            this.loop = reader.ReadBoolean();
        }
    }
}
