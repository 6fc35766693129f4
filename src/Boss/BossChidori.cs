/*
 * Six boss attack states share one pattern: each faces its target on entry, plays animations, then
 * advances through phases keyed to fixedAge in FixedUpdate. On the server a lane or strip warning
 * is drawn with BossVfx.Warn, and its duration matches the time before the strike lands. Damage,
 * blasts and scheduled follow-ups (BossStrike.Hit, Blast, After) run only when
 * NetworkServer.active. The authority picks the next state, either a BossRest or the main state.
 * Every state here returns Death as its minimum interrupt priority.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    /// <summary> Chidori thrust, drawn as a lane first before Sasuke thrusts along it. </summary>
    public class BossChidori : BossState
    {
        private Vector3 start;
        /// <summary>
        /// Facing at entry, fixed for the whole thrust, so turning later cannot bend the lane away
        /// from the drawn warning.
        /// </summary>
        private Vector3 way;
        /// <summary>
        /// Lane length from BossStrike.Reach; both the warning strip and the dash's stopping point
        /// use this same value.
        /// </summary>
        private float run;
        /// <summary>
        /// fixedAge when the dash began; distance travelled is (fixedAge - dashStart) * 40.
        /// </summary>
        private float dashStart;
        private bool holding;
        private bool dashing;
        private bool ended;
        private GameObject orb;
        /// <summary>
        /// True once the thrust connected; End uses it to pick the hit or miss pose. On clients it
        /// is estimated from nearby player bodies instead.
        /// </summary>
        private bool met;
        /// <summary>
        /// Kept for the whole thrust and passed to every Hit call, so the record of struck health
        /// components spans all dash ticks.
        /// </summary>
        private readonly HashSet<HealthComponent> struck = new HashSet<HealthComponent>();

        public override void OnEnter()
        {
            base.OnEnter();
            // The target is faced before start and way are read, so the lane points at it.
            var target = TargetBody; if (target) Face(target.footPosition);
            start = characterBody.footPosition;
            way = Forward;

            Play("ChidoriForm", 0.4f, 0.05f);
            var point = Child("ChidoriPoint");
            if (point && SasukeAssets.chidoriOrbPrefab)
            {
                // Parented to the hand point so it follows the model; End and OnExit both destroy
                // it, so an interrupted state still removes it.
                orb = Object.Instantiate(SasukeAssets.chidoriOrbPrefab, point);
                orb.transform.localPosition = Vector3.zero;
            }
            Util.PlaySound(SasukeSounds.chidoriGather, gameObject);
            Say(SasukeVoiceLines.Chidori, true);

            run = BossStrike.Reach(start, way, 36f);
            // The 1.10 s warning matches the wind-up in FixedUpdate, so the dash starts as the
            // lane warning expires.
            if (NetworkServer.active) BossVfx.Warn(BossVfx.Shape.Strip, start, way, run, 1.10f, BossVfx.blue, 5f, null);
        }

        /// <summary>
        /// Three phases: wind-up until 1.10 s (charge loop from 0.4 s), the dash, and a held pause
        /// after End while the authority's state change arrives.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!dashing)
            {
                Hold();
                if (!holding && fixedAge >= 0.4f)
                {
                    holding = true;
                    Loop("ChidoriCharge", 0.08f);
                }
                if (fixedAge >= 1.10f)
                {
                    dashing = true;
                    dashStart = fixedAge;
                    Play("ChidoriStart", 0.12f, 0.03f);
                    Util.PlaySound(SasukeSounds.chidoriDash, gameObject);
                }
                return;
            }

            if (ended)
            {
                Hold();
                return;
            }

            // The 0.03 s window lets the dash loop take over just after the start clip, without
            // being called again on later ticks.
            if (fixedAge - dashStart >= 0.12f && fixedAge - dashStart < 0.15f) Loop("ChidoriDash", 0.03f);
            // Dash speed is 40 units per second; 0.5 s in gives 20 units, and a 36-unit lane is
            // finished after 0.9 s.
            var d = (fixedAge - dashStart) * 40f;

            // Mathf.Min clamps to run so the last tick lands on the lane's end instead of
            // overshooting it.
            if (isAuthority) PlaceFeet(BossStrike.Ground(start + way * Mathf.Min(d, run), 3f, 8f));

            if (NetworkServer.active)
            {
                var core = characterBody.corePosition;
                Vector3 forward = way;
                float reach = 4f;
                // Squared distances avoid a square root: a body of radius 1 is hit when its core
                // is within 4 + 1 = 5 units, i.e. squared distance under 25. The way is copied
                // into forward for the lambda; knockback is 2400 along the dash plus 700 up.
                if (BossStrike.Hit(characterBody, b => (b.corePosition - core).sqrMagnitude < (reach + b.radius) * (reach + b.radius), 4f, b => forward * 2400f + Vector3.up * 700f, DamageTypeCombo.GenericSecondary, 1, struck, SasukeAssets.hitSparkEffect) > 0)
                {
                    met = true;
                    EffectManager.SimpleSoundEffect(SasukeAssets.lightningHitSoundEvent.index, core, true);
                }
            }
            else if (!met)
            {
                // Clients cannot run Hit, so they approximate met from player bodies within the
                // same reach. This keeps their hit or miss pose in step with the server, and once
                // met is true it stays true.
                const float reach = 4f;
                foreach (var body in PlayerCharacterMasterController.instances)
                {
                    var other = body.master ? body.master.GetBody() : null;
                    met |= other && (other.corePosition - characterBody.corePosition).sqrMagnitude < (reach + other.radius) * (reach + other.radius);
                }
            }

            // End sets ended, so later ticks only Hold and never re-enter this branch.
            if (d >= run) End();
        }

        private void End()
        {
            ended = true;
            if (orb) Object.Destroy(orb);
            Play(met ? "ChidoriHit" : "ChidoriMiss", 0.9f, 0.04f);

            if (NetworkServer.active)
            {
                // The blast is centred 2 units ahead of the core, in the dash direction.
                var spot = characterBody.corePosition + way * 2f;
                BossStrike.Blast(characterBody, spot, 5f, 3f, 1800f, 600f, DamageTypeCombo.GenericSecondary, 1f);
                if (SasukeAssets.lightningBurstEffect) EffectManager.SpawnEffect(SasukeAssets.lightningBurstEffect, new EffectData { origin = spot, scale = 5f }, true);
                EffectManager.SimpleSoundEffect(SasukeAssets.chidoriBlastSoundEvent.index, spot, true);
                BossStrike.Shake(spot, 2.5f, 0.4f, 50f);
            }

            // Only the authority changes state; other peers follow the networked state machine.
            if (isAuthority) outer.SetNextState(new BossRest { duration = 1.00f });
        }

        public override void OnExit()
        {
            // Covers leaving before End ran, for example through a Death interrupt.
            if (orb) Object.Destroy(orb);
            Release(0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only a state of Death priority can interrupt the attack.
            return InterruptPriority.Death;
        }
    }

    /// <summary> The Kusanagi blade Chidori: two dashes, each along a lane drawn first. </summary>
    public class BossChidoriBlade : BossState
    {
        /// <summary>
        /// Cleared at the start of each pass, so the second dash can strike the same foes again.
        /// </summary>
        private readonly HashSet<HealthComponent> struck = new HashSet<HealthComponent>();
        private Vector3 start;
        private Vector3 way;
        private float run;
        /// <summary>
        /// Reused: it marks the start of the wind-up, then the start of the dash.
        /// </summary>
        private float stepStart;
        /// <summary>
        /// Completed dashes; the state rests after the second.
        /// </summary>
        private int pass;
        private bool dashing;
        private GameObject lightning;

        public override void OnEnter()
        {
            base.OnEnter();

            Play("ChidoriBladeStart", 0.3f, 0.05f);
            lightning = LightBlade();
            Util.PlaySound(SasukeSounds.chidoriBladeReady, gameObject);
            Say(SasukeVoiceLines.Chidori, true);
            Line();
        }

        /// <summary>
        /// Resets for a new pass. It re-faces the target and takes start from the current feet, so
        /// the second lane begins where the first dash ended. The 1.2 s warning matches the wait in
        /// FixedUpdate.
        /// </summary>
        private void Line()
        {
            dashing = false;
            stepStart = fixedAge;
            struck.Clear();
            var target = TargetBody; if (target) Face(target.footPosition);
            start = characterBody.footPosition;
            way = Forward;
            run = BossStrike.Reach(start, way, 60f);
            if (NetworkServer.active) BossVfx.Warn(BossVfx.Shape.Strip, start, way, run, 1.2f, BossVfx.blue, 3.5f, null);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Time since stepStart, so it means wind-up time or dash time depending on the phase.
            var held = fixedAge - stepStart;

            if (!dashing)
            {
                Hold();
                if (held >= 1.2f)
                {
                    dashing = true;
                    stepStart = fixedAge;
                    Loop("ChidoriBladeDash", 0.03f);
                    Util.PlaySound(SasukeSounds.chidoriDash, gameObject);
                    // Trail time is the dash time plus 0.2 s; a 60-unit lane at 50 units per
                    // second gives 1.2 + 0.2 = 1.4 s.
                    BladeTrail.Emit(gameObject, run / 50f + 0.2f, true);
                }
                return;
            }

            var d = held * 50f;
            if (isAuthority) PlaceFeet(BossStrike.Ground(start + way * Mathf.Min(d, run), 3f, 8f));
            if (NetworkServer.active)
            {
                var core = characterBody.corePosition;
                Vector3 forward = way;
                float reach = 3.25f;
                // Same squared-distance test as BossChidori with a reach of 3.25, 5 damage and
                // lighter knockback.
                if (BossStrike.Hit(characterBody, b => (b.corePosition - core).sqrMagnitude < (reach + b.radius) * (reach + b.radius), 5f, b => forward * 1500f + Vector3.up * 500f, DamageTypeCombo.GenericSecondary, 1, struck, SasukeAssets.hitSparkEffect) > 0)
                    EffectManager.SimpleSoundEffect(SasukeAssets.bladeLightningHitSoundEvent.index, core, true);
            }
            if (d < run) return;

            pass++;
            // First dash ends: pass becomes 1, which is under 2, so a new lane is drawn. After the
            // second dash pass becomes 2 and the state rests.
            if (pass < 2)
            {
                Play("ChidoriBladeEnd", 0.4f, 0.04f);
                Line();
            }
            else
            {
                if (lightning) Object.Destroy(lightning);
                if (isAuthority) outer.SetNextState(new BossRest { duration = 1.5f, pose = "ChidoriBladeEnd" });
            }
        }

        public override void OnExit()
        {
            if (lightning) Object.Destroy(lightning);
            Release(0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }

    /// <summary> Leap straight up, hang in the air and rain shurikens along a marked strip, then drop back down. </summary>
    public class BossShuriken : BossState
    {
        /// <summary>
        /// Six grounded impact points, filled on the server in OnEnter and consumed by Throw; on
        /// clients the list stays empty.
        /// </summary>
        private readonly List<Vector3> spots = new List<Vector3>();
        private Vector3 from;
        private Vector3 top;
        private bool thrown;
        private bool falling;
        private bool landed;
        /// <summary>
        /// The throw happens at 0.65 s, 0.2 s after the rise to top finishes at 0.45 s.
        /// </summary>
        private float ThrowAt { get { return 0.65f; } }

        public override void OnEnter()
        {
            base.OnEnter();
            from = characterBody.footPosition;
            top = from + Vector3.up * 8f;
            var target = TargetBody;
            if (target) Face(target.footPosition);

            Play("DiveStart", 0.45f, 0.05f);
            Say(SasukeVoiceLines.Grunt, false);
            // Unground the motor so it does not snap back to the floor while the feet are raised.
            if (isAuthority && characterMotor) characterMotor.Motor.ForceUnground(0.2f);
            if (!NetworkServer.active) return;

            var struck = target ? BossStrike.Ground(target.footPosition, 2f, 40f) : from + Forward * 20f;
            var way = BossStrike.Flat(struck - from);
            // Falls back to the facing when the target is within 1 unit horizontally, since no
            // usable direction exists.
            way = way.sqrMagnitude > 1f ? way.normalized : Forward;
            // The strip is centred on the target's spot.
            var back = struck - way * 24f * 0.5f;
            BossVfx.Warn(BossVfx.Shape.Strip, back, way, 24f, 1, BossVfx.red, 6f, null);
            // Six spots down the strip, alternating either side of the middle.
            for (var i = 0; i < 6; i++)
            {
                // Rows land at the middle of six equal slices: 2, 6, 10, 14, 18 and 22 units along
                // the strip.
                var row = (i + 0.5f) / 6 * 24f;
                // Even indices are offset -1.2 and odd indices +1.2 along Cross(up, way), giving a
                // zigzag.
                var side = (i % 2 == 0 ? -1 : 1) * 6f * 0.2f;
                spots.Add(BossStrike.Ground(back + way * row + Vector3.Cross(Vector3.up, way) * side, 6f, 20f));
            }
        }

        /// <summary>
        /// Timeline: rise 0 to 0.45 s, hover and turn until the 0.65 s throw, hold at top until
        /// 1.42 s, fall over 0.35 s, land at 1.77 s, then rest.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (landed)
            {
                Hold();
                return;
            }

            if (fixedAge < 0.45f)
            {
                var u = fixedAge / 0.45f;
                // Ease-out: 1 - (1 - u)^2 at u = 0.5 gives 0.75, so 6 of the 8 units are risen by
                // mid-rise.
                PlaceFeet(Vector3.Lerp(from, top, 1 - (1 - u) * (1 - u)));
                return;
            }

            if (!thrown)
            {
                PlaceFeet(top);
                var target = TargetBody;
                if (target) Turn(target.footPosition, 180f);
                if (fixedAge >= ThrowAt) Throw();
                return;
            }

            var drop = 1.42f;
            if (fixedAge < drop)
            {
                PlaceFeet(top);
                return;
            }

            if (!falling)
            {
                falling = true;
                Play("DiveLand", 0.6f, 0.05f);
            }

            // Ease-in: at 1.595 s v is 0.5, so v * v puts the body a quarter of the way down.
            var v = Mathf.Clamp01((fixedAge - drop) / 0.35f);
            PlaceFeet(Vector3.Lerp(top, from, v * v));

            if (v >= 1)
            {
                landed = true;
                Util.PlaySound(SasukeSounds.kusanagiSwing, gameObject);
                if (isAuthority) outer.SetNextState(new BossRest { duration = 1f, pose = "Land" });
            }
        }

        /// <summary>
        /// Sound and pose play on every peer. The server schedules two delayed actions per spot: a
        /// flying shuriken at i * 0.07 s, and its hit 0.35 s later when the visual arrives. For
        /// spot 5 that is 0.35 s and 0.70 s.
        /// </summary>
        private void Throw()
        {
            thrown = true;
            Play("KizunaThrow", 0.55f, 0.04f);
            Util.PlaySound(SasukeSounds.kusanagiSwing, gameObject);
            if (!NetworkServer.active) return;

            var hand = Child("ChidoriPoint");
            var origin = hand ? hand.position : characterBody.corePosition;
            var body = characterBody;

            for (var i = 0; i < spots.Count; i++)
            {
                var spot = spots[i];
                // spot is declared inside the loop, so each closure captures its own point; body
                // is captured to skip the work if the caster is gone.
                BossStrike.After(i * 0.07f, () => { if (body) BossVfx.Fly(BossVfx.Look.Shuriken, origin, spot + Vector3.up * 0.3f, 0.35f, 1.6f, 1f); });
                BossStrike.After(i * 0.07f + 0.35f, () =>
                {
                    if (!body) return;
                    // A null struck set is passed, so each spot's hit is tested on its own.
                    BossStrike.Hit(body, b => BossStrike.InCircle(spot, 3f, b, 5f, 3f), 1.2f, b => Vector3.up * 300f, DamageTypeCombo.GenericPrimary, 0.5f, null, SasukeAssets.hitSparkEffect);
                    if (SasukeAssets.hitSparkEffect) EffectManager.SpawnEffect(SasukeAssets.hitSparkEffect, new EffectData { origin = spot + Vector3.up * 0.3f }, true);
                });
            }
        }

        public override void OnExit()
        {
            Release(0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }

    /// <summary> Enton: burning lines run from each patch towards the nearest foe. </summary>
    public class BossEnton : BossState
    {
        private struct Line
        {
            public Vector3 from;
            public Vector3 way;
            public float length;
        }

        /// <summary>
        /// Built on the server in OnEnter and read by Fire 1.2 s later.
        /// </summary>
        private readonly List<Line> lines = new List<Line>();
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            var target = TargetBody;
            if (target) Face(target.footPosition);
            Release(0.1f);
            HandToEye(true);
            SharinganEyes.Mangekyou(gameObject, 2.2f);
            Say(SasukeVoiceLines.Amaterasu, true);
            Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);

            if (!NetworkServer.active) return;
            // One line from each patch to its nearest enemy.
            var foes = TakaBossBrain.Foes(Team);
            foreach (var from in BossStrike.Patches(characterBody))
            {
                CharacterBody nearest = null;
                var best = float.PositiveInfinity;
                foreach (var body in foes)
                {
                    var d = (body.footPosition - from).sqrMagnitude;
                    if (d < best) { best = d; nearest = body; }
                }
                if (!nearest) continue;
                var way = BossStrike.Flat(nearest.footPosition - from);
                // The strip overshoots the foe by 4 units; a foe 10 units away gives a length of
                // 14.
                var length = way.magnitude + 4f;
                // The direction falls back to the facing when the foe is within about 0.71 units,
                // where sqrMagnitude is 0.5.
                way = way.sqrMagnitude > .5f ? way.normalized : Forward;
                lines.Add(new Line { from = from, way = way, length = length });
                // The 1.20 s warning matches the fire time in FixedUpdate.
                BossVfx.Warn(BossVfx.Shape.Strip, from, way, length, 1.20f, BossVfx.red, 3f, null);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();

            if (!fired && fixedAge >= 1.20f)
            {
                fired = true;
                HandDown();
                Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
                if (NetworkServer.active) Fire();
            }

            // Returns to the main state at 2.55 s, 1.35 s after ignition.
            if (isAuthority && fixedAge >= 2.55f) outer.SetNextStateToMain();
        }

        /// <summary>
        /// Ignition visuals march along each strip over time, but the damage and burn are applied
        /// at once when Fire runs.
        /// </summary>
        private void Fire()
        {
            var body = characterBody;
            const float tongueSeconds = 0.35f;

            // Wave the burn up the length of each strip for the first third of a second, then hold and burn.
            foreach (var l in lines)
            {
                var line = l;
                // At least two segments of about 3 units: a 14-unit line gives 5 segments, with 6
                // spots 2.8 units apart igniting at 0.07 s steps.
                var segments = Mathf.Max(2, Mathf.CeilToInt(line.length / 3f));
                for (var i = 0; i <= segments; i++)
                {
                    var spot = BossStrike.Ground(line.from + line.way * line.length * i / segments, 4f, 10f);
                    BossStrike.After(tongueSeconds * i / segments, () =>
                    {
                        if (body && SasukeAssets.amaterasuIgniteEffect) EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect, new EffectData { origin = spot, scale = 1.8f }, true);
                    });
                }

                var caught = new List<CharacterBody>();
                // The predicate records every body it accepts, so caught gets the burn for this
                // line.
                BossStrike.Hit(body, b => { var hit = BossStrike.InStrip(line.from, line.way, line.length, 1.5f, b, 6f); if (hit) caught.Add(b); return hit; }, 3.5f, b => Vector3.up * 900f, DamageTypeCombo.GenericSpecial, 1f, null, null);
                foreach (var b in caught) BossStrike.Burn(body, b, 3f, 0.6f);
            }

            // A single shake after all lines, centred on the caster.
            BossStrike.Shake(characterBody.footPosition, 2f, 0.4f, 80f);
        }

        public override void OnExit()
        {
            HandDown();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }

    /// <summary> Fireballs loosed one at a time at each foe in turn; count sets how many. </summary>
    public class BossKagutsuchi : BossState
    {
        /// <summary>
        /// Public so the creator can set it; it is serialized so clients follow the same count and
        /// timing.
        /// </summary>
        public int count = 3;
        private int loosed;

        /// <summary>
        /// With the default count of 3, End is 2.35 s and the state exits at 3.35 s; the last
        /// fireball goes at 1.9 s.
        /// </summary>
        private float End { get { return 1.00f + count * 0.45f; } }

        public override void OnEnter()
        {
            base.OnEnter();
            var target = TargetBody;
            if (target) Face(target.footPosition);
            Release(0.1f);
            HandToEye(true);
            SharinganEyes.Mangekyou(gameObject, 1.60f);
            Say(SasukeVoiceLines.Amaterasu, true);
            Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();

            // The while loop releases every fireball that fell due, even if one tick crosses
            // several thresholds. Fireball k goes at 1.0 + 0.45k, giving 1.0, 1.45 and 1.9 s.
            while (loosed < count && fixedAge >= 1.00f + loosed * 0.45f)
            {
                Loose(loosed);
                loosed++;
            }

            if (isAuthority && fixedAge >= End + 1f) outer.SetNextStateToMain();
        }

        private void Loose(int which)
        {
            if (which == 0) HandDown();

            var foes = TakaBossBrain.Foes(Team);
            // The current target goes first.
            var target = TargetBody;
            // Foes [A, T, B] with target T become [T, A, B], so the shots go T, A, B. The list is
            // fetched per shot, so the order can change between fireballs.
            if (target && foes.Remove(target)) foes.Insert(0, target);
            // The index wraps around, so a single foe takes every shot. With no foes the shot is
            // skipped, but the caller still counts it as loosed.
            var body = foes.Count > 0 ? foes[which % foes.Count] : null;
            if (!body) return;

            Face(body.footPosition);
            var to = body.corePosition;
            EntonHand.Thrust(GetModelTransform(), to, 0.36f);
            Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
            if (!NetworkServer.active) return;

            var point = Child("ChidoriPoint");
            var from = point ? point.position : characterBody.corePosition;
            // Flight time at 55 units per second, at least 0.2 s; 22 units gives 0.4 s.
            var seconds = Mathf.Max(0.2f, Vector3.Distance(from, to) / 55f);
            EntonVisuals.Loose(from, to, seconds, true);
            var caster = characterBody;

            // The hit lands at to, captured at launch, so a foe that moved off the spot by arrival
            // is missed. Knockback pushes away from the launch point.
            BossStrike.After(seconds, () =>
            {
                if (!caster) return;
                var caught = new List<CharacterBody>();
                BossStrike.Hit(caster, b => { var hit = (b.corePosition - to).sqrMagnitude < (2.5f + b.radius) * (2.5f + b.radius); if (hit) caught.Add(b); return hit; }, 2.5f, b => (b.corePosition - from).normalized * 600f, DamageTypeCombo.GenericSecondary, 1f, null, null);
                foreach (var b in caught) BossStrike.Burn(caster, b, 3f, 0.6f);
            });
        }

        public override void OnExit()
        {
            HandDown();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Written after the base data; OnDeserialize reads it back in the same order.
            writer.Write(count);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            count = reader.ReadInt32();
        }
    }

    /// <summary> Nagashi: a timed lightning buff while slowly turning to track the target. </summary>
    public class BossNagashi : BossState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            var target = TargetBody;
            if (target) Face(target.footPosition);

            Util.PlaySound(SasukeSounds.chidoriGather, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.Chidori, 1f, true);
            // Buff and burst are applied on the server only; the buff's 3 s closely matches the
            // state's 3.1 s length.
            if (NetworkServer.active) characterBody.AddTimedBuff(SasukeBuffs.nagashiBuff, 3f);
            if (NetworkServer.active && SasukeAssets.nagashiBurstEffect) EffectManager.SpawnEffect(SasukeAssets.nagashiBurstEffect, new EffectData { origin = characterBody.corePosition, scale = 10f }, true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();

            // TargetBody is read each tick, so a target change mid-state is followed.
            var body = TargetBody;
            if (body) Turn(body.footPosition, 90f * Time.fixedDeltaTime);

            if (isAuthority && fixedAge >= 3.1f)
                outer.SetNextState(new BossRest { duration = 1.40f, target = target });
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}
