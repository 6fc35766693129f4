/*
 * Decides, on the server each fixed tick, what the boss does next and pushes it into his "Body"
 * state machine. Damage reported through Hurted is kept for ten seconds and drives the target
 * choice, and the target is fed to every BaseAI on his master. Decisions happen only between
 * moves, when the machine is in its main state with nothing pending: first a Shunshin chase if the
 * target stays apart, then a pattern when its timer allows, then the basic string in reach. Dodged
 * works outside that loop and can break in with a counter.
 */
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using KizunaMod;
using System.Collections.Generic;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // TakaBossBrain - what the Taka rival decides on his own:
    // whom to face, when to close the gap with Shunshin,
    // and which pattern or basic string to run next.
    public class TakaBossBrain : MonoBehaviour
    {
        // a pattern to run next, set from outside
        internal static Pattern forced;

        /// <summary>
        /// None means no pattern: Choose returns it when nothing fits, and forced holds it when
        /// nothing is queued.
        /// </summary>
        public enum Pattern
        {
            None,
            Amaterasu,
            Chidori,
            Blade,
            Shuriken,
            Enton,
            Gaze,
            Execution,
            Sweep,
            Arm,
            Arrows,
            Kagutsuchi,
            Nagashi,
            SusArrow,
            SusHand,
            SusRain,
            EmsShield,
            EmsCharge,
            EmsKagutsuchi
        }

        CharacterBody body;
        EntityStateMachine machine;
        KizunaRivalBoss rival;
        /// <summary>
        /// Time at which each pattern may run again; a pattern with no entry counts as ready.
        /// </summary>
        readonly Dictionary<Pattern, float> ready = new Dictionary<Pattern, float>();
        /// <summary>
        /// The pattern begun most recently; Choose drops it whenever another option exists, so a
        /// pattern rarely runs twice in a row.
        /// </summary>
        Pattern last;
        float nextPattern;
        /// <summary>
        /// Set when a move starts and cleared on the first free tick after it; that clearing is
        /// where the next wait is scheduled, so waits count from the end of a move.
        /// </summary>
        bool patternRunning;
        bool basicRunning;
        float nextBasic;
        float nextChase;
        /// <summary>
        /// -1 while he and the target are not apart, otherwise the time they came apart.
        /// </summary>
        float apartSince = -1f;
        /// <summary>
        /// LightEye is tried once this time has passed; only Dodged pushes it later.
        /// </summary>
        float nextEye;
        float nextMove;

        struct Hurt { public float at; public CharacterBody who; public float amount; }
        /// <summary>
        /// Recent hits, pruned to the last ten seconds; hurtTotal only ever grows here.
        /// </summary>
        readonly List<Hurt> hurts = new List<Hurt>();
        public float hurtTotal { get; private set; }

        /// <summary>
        /// Whom Stuck is tracking, the closest flat distance seen and when; Do clears walkingAt so
        /// tracking restarts after each move.
        /// </summary>
        CharacterBody walkingAt;
        float nearest, nearestAt;
        /// <summary>
        /// Who Footing saw in the air and since when; cleared once that body is grounded.
        /// </summary>
        CharacterBody airborne;
        float airSince;

        CharacterBody target;
        public CharacterBody Target => target;

        // the ribcage rises once per phase, when half his life is gone
        readonly bool[] ribcageUsed = new bool[3];
        int seenPhase = 1;
        bool firstArrows;
        bool secondArrows;
        /// <summary>
        /// The last phase in which his life was seen at 99% or more while rival.changing was off;
        /// the ribcage needs it to equal the current phase, so a phase begun already hurt never
        /// raises it.
        /// </summary>
        int fullSeen;

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            rival = GetComponent<KizunaRivalBoss>();
        }

        void Start()
        {
            machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            float now = Time.fixedTime;
            // The first pattern comes 11.2 to 14.2 s after start, the first read at 5.2 s, and
            // Enton stays locked for its first 12.5 s.
            nextPattern = now + 3.2f + Random.Range(8f, 11f);
            nextEye = now + 3.2f + 2f;
            ready[Pattern.Enton] = now + 12.5f;
        }

        // the damage he takes, and from whom: a minion's hits count for its owner
        internal void Hurted(CharacterBody attacker, float amount)
        {
            // Any positive amount counts toward hurtTotal even with no attacker, but only hits
            // with one enter the list.
            if (amount <= 0f) return;
            hurtTotal += amount;
            if (!attacker) return;
            var owner = attacker.master;
            var ownership = owner && owner.minionOwnership ? owner.minionOwnership.ownerMaster : null;
            // A minion's damage is credited to its owner's body when the owner has one, otherwise
            // to the attacker itself.
            var foe = ownership && ownership.GetBody() ? ownership.GetBody() : attacker;
            hurts.Add(new Hurt { at = Time.fixedTime, who = foe, amount = amount });
        }

        int Phase => rival ? rival.phase : 1;

        // lights his read: the read buff
        internal void LightEye()
        {
            // Server only; nothing is added while the buff is already on.
            if (!NetworkServer.active || !body || !TakaBoss.readBuff) return;
            if (body.HasBuff(TakaBoss.readBuff)) return;
            body.AddBuff(TakaBoss.readBuff);
        }

        // a blow he read: the read clears, and when he's free he counters the striker;
        // inside a pattern he only slips it
        internal void Dodged(CharacterBody striker)
        {
            if (!body) return;
            if (body.HasBuff(TakaBoss.readBuff)) body.RemoveBuff(TakaBoss.readBuff);
            // The next read comes 12 s later in phase one and 8 s later after that.
            nextEye = Time.fixedTime + (Phase == 1 ? 12f : 8f);
            if (SasukeAssets.counterFlashEffect)
            {
                EffectManager.SpawnEffect(SasukeAssets.counterFlashEffect,
                    new EffectData { origin = body.corePosition, scale = 2.5f }, true);
            }
            EffectManager.SimpleSoundEffect(SasukeAssets.susanooSoundEvent.index, body.corePosition, true);
            if (!machine) machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            EntityState state = machine ? machine.state : null;   // the live state, not the queue
            // Free only when the running state's minimum priority is at most PrioritySkill and
            // nothing is queued behind it.
            bool free = state != null && state.GetMinimumInterruptPriority() <= EntityStates.InterruptPriority.PrioritySkill
                        && !machine.HasPendingState();
            Log.Info("the Taka rival reads a blow of " + striker.GetDisplayName()
                     + (free ? ": the counter" : " (in a pattern: only slipped)"));
            if (free && striker.healthComponent && striker.healthComponent.alive)
            {
                walkingAt = null;
                // The counter goes in at Pain priority, above the Skill priority Do uses, and
                // walkingAt is cleared as Do does.
                machine.SetInterruptState(new BossCounter { target = striker.gameObject },
                    EntityStates.InterruptPriority.Pain);
            }
        }

        TeamIndex Team => body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Monster;

        void FixedUpdate()
        {
            // Runs only on the server and only while he is alive; the machine is looked up again
            // if Start found none.
            if (!NetworkServer.active || !body || !body.healthComponent || !body.healthComponent.alive) return;
            if (!machine) machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            float now = Time.fixedTime;
            // Hits older than ten seconds, or from bodies since destroyed, stop counting toward
            // the target choice.
            hurts.RemoveAll(hurt => now - hurt.at > 10f || !hurt.who);
            int phase = Phase;
            bool onitsuki = rival && rival.changing;
            int stage = TakaBossSusanoo.Stage(body);
            // The read lights only while rival.changing is off and he is out of Susanoo, once
            // nextEye has passed and an AI is on; while the buff is on, LightEye returns at once.
            if (!onitsuki && stage == 0 && now >= nextEye && AiOn()) LightEye();

            float life = Life();
            if (life >= 0.99f && !onitsuki) fullSeen = phase;
            if (phase != seenPhase)
            {
                // a new phase: a short wait before the next pattern or string
                seenPhase = phase;
                // Max keeps any later wait already set instead of shortening it.
                nextPattern = Mathf.Max(nextPattern, now + 5f);
                nextBasic = Mathf.Max(nextBasic, now + 2.5f);
            }

            // once per phase, at half life after a full start: the ribcage
            if (!onitsuki && stage == 0 && fullSeen == phase && life <= 0.5f
                && phase < ribcageUsed.Length && !ribcageUsed[phase])
            {
                // Marked before raising, so a missing TakaBossRibcage still uses up this phase's
                // ribcage.
                ribcageUsed[phase] = true;
                GetComponent<TakaBossRibcage>()?.Raise();
                Log.Info("the Taka rival's Susanoo ribcage rises (phase " + phase + ")");
            }
            if (phase >= 2 && now >= nextMove && body.characterMotor && body.characterMotor.isGrounded)
            {
                // from phase two on, the duel follows him while he's grounded, once a second
                nextMove = now + 1f;
                KizunaArena.current?.MoveDuel(body.footPosition);
            }
            // Past here he decides only between moves: in the main state with nothing pending,
            // rival.changing off, not Immune and with an AI on.
            if (!machine || onitsuki || !machine.IsInMainState() || machine.HasPendingState()
                || body.HasBuff(RoR2Content.Buffs.Immune) || !AiOn()) return;

            if (patternRunning)
            {
                patternRunning = false;
                // A finished pattern sets the next one 7 to 10 s away, or 8 to 11 s in phase one
                // out of Susanoo, and keeps the basic string at least 1.5 s off.
                nextPattern = now + (stage > 0 ? Random.Range(7f, 10f)
                    : phase == 1 ? Random.Range(8f, 11f) : Random.Range(7f, 10f));
                nextBasic = Mathf.Max(nextBasic, now + 1.5f);
            }
            if (basicRunning)
            {
                basicRunning = false;
                // A finished string waits 1.5 s in Susanoo, 1.6 s in phase one and 1.3 s
                // otherwise, never shortening a longer wait.
                nextBasic = Mathf.Max(nextBasic, now + (stage > 0 ? 1.5f : phase == 1 ? 1.6f : 1.3f));
            }

            target = Pick(now);
            Aim(target);
            if (!target) return;

            // second phase: his rain of arrows, once at half his life and once at a fifth
            if (phase == 2 && stage == 0 && ((!firstArrows && life <= 0.5f) || (!secondArrows && life <= 0.2f)))
            {
                // Both flags test the same life, so a drop from above half straight to a fifth or
                // below sets both and runs the arrows only once.
                if (life <= 0.5f) firstArrows = true;
                if (life <= 0.2f) secondArrows = true;
                // The arrows skip Choose and the readiness table.
                Begin(Pattern.Arrows, now);
                return;
            }

            Vector3 ground;
            bool footing = Footing(target, now, out ground);
            float flatDistance = BossStrike.Flat(ground - body.footPosition).magnitude;
            // Level means the target's ground is within 6 units of height of his feet.
            bool level = Mathf.Abs(ground.y - body.footPosition.y) <= 6f;

            // Shunshin after him when he stands on ground that's another level, far off,
            // or that walking doesn't close: after a short wait, and not too often
            if (!footing || (level && flatDistance <= 30f && !Stuck(now, flatDistance)))
            {
                // No footing, or a target near enough on the same level who isn't slipping away,
                // ends the wait; otherwise the first such tick starts it, and the chase fires
                // after 1.2 s in phase one or 0.8 s after, at most once every 4 s. Stuck is only
                // asked when he is level and within 30 units.
                apartSince = -1f;
            }
            else if (apartSince < 0f)
            {
                apartSince = now;
            }
            else if (now - apartSince >= (phase == 1 ? 1.2f : 0.8f) && now >= nextChase)
            {
                apartSince = -1f;
                nextChase = now + 4f;
                Log.Info("the Taka rival's Shunshin after " + target.GetDisplayName()
                         + " (" + (level ? "far" : "another level") + ", " + flatDistance.ToString("0") + " m)");
                Do(new BossShunshin { target = target.gameObject, destination = ground });
                return;
            }

            if (forced != Pattern.None || now >= nextPattern)
            {
                // A forced pattern skips Choose and readiness and is cleared once read; when
                // Choose finds nothing, nextPattern stays passed, so it is retried every free tick
                // and the basic string can run meanwhile.
                Pattern pattern = forced != Pattern.None ? forced : Choose(phase, stage, now, flatDistance, level);
                forced = Pattern.None;
                if (pattern != Pattern.None)
                {
                    Begin(pattern, now);
                    return;
                }
            }

            // the basic string, when he's in reach on the same level
            float reach = (stage > 0 ? 13f : 11f) + target.radius;
            // With a target radius of 1, reach is 12 units out of Susanoo and 14 in it.
            if (level && flatDistance < reach && now >= nextBasic)
            {
                basicRunning = true;
                EntityState state;
                // The Susanoo stage picks the string first; only out of Susanoo does the phase
                // choose between the two combos.
                if (stage == 1) state = new BossSusCombo { target = target.gameObject };
                else if (stage == 2) state = new BossEmsCombo { target = target.gameObject };
                else if (phase == 1) state = new BossCombo { target = target.gameObject };
                else state = new BossAwakenedCombo { target = target.gameObject };
                Do(state);
            }
        }

        // the ground under someone: their feet, or for a while after they leave it,
        // the floor beneath them
        bool Footing(CharacterBody of, float now, out Vector3 ground)
        {
            ground = of.footPosition;
            var motor = of.characterMotor;
            // Grounded: the feet are the ground, and any air tracking is dropped.
            if (motor && motor.isGrounded) { airborne = null; return true; }
            // A different airborne body restarts the clock.
            if (airborne != of) { airborne = of; airSince = now; }
            // After 3 s in the air there is no footing, which also ends any chase wait.
            if (now - airSince > 3f) return false;
            // The floor comes from a ray cast from half a unit above the feet straight down, up to
            // 200 units, against world geometry only; no floor means no footing.
            if (!Physics.Raycast(of.footPosition + Vector3.up * 0.5f, Vector3.down, out RaycastHit hit,
                200f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) return false;
            ground = hit.point;
            return true;
        }

        // Walking at one and getting no nearer: he will never close the distance, so
        // nothing else he can do will fit either and he'd stand there for ever.
        bool Stuck(float now, float distance)
        {
            // The baseline resets when the target changes or he gets more than 2 units closer than
            // the best seen; from 20 units, 18.5 does not reset it but 17.9 does.
            if (walkingAt != target || distance < nearest - 2f) { walkingAt = target; nearest = distance; nearestAt = now; return false; }
            // Stuck only when more than 14 units off with no such gain for over 3 s.
            return distance > 14f && now - nearestAt > 3f;
        }

        // only while one of his master's AIs is enabled
        bool AiOn()
        {
            var master = body.master;
            if (!master) return false;
            // One enabled BaseAI is enough; with no master he decides nothing.
            foreach (var ai in master.GetComponents<BaseAI>()) if (ai.enabled) return true;
            return false;
        }

        void Do(EntityState state)
        {
            walkingAt = null;
            // Every move from here goes in at Skill priority, and walkingAt is cleared so Stuck
            // starts fresh afterwards.
            machine.SetInterruptState(state, EntityStates.InterruptPriority.Skill);
        }

        // The one in front of him: whoever has hurt the boss most lately,
        // otherwise the nearest player, or the nearest foe
        CharacterBody Pick(float now)
        {
            var team = Team;
            // Each foe's score is the sum of its hits still in the list; a foe must score above
            // zero to be chosen.
            var score = new Dictionary<CharacterBody, float>();
            foreach (var hurt in hurts)
                if (BossStrike.Foe(hurt.who, team))
                    score[hurt.who] = (score.TryGetValue(hurt.who, out float existing) ? existing : 0f) + hurt.amount;
            CharacterBody worst = null;
            float most = 0f;
            foreach (var pair in score) if (pair.Value > most) { most = pair.Value; worst = pair.Key; }

            // With no scored foe, the nearest player, or failing that the nearest foe of any kind.
            if (!worst) worst = Nearest(true) ?? Nearest(false);
            if (target && worst != target && BossStrike.Foe(target, team))
            {
                // stay with who he's fighting for a while after picking them,
                // or while they've dealt most of what the new one has
                score.TryGetValue(target, out float theirs);
                // A current target of 650 against a top score of 1000 stays, at 550 it loses; one
                // no longer a foe is dropped at once.
                if (now - pickedAt < 4f || theirs >= most * 0.6f) return target;
            }
            // pickedAt changes only on a switch, so the 4 s count from when the target was first
            // picked.
            if (worst != target) pickedAt = now;
            return worst;
        }
        float pickedAt;

        CharacterBody Nearest(bool players)
        {
            var team = Team;
            CharacterBody best = null;
            float sq = float.PositiveInfinity;
            foreach (var candidate in CharacterBody.readOnlyInstancesList)
            {
                if (!BossStrike.Foe(candidate, team)) continue;
                if (players && !candidate.isPlayerControlled) continue;
                // Compared by squared distance between cores; null when no body qualifies.
                float d = (candidate.corePosition - body.corePosition).sqrMagnitude;
                if (d < sq) { sq = d; best = candidate; }
            }
            return best;
        }

        void Aim(CharacterBody at)
        {
            var master = body.master;
            if (!master || !at) return;
            foreach (var ai in master.GetComponents<BaseAI>())
            {
                // Only a new enemy replaces the hurt box, but attention is refreshed to its full
                // duration on every call.
                if (ai.currentEnemy.gameObject != at.gameObject)
                {
                    ai.currentEnemy.gameObject = at.gameObject;
                    ai.currentEnemy.bestHurtBox = at.mainHurtBox;
                }
                ai.enemyAttention = ai.enemyAttentionDuration;
            }
        }

        bool Ready(Pattern pattern, float now)
        {
            return !ready.TryGetValue(pattern, out float gone) || now >= gone;
        }

        float Life()
        {
            var health = body.healthComponent;
            // A full health of zero reads as full life.
            return health.fullHealth > 0f ? health.health / health.fullHealth : 1f;
        }

        Pattern Choose(int phase, int stage, float now, float distance, bool level)
        {
            float life = Life();
            var options = new List<Pattern>();
            // Susanoo stages have their own lists and return early, so Kagutsuchi and Nagashi
            // below are offered only out of Susanoo.
            if (stage == 1)
            {
                if (Ready(Pattern.SusArrow, now) && distance >= 10f) options.Add(Pattern.SusArrow);
                if (level && Ready(Pattern.SusHand, now) && distance <= 26f) options.Add(Pattern.SusHand);
                if (Ready(Pattern.SusRain, now)) options.Add(Pattern.SusRain);
                // Removing last matters only when it is in the list and another option is left, so
                // a lone ready pattern can repeat.
                if (options.Count > 1) options.Remove(last);
                return options.Count > 0 ? options[Random.Range(0, options.Count)] : Pattern.None;
            }
            if (stage == 2)
            {
                if (Ready(Pattern.EmsShield, now) && distance <= 30f) options.Add(Pattern.EmsShield);
                if (level && Ready(Pattern.EmsCharge, now) && distance >= 8f) options.Add(Pattern.EmsCharge);
                if (Ready(Pattern.EmsKagutsuchi, now)) options.Add(Pattern.EmsKagutsuchi);
                if (options.Count > 1) options.Remove(last);
                return options.Count > 0 ? options[Random.Range(0, options.Count)] : Pattern.None;
            }
            if (phase == 1)
            {
                if (Ready(Pattern.Amaterasu, now)) options.Add(Pattern.Amaterasu);
                if (level && Ready(Pattern.Chidori, now) && distance >= 8f && distance <= 30f) options.Add(Pattern.Chidori);
                if (level && life <= 0.66f && Ready(Pattern.Blade, now)) options.Add(Pattern.Blade);
                if (Ready(Pattern.Shuriken, now) && distance >= 15f) options.Add(Pattern.Shuriken);
                // Enton also needs at least one entry from BossStrike.Patches.
                if (life <= 0.33f && Ready(Pattern.Enton, now) && BossStrike.Patches(body).Count > 0)
                    options.Add(Pattern.Enton);
            }
            else
            {
                if (Ready(Pattern.Gaze, now)) options.Add(Pattern.Gaze);
                if (Ready(Pattern.Execution, now)) options.Add(Pattern.Execution);
                if (level && Ready(Pattern.Sweep, now)) options.Add(Pattern.Sweep);
                if (level && Ready(Pattern.Arm, now) && distance <= 25f) options.Add(Pattern.Arm);
            }
            if (Ready(Pattern.Kagutsuchi, now) && distance >= 8f) options.Add(Pattern.Kagutsuchi);
            if (Ready(Pattern.Nagashi, now) && AnyNear(12f)) options.Add(Pattern.Nagashi);

            // A uniform random pick among what is left, or None when nothing is.
            if (options.Count > 1) options.Remove(last);
            return options.Count > 0 ? options[Random.Range(0, options.Count)] : Pattern.None;
        }

        static float Cooldown(Pattern pattern)
        {
            switch (pattern)
            {
                case Pattern.Amaterasu: return 14f;
                case Pattern.Chidori: return 16f;
                case Pattern.Blade: return 22f;
                case Pattern.Shuriken: return 12f;
                case Pattern.Enton: return 25f;
                case Pattern.Gaze: return 18f;
                case Pattern.Execution: return 15f;
                case Pattern.Sweep: return 20f;
                case Pattern.Arm: return 16f;
                case Pattern.Kagutsuchi: return 18f;
                case Pattern.Nagashi: return 20f;
                case Pattern.SusArrow: return 14f;
                case Pattern.SusHand: return 16f;
                case Pattern.SusRain: return 26f;
                case Pattern.EmsShield: return 14f;
                case Pattern.EmsCharge: return 18f;
                case Pattern.EmsKagutsuchi: return 22f;
                // Anything without a case, such as Arrows, gets 5 s.
                default: return 5f;
            }
        }

        void Begin(Pattern pattern, float now)
        {
            // The cooldown and last are set before the state exists, for forced patterns and the
            // arrows too.
            ready[pattern] = now + Cooldown(pattern);
            last = pattern;
            patternRunning = true;
            var at = target ? target.gameObject : null;
            // one more for each living player past the first
            int rest = RoR2.Run.instance ? Mathf.Max(0, RoR2.Run.instance.livingPlayerCount - 1) : 0;
            EntityState state;
            switch (pattern)
            {
                case Pattern.Amaterasu: state = new BossAmaterasu { target = at }; break;
                case Pattern.Chidori: state = new BossChidori { target = at }; break;
                case Pattern.Blade: state = new BossChidoriBlade { target = at }; break;
                case Pattern.Shuriken: state = new BossShuriken { target = at }; break;
                case Pattern.Enton: state = new BossEnton { target = at }; break;
                case Pattern.Gaze: state = new BossGaze { target = at }; break;
                case Pattern.Execution: state = new BossExecution { target = at, count = 2 + rest }; break;
                case Pattern.Sweep: state = new BossSweep { target = at }; break;
                case Pattern.Arm: state = new BossArm { target = at }; break;
                case Pattern.Arrows: state = new BossArrows { target = at, count = 3 + rest }; break;
                case Pattern.Kagutsuchi: state = new BossKagutsuchi { target = at, count = 3 + rest }; break;
                case Pattern.Nagashi: state = new BossNagashi { target = at }; break;
                case Pattern.SusArrow: state = new BossSusArrow { target = at }; break;
                case Pattern.SusHand: state = new BossSusHand { target = at }; break;
                case Pattern.SusRain: state = new BossSusRain { target = at }; break;
                case Pattern.EmsShield: state = new BossEmsShield { target = at }; break;
                case Pattern.EmsCharge: state = new BossEmsCharge { target = at }; break;
                case Pattern.EmsKagutsuchi: state = new BossEmsKagutsuchi { target = at }; break;
                default: return;
            }
            Log.Info("the Taka rival: " + pattern + " at " + (target ? target.GetDisplayName() : "no one"));
            Do(state);
        }

        // someone within reach of him
        bool AnyNear(float reach)
        {
            // Uses Foes, so while any player is a foe, only players count as near.
            foreach (var candidate in Foes(Team))
            {
                // Measured between cores with both radii added to the reach.
                float radius = reach + candidate.radius + body.radius;
                if ((candidate.corePosition - body.corePosition).sqrMagnitude < radius * radius) return true;
            }
            return false;
        }

        public static List<CharacterBody> Foes(TeamIndex team)
        {
            // players if there are any, otherwise any foe
            var players = new List<CharacterBody>();
            var others = new List<CharacterBody>();
            foreach (var candidate in CharacterBody.readOnlyInstancesList)
            {
                if (!BossStrike.Foe(candidate, team)) continue;
                (candidate.isPlayerControlled ? players : others).Add(candidate);
            }
            // A new list on each call; empty when there is no foe.
            return players.Count > 0 ? players : others;
        }

        // the foes, the marked ones first
        public static List<CharacterBody> MarkedFirst(TeamIndex team)
        {
            var list = Foes(team);
            // Marked bodies sort before unmarked ones; List.Sort is not stable, so order within
            // each group is not kept.
            list.Sort((a, b) => (b.HasBuff(TakaBoss.markedBuff) ? 1 : 0).CompareTo(a.HasBuff(TakaBoss.markedBuff) ? 1 : 0));
            return list;
        }
    }
}
