/*
 * Server-side burn item: a damage hook rolls to attach an ItemFlame component to a victim, and
 * each flame then ticks burn damage from its own FixedUpdate. A death hook moves a dead victim's
 * flames to the nearest enemies that are not yet burning. A static dictionary keyed by the
 * bearer's GameObject keeps that bearer's live flames in ignition order, so the oldest can be put
 * out when the cap is reached. The static `dealing` flag is raised around every burn hit, so those
 * hits are skipped by both the ignite roll and the bonus hook. Init must run first, since it
 * creates the buff and subscribes every hook.
 */
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Items
{
    //the amaterasu item: proc-capable hits may ignite the target with a ticking burn;
    //when a burning enemy dies the fire leaps to enemies near it, and at the top level
    //flames also spread on their own and burning enemies take extra damage
    public static class AmaterasuFlameItem
    {
        /// <summary>
        /// Percent chance at proc coefficient 1, passed to Util.CheckRoll after scaling; for
        /// example, a hit with coefficient 0.5 rolls at 10%.
        /// </summary>
        public const float chance = 20f;
        /// <summary>
        /// Damage coefficient of the single hit dealt on a direct ignition; flames that arrive by
        /// leap or spread skip it.
        /// </summary>
        public const float ignite = 1.5f;

        //per level: burn damage coefficient per second, and the most flames one bearer keeps lit
        private static readonly float[] burn = { 2f, 3.5f, 5f };
        /// <summary>
        /// Indexed by level minus one, so levels 2 and 3 share a cap of 8.
        /// </summary>
        private static readonly int[] most = { 4, 8, 8 };
        /// <summary>
        /// Seconds between burn hits; each hit deals burn[level] * tick, so level 1 hits for 1.0x
        /// damage every half second.
        /// </summary>
        private const float tick = 0.5f;
        private const float leapRange = 25f;
        /// <summary>
        /// Incoming damage multiplier of 1.15 on any enemy carrying a live flame from a level-3
        /// bearer.
        /// </summary>
        private const float eternalBonus = 0.15f;
        private const float spreadEvery = 2f;
        private const float spreadRange = 12f;

        //the damage type flag this item's own burn damage carries, so it never re-triggers itself
        private const DamageType burnType = DamageType.DoT;
        private const DamageColorIndex burnColor = (DamageColorIndex)9;

        public static BuffDef burningBuff;
        /// <summary>
        /// True only while Deal is inside TakeDamage, so the hooks ignore the item's own hits.
        /// </summary>
        private static bool dealing;
        /// <summary>
        /// Each list is in ignition order, so index 0 is the oldest live flame.
        /// </summary>
        private static readonly Dictionary<GameObject, List<ItemFlame>> flames = new Dictionary<GameObject, List<ItemFlame>>();

        //item stacks past the list clamp to the last level
        private static int Level(int stack)
        {
            // Stack 5 clamps to 3, but stack 0 also gives 1, so callers that need a bearer check
            // Stack > 0 separately.
            return Mathf.Clamp(stack, 1, 3);
        }

        public static void Init(AssetBundle bundle)
        {
            burningBuff = Modules.Content.CreateAndAddBuff("SasukeMangekyouItemAmaterasu",
                bundle.LoadAsset<Sprite>("texSasukeMangekyouAmaterasuBuffIcon"),
                new Color(0.6f, 0.30f, 1f), false, true);

            // The effect shows while the body has the burning buff, which Ignite adds and
            // Extinguish removes.
            if (SasukeAssets.amaterasuFlamesPrefab)
                TempVisualEffectAPI.AddTemporaryVisualEffect(TakaItems.RuntimePrefab(SasukeAssets.amaterasuFlamesPrefab,
                    "SasukeMangekyouItemAmaterasuBurning"), body => body && burningBuff && body.HasBuff(burningBuff), true);

            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;

            // Runs before orig, so the bonus changes the damage before it lands; burn-typed hits
            // and hits made during Deal are left unchanged.
            On.RoR2.HealthComponent.TakeDamageProcess += (orig, self, damageInfo) =>
            {
                if (NetworkServer.active && self && damageInfo != null && !dealing && (damageInfo.damageType.damageType & burnType) == 0)
                    foreach (var flame in self.GetComponents<ItemFlame>())
                        if (flame && !flame.gone && Level(Stack(flame.attackerBody)) >= 3)
                        {
                            // The break stops the bonus from compounding: 100 damage becomes 115
                            // even with two level-3 flames on the target.
                            damageInfo.damage *= 1f + eternalBonus;
                            break;
                        }
                orig(self, damageInfo);
            };
        }

        /// <summary>
        /// Lazy query of living enemies of the attacker's team within range, excluding `from` and
        /// anything this attacker already burns, nearest first; it is evaluated only when
        /// enumerated. Squared distances skip the square root, so a range of 25 is compared against
        /// 625.
        /// </summary>
        private static IEnumerable<CharacterBody> Nearest(CharacterBody attacker, CharacterBody from, Vector3 at, float range)
        {
            // A bearer without a team component is treated as the Player team.
            var team = attacker.teamComponent ? attacker.teamComponent.teamIndex : TeamIndex.Player;
            return CharacterBody.readOnlyInstancesList
                .Where(body => body && body != from && body.healthComponent && body.healthComponent.alive
                    && body.teamComponent && TeamManager.IsTeamEnemy(team, body.teamComponent.teamIndex)
                    && !Burning(attacker.gameObject, body) && (body.corePosition - at).sqrMagnitude <= range * range)
                .OrderBy(body => (body.corePosition - at).sqrMagnitude);
        }

        private static int Stack(CharacterBody body)
        {
            // Returns 0 when the body, inventory or item def is missing, and uses the effective
            // item count.
            return body && body.inventory && TakaItems.flame ? body.inventory.GetItemCountEffective(TakaItems.flame) : 0;
        }

        //each proc-capable hit from a bearer rolls to ignite a victim it is not already burning
        private static void OnServerDamageDealt(DamageReport report)
        {
            try
            {
                if (dealing || !NetworkServer.active || report == null || report.damageInfo == null
                    || !report.attackerBody || !report.victimBody) return;
                var damageInfo = report.damageInfo;
                // Zero-coefficient hits, the item's own burn-typed hits and self-damage never
                // ignite.
                if (damageInfo.procCoefficient <= 0f || (damageInfo.damageType.damageType & burnType) != 0
                    || report.attackerBody == report.victimBody) return;
                if (Stack(report.attackerBody) <= 0 || !report.victim || !report.victim.alive) return;
                // Each bearer keeps at most one flame per victim.
                if (Burning(report.attackerBody.gameObject, report.victimBody)) return;

                //one roll per hit, scaled by the hit's proc coefficient
                if (!Util.CheckRoll(chance * damageInfo.procCoefficient, report.attackerMaster)) return;
                Ignite(report.attackerBody, report.victimBody, true);
            }
            catch (System.Exception error) { Log.Error("Amaterasu's Flame: " + error); }
        }

        /// <summary>
        /// Matches by attacker GameObject and skips flames marked gone, since Destroy only takes
        /// effect at the end of the frame.
        /// </summary>
        private static bool Burning(GameObject attacker, CharacterBody victim)
        {
            foreach (var flame in victim.GetComponents<ItemFlame>())
                if (flame && !flame.gone && flame.attacker == attacker) return true;
            return false;
        }

        //prunes the dead on every touch: destroyed GameObject keys would otherwise pile up for the stage
        private static List<ItemFlame> FlamesOf(GameObject attacker)
        {
            List<ItemFlame> tally;
            if (!flames.TryGetValue(attacker, out tally))
            {
                // Dead keys are pruned only when a new bearer is added.
                foreach (var key in flames.Keys.Where(key => !key).ToList()) flames.Remove(key);
                tally = new List<ItemFlame>();
                flames[attacker] = tally;
            }
            // Drops destroyed or gone flames, so Count reflects only live ones.
            tally.RemoveAll(flame => !flame || flame.gone);
            return tally;
        }

        private static void Ignite(CharacterBody attacker, CharacterBody victim, bool hit)
        {
            if (!attacker || !victim || !victim.healthComponent || !victim.healthComponent.alive) return;

            //the same bearer burning `most` at once puts out its oldest flame first
            var tally = FlamesOf(attacker.gameObject);
            var limit = most[Level(Stack(attacker)) - 1];
            // At level 1 with four live flames, index 0 is removed and put out, leaving three
            // before the new one is added. If the stack falls from 2 to 1 with eight flames, five
            // are put out.
            while (tally.Count >= limit && tally.Count > 0)
            {
                var oldest = tally[0];
                tally.RemoveAt(0);
                if (oldest) oldest.Extinguish();
            }

            // Each ignition adds its own component, so several bearers can burn the same victim.
            var flame = victim.gameObject.AddComponent<ItemFlame>();
            flame.attacker = attacker.gameObject;
            flame.attackerBody = attacker;
            tally.Add(flame);
            // Adds one buff per flame; Extinguish removes one.
            victim.AddBuff(burningBuff);

            if (hit) Deal(attacker, victim, ignite, 0f);
            if (SasukeAssets.amaterasuIgniteEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect, new EffectData { origin = victim.corePosition, scale = Mathf.Clamp(victim.radius, 1f, 2.5f) }, true);
            if (SasukeAssets.amaterasuIgniteSoundEvent)
                EffectManager.SimpleSoundEffect(SasukeAssets.amaterasuIgniteSoundEvent.index, victim.corePosition, true);
        }

        private static void Deal(CharacterBody attacker, CharacterBody victim, float coefficient, float procCoefficient)
        {
            if (!victim.healthComponent || !victim.healthComponent.alive) return;
            // Cleared in finally, so a throwing TakeDamage cannot leave both hooks disabled.
            dealing = true;
            try
            {
                // Damage is the attacker's current damage stat times the coefficient (damage 12
                // with ignite 1.5 gives 18). Crit is rolled on every call, and proc coefficient 0
                // keeps burn hits from triggering on-hit effects.
                victim.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker.gameObject,
                    inflictor = attacker.gameObject,
                    damage = attacker.damage * coefficient,
                    crit = attacker.RollCrit(),
                    position = victim.corePosition,
                    force = Vector3.zero,
                    procCoefficient = procCoefficient,
                    damageType = burnType,
                    damageColorIndex = burnColor,
                    inflictedHurtbox = victim.mainHurtBox
                });
            }
            finally { dealing = false; }
        }

        //a burning enemy dies, the fire leaps to the enemies nearest its body
        private static void OnCharacterDeath(DamageReport report)
        {
            if (!NetworkServer.active || report == null || !report.victimBody) return;
            foreach (var flame in report.victimBody.GetComponents<ItemFlame>())
            {
                if (!flame || flame.gone) continue;
                var attacker = flame.attackerBody;
                // Putting this flame out first lets FlamesOf prune it, so the leap below sees a
                // freed slot under the cap.
                flame.Extinguish();
                if (!attacker || !attacker.healthComponent || !attacker.healthComponent.alive) continue;
                var at = report.victimBody.corePosition;
                // A level-1 bearer leaps to one enemy; level 2 and above leap to two.
                var leaps = Level(Stack(attacker)) >= 2 ? 2 : 1;
                // ToList fixes the targets before Ignite adds components, which would otherwise
                // change the query's Burning filter mid-loop.
                foreach (var next in Nearest(attacker, report.victimBody, at, leapRange).Take(leaps).ToList())
                    Leap(attacker, next, at);
            }
        }

        private static void Leap(CharacterBody attacker, CharacterBody next, Vector3 from)
        {
            if (SasukeAssets.amaterasuSpreadEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuSpreadEffect, new EffectData { origin = next.corePosition, start = from }, true);
            Ignite(attacker, next, false);
        }

        //one flame on an enemy, owned by one attacker
        public class ItemFlame : MonoBehaviour
        {
            /// <summary>
            /// The GameObject is the dictionary key and the match for Burning; the body supplies
            /// damage and stack.
            /// </summary>
            public GameObject attacker;
            public CharacterBody attackerBody;
            /// <summary>
            /// Set by Extinguish; marks a flame that is waiting to be destroyed.
            /// </summary>
            public bool gone;
            private float sinceTick;
            private float sinceSpread;

            private void FixedUpdate()
            {
                if (!NetworkServer.active || gone) return;
                var body = GetComponent<CharacterBody>();
                // Losing the bearer or the host body's life puts the flame out.
                if (!attacker || !attackerBody || !body || !body.healthComponent || !body.healthComponent.alive)
                {
                    Extinguish();
                    return;
                }

                sinceSpread += Time.fixedDeltaTime;
                if (sinceSpread >= spreadEvery)
                {
                    // Reset to zero rather than reduced, so a long frame still allows at most one
                    // spread attempt.
                    sinceSpread = 0f;
                    //at the top level a flame spreads to a nearby enemy while the bearer has flames to spare
                    var level = Level(Stack(attackerBody));
                    // Spreading happens only below the cap, so it never evicts an older flame.
                    if (level >= 3 && FlamesOf(attacker).Count < most[level - 1])
                    {
                        var next = Nearest(attackerBody, body, body.corePosition, spreadRange).FirstOrDefault();
                        if (next) Leap(attackerBody, next, body.corePosition);
                    }
                }

                //half a second each tick
                sinceTick += Time.fixedDeltaTime;
                if (sinceTick < tick) return;
                // Subtracting keeps leftover time, so ticks hold their half-second cadence across
                // fixed steps.
                sinceTick -= tick;
                // Level is read on every tick, so stack changes apply at once; at level 3 each
                // tick deals 5 * 0.5 = 2.5x damage.
                Deal(attackerBody, body, burn[Level(Stack(attackerBody)) - 1] * tick, 0f);
            }

            public void Extinguish()
            {
                // Safe to call repeatedly, because the death hook, cap eviction and FixedUpdate
                // can each reach it.
                if (gone) return;
                gone = true;
                var body = GetComponent<CharacterBody>();
                if (body && NetworkServer.active && burningBuff && body.HasBuff(burningBuff)) body.RemoveBuff(burningBuff);
                // Destroys only this component, not the enemy.
                Destroy(this);
            }
        }
    }
}
