using System;
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss {
    /// <summary>
    /// What the Taka rival boss's blows are made of: who counts as a foe, the shapes a blow can take, and the lasting things a blow can leave behind. The shape
    /// helpers are pure queries, so the AI's range checks and the server's damage passes answer the same question the same way.
    /// </summary>
    internal static class BossStrike {
        private static bool hooked;

        internal static GameObject patchPrefab;
        internal static GameObject ringPrefab;

        internal static void Init() {
            if (hooked) return;
            hooked = true;
            RoR2Application.onFixedUpdate += Tick;
            // Queued blows and grass fire belong to the stage they were cast on; clearing them
            // keeps them from going off on the next.
            Stage.onServerStageBegin += _ => { later.Clear(); GrassFire.Clear(); };
            patchPrefab = Networked<FlamePatch>("TakaBossPatch");
            ringPrefab = Networked<FlameRing>("TakaBossRing");
        }

        /// <summary>A prefab that can be instantiated and spawned over the network, built under an inactive holder so its components don't wake before it is cloned.</summary>
        private static GameObject Networked<T>(string name) where T : MonoBehaviour {
            var holder = new GameObject(name + "Holder");
            holder.SetActive(false);
            var root = new GameObject(name);
            root.transform.SetParent(holder.transform, false);
            root.AddComponent<NetworkIdentity>();
            root.AddComponent<T>();
            var clone = PrefabAPI.InstantiateClone(root, name, true);
            GameObject.Destroy(holder);
            return clone;
        }

        // ----- delayed blows -----

        private struct Later { public float at; public Action action; }
        private static readonly List<Later> later = new List<Later>();

        /// <summary>Queue an effect a moment out on the server, run from the fixed update and dropped when a new stage begins.</summary>
        internal static void After(float seconds, Action action) {
            if (!NetworkServer.active || action == null) return;
            later.Add(new Later { at = Time.fixedTime + seconds, action = action });
        }

        private static void Tick() {
            if (!NetworkServer.active) return;
            GrassFire.Tick();
            if (later.Count == 0) return;
            var now = Time.fixedTime;
            // Walk backwards so RemoveAt doesn't shift entries not yet visited. Each entry is
            // removed before it runs, so one that throws isn't retried and the rest still run. The
            // index is rechecked because a running action may change the list; blows it queues
            // wait for a later tick.
            for (int i = later.Count - 1; i >= 0; i--) {
                if (i >= later.Count || later[i].at > now) continue;
                var effect = later[i].action;
                later.RemoveAt(i);
                try { effect(); } catch (Exception e) { Log.Error("the Taka rival's delayed blow failed: " + e); }
            }
        }

        internal static bool Foe(CharacterBody body, TeamIndex team) {
            if (!body || !body.healthComponent || !body.healthComponent.alive) return false;
            var other = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            // Neutral and teamless bodies are never foes, whatever the attacker's team.
            return other != team && other != TeamIndex.None && other != TeamIndex.Neutral;
        }

        internal static Vector3 Flat(Vector3 v) { v.y = 0f; return v; }

        // ----- shapes a blow can take -----

        internal static bool InCircle(Vector3 center, float radius, CharacterBody body, float above = 6f, float below = 4f) {
            var at = body.footPosition;
            float height = at.y - center.y;
            // The body's radius is added in squares, not to the reach: radius 10 and a body radius
            // of 2 reach √104 ≈ 10.2.
            return height < above && height > -below && Flat(at - center).sqrMagnitude <= radius * radius + body.radius * body.radius;
        }

        /// <summary>A wedge reaching <paramref name="radius"/> out from the apex, half its width off either side of <paramref name="forward"/>.</summary>
        internal static bool InSector(Vector3 apex, Vector3 forward, float radius, float halfAngle, CharacterBody body, float above = 6f) {
            var off = body.corePosition - apex;
            // Below the apex the window is always 6, whatever above is.
            if (off.y > above || off.y < -6f) return false;
            off = Flat(off);
            if (off.sqrMagnitude > (radius + body.radius) * (radius + body.radius)) return false;
            if (off.sqrMagnitude < 4f) return true; // right on top of the apex still gets the blow
            return Vector3.Angle(Flat(forward), off) <= halfAngle;
        }

        /// <summary>A strip <paramref name="length"/> long and <paramref name="halfWidth"/> across lying out from <paramref name="start"/> along <paramref name="forward"/>.</summary>
        internal static bool InStrip(Vector3 start, Vector3 forward, float length, float halfWidth, CharacterBody body, float above = 6f) {
            forward = Flat(forward).normalized;
            var off = body.footPosition - start;
            if (off.y > above || off.y < -4f) return false;
            float along = Vector3.Dot(Flat(off), forward);
            // Cross(up, forward) is the sideways axis, so across is the distance from the centre
            // line; the body's radius widens the strip on every side.
            float across = Mathf.Abs(Vector3.Dot(Flat(off), Vector3.Cross(Vector3.up, forward)));
            return along > -body.radius && along < length + body.radius && across < halfWidth + body.radius;
        }

        /// <summary>How far down the strip ground is still to be had — a cliff or a wall shortens it instead of carrying the line over the edge.</summary>
        internal static float Reach(Vector3 from, Vector3 way, float most) {
            // Samples every metre from 2 out. The first spot with no ground within 4 above or
            // below it, or with ground over 2.5 above the start, ends the strip 2 short of that
            // spot, but never under 6: a gap at 5 gives 6, a gap at 12 gives 10.
            for (float d = 2f; d < most; d += 1f) {
                if (!Physics.Raycast(from + way * d + Vector3.up * 4f, Vector3.down, out var hit, 8f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                    || hit.point.y > from.y + 2.5f) return Mathf.Max(6f, d - 2f);
            }
            return most;
        }

        /// <summary>The ground under a point, looked for from a little above it down to a set depth; the point itself if there is none.</summary>
        internal static Vector3 Ground(Vector3 at, float above = 3f, float below = 25f) {
            if (Physics.Raycast(at + Vector3.up * above, Vector3.down, out var hit, above + below, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) return hit.point;
            return at;
        }

        /// <summary>One blow to every foe of the attacker inside the shape, each at most once: damage, push, on-hit effects, and the boss's mark on whoever lives. Returns how many were hit.</summary>
        internal static int Hit(CharacterBody attacker, Func<CharacterBody, bool> inside, float coefficient, Func<CharacterBody, Vector3> push, DamageTypeCombo type,
            float proc = 1f, HashSet<HealthComponent> already = null, GameObject effect = null) {
            if (!NetworkServer.active || !attacker) return 0;
            // An attacker with no team component strikes as a monster.
            var team = attacker.teamComponent ? attacker.teamComponent.teamIndex : TeamIndex.Monster;
            int count = 0;
            // One crit roll for the whole blow: every target crits or none does.
            bool crit = attacker.RollCrit();
            // Snapshot, since a killing blow can take bodies out of the live list mid-loop.
            foreach (var body in CharacterBody.readOnlyInstancesList.ToArray()) {
                if (!Foe(body, team) || !inside(body)) continue;
                var health = body.healthComponent;
                // Checked after the shape test, so only bodies actually struck are recorded;
                // sharing one set across several calls keeps a many-part blow to one hit each.
                if (already != null && !already.Add(health)) continue;
                var info = new DamageInfo {
                    attacker = attacker.gameObject,
                    inflictor = attacker.gameObject,
                    damage = coefficient * attacker.damage,
                    crit = crit,
                    position = body.corePosition,
                    force = push != null ? push(body) : Vector3.zero,
                    procCoefficient = proc,
                    damageType = type,
                    damageColorIndex = DamageColorIndex.Default,
                    inflictedHurtbox = body.mainHurtBox
                };
                health.TakeDamage(info);
                // TakeDamage does not run on-hit effects by itself; these two calls give the blow
                // the same procs as an ordinary attack.
                GlobalEventManager.instance.OnHitEnemy(info, body.gameObject);
                GlobalEventManager.instance.OnHitAll(info, body.gameObject);
                if (health.alive) body.AddTimedBuff(TakaBoss.markedBuff, 6f);
                if (effect) EffectManager.SpawnEffect(effect, new EffectData { origin = body.corePosition, scale = 1.5f }, true);
                count++;
            }
            return count;
        }

        /// <summary>A round blast: everyone within the radius, pushed out from the middle and lifted.</summary>
        internal static int Blast(CharacterBody attacker, Vector3 at, float radius, float coefficient, float force, float lift, DamageTypeCombo type, float proc = 1f) {
            // Above and below are both the radius, so the blast reaches as far up and down as out.
            return Hit(attacker, body => InCircle(at, radius, body, radius, radius), coefficient,
                body => Flat(body.corePosition - at).normalized * force + Vector3.up * lift, type, proc);
        }

        /// <summary>An away-shove that stays off the ground: out horizontally from the thing that hit, with a lift on whatever it throws.</summary>
        internal static Func<CharacterBody, Vector3> Away(Vector3 from, float force, float lift) {
            return body => {
                var away = Flat(body.corePosition - from);
                // A body right at the source has no direction out, so it is shoved along world
                // forward instead.
                return (away.sqrMagnitude > 0.01f ? away.normalized : Vector3.forward) * force + Vector3.up * lift;
            };
        }

        /// <summary>Shake the ground under a blow so the crowd feels it landing.</summary>
        internal static void Shake(Vector3 at, float amplitude, float duration, float reach) {
            ShakeEmitter.CreateSimpleShakeEmitter(at, new Wave { amplitude = amplitude, frequency = 22f, cycleOffset = 0f }, duration, reach, true);
        }

        // ----- lasting hurt -----

        /// <summary>Hold someone in place and lock their skills off for the time given.</summary>
        internal static void Stun(CharacterBody victim, float seconds) {
            if (!NetworkServer.active || !victim) return;
            // Entangle roots and DisableAllSkills locks skills; both run out together.
            victim.AddTimedBuff(RoR2Content.Buffs.Entangle, seconds);
            victim.AddTimedBuff(DLC2Content.Buffs.DisableAllSkills, seconds);
        }

        internal class BossBurn : MonoBehaviour {
            public CharacterBody attacker;
            public float perSecond;
            public float until;
            private float sinceTick;

            private void FixedUpdate() {
                if (!NetworkServer.active) return;
                var body = GetComponent<CharacterBody>();
                // The burn removes itself once the attacker is gone, the victim dies, or its time
                // runs out.
                if (!attacker || !body || !body.healthComponent || !body.healthComponent.alive || Time.fixedTime >= until) { Destroy(this); return; }
                this.sinceTick += Time.fixedDeltaTime;
                if (this.sinceTick < 0.5f) return; // twice a second
                // Subtracting rather than zeroing keeps the half-second beat; each tick deals half
                // the per-second coefficient, so 1 per second is 0.5 a tick.
                this.sinceTick -= 0.5f;
                FireTick(attacker, body, this.perSecond * 0.5f);
            }
        }

        /// <summary>Set ablaze for a while with Amaterasu's mark and a burn — keeps the stronger of the old and the new hurt and the later end.</summary>
        internal static void Burn(CharacterBody attacker, CharacterBody victim, float seconds, float perSecond) {
            if (!NetworkServer.active || !attacker || !victim || !victim.healthComponent || !victim.healthComponent.alive) return;
            var burn = victim.GetComponent<BossBurn>() ?? victim.gameObject.AddComponent<BossBurn>();
            burn.attacker = attacker;
            // An expired burn's strength no longer counts; a live one keeps the stronger. A
            // 2-per-second burn hit by a 1-per-second one stays at 2 and ends at the later time. A
            // fresh component has until 0, so it simply takes the new values.
            burn.perSecond = Mathf.Max(burn.until > Time.fixedTime ? burn.perSecond : 0f, perSecond);
            burn.until = Mathf.Max(burn.until, Time.fixedTime + seconds);
            victim.AddTimedBuff(SasukeBuffs.amaterasuBuff, seconds);
        }

        // ----- after-fire -----

        /// <summary>One tick of fire hurt, dealt as damage over time with no proc, so it sets nothing else off.</summary>
        internal static void FireTick(CharacterBody attacker, CharacterBody victim, float coefficient) {
            if (!attacker || !victim || !victim.healthComponent || !victim.healthComponent.alive) return;
            victim.healthComponent.TakeDamage(new DamageInfo {
                attacker = attacker.gameObject,
                inflictor = attacker.gameObject,
                crit = false,
                damage = coefficient * attacker.damage,
                position = victim.corePosition,
                force = Vector3.zero,
                procCoefficient = 0f,
                damageType = DamageType.DoT,
                damageColorIndex = DamageColorIndex.Void,
                inflictedHurtbox = victim.mainHurtBox
            });
        }

        /// <summary>A patch of fire under one spot, kept to a handful so repeated casts renew rather than stack. Held as a spawned network object, so every player sees where it lies.</summary>
        internal static void Patch(CharacterBody boss, Vector3 at) {
            if (!NetworkServer.active || !boss || !patchPrefab) return;
            var mine = FlamePatch.all.Where(each => each && each.boss == boss).ToList();
            // The list keeps enable order, so the oldest patches go first until five are left,
            // making room for the new one.
            while (mine.Count >= 6) { if (mine[0]) UnityEngine.Object.Destroy(mine[0].gameObject); mine.RemoveAt(0); }
            // Dropped onto ground found from 2 above to 10 below, or left at the point if there is
            // none.
            var instance = UnityEngine.Object.Instantiate(patchPrefab, Ground(at, 2f, 10f), Quaternion.identity);
            instance.GetComponent<FlamePatch>().boss = boss;
            // The boss is set at once: a patch without one destroys itself on its next fixed step.
            NetworkServer.Spawn(instance);
        }

        /// <summary>Put out this boss's burning ground, and any left without a boss.</summary>
        internal static void PutOutPatches(CharacterBody boss) {
            foreach (var each in FlamePatch.all.ToArray()) if (each && (each.boss == boss || !each.boss)) UnityEngine.Object.Destroy(each.gameObject);
        }

        /// <summary>Where this boss's patches of ground are burning right now.</summary>
        internal static List<Vector3> Patches(CharacterBody boss) =>
            FlamePatch.all.Where(each => each && each.boss == boss).Select(each => each.transform.position).ToList();

        /// <summary>A ring of fire around a center, replacing any ring already burning, spawned on the network so everyone sees it.</summary>
        internal static void Ring(CharacterBody boss, Vector3 center) {
            if (!NetworkServer.active || !boss || !ringPrefab) return;
            // Every ring goes, whichever boss lit it, so only one burns at a time.
            foreach (var old in FlameRing.all.ToArray()) if (old) UnityEngine.Object.Destroy(old.gameObject);
            var instance = UnityEngine.Object.Instantiate(ringPrefab, center, Quaternion.identity);
            instance.GetComponent<FlameRing>().boss = boss;
            NetworkServer.Spawn(instance);
        }

        /// <summary>Grass-fire: cells of burning ground, only on the arena's grass, that spread to their neighbours, burn out after a while,
        /// and hurt the boss's foes standing in them. Runs on the server.</summary>
        internal static class GrassFire {
            private class Cell {
                public Vector3 at;
                public float litAt;
                public float nextSpread;
                public float nextLook;
            }

            private static readonly Dictionary<Vector2Int, Cell> cells = new Dictionary<Vector2Int, Cell>();
            private static readonly Dictionary<Vector2Int, float> burnt = new Dictionary<Vector2Int, float>();
            private static CharacterBody owner;
            private static float sinceTick;

            internal static void Clear() { cells.Clear(); burnt.Clear(); owner = null; }

            /// <summary>
            /// 4-metre cells centred on multiples of 4: x = 5 falls in column 1, x = 7 in column 2.
            /// </summary>
            private static Vector2Int Key(Vector3 at) => new Vector2Int(Mathf.RoundToInt(at.x / 4f), Mathf.RoundToInt(at.z / 4f));

            internal static void Ignite(CharacterBody boss, Vector3 at) {
                if (!NetworkServer.active || !boss) return;
                var arena = KizunaMod.KizunaArena.current;
                if (!(arena is null) && !arena.OnGrass(at)) return;
                // At most 30 cells burn at once; further lighting is ignored until some burn out.
                if (cells.Count >= 30) return;
                var key = Key(at);
                // A burnt-out cell can't relight until its cool-down passes.
                if (cells.ContainsKey(key) || (burnt.TryGetValue(key, out var clear) && Time.fixedTime < clear)) return;
                // Probed at the cell's centre from 8 above; a normal below 0.6 is a slope steeper
                // than about 53 degrees.
                if (!Physics.Raycast(new Vector3(key.x * 4f, at.y, key.y * 4f) + Vector3.up * 8f, Vector3.down, out var hit, 20f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                    || hit.normal.y < 0.6f) return; // no flat ground under this cell
                // All cells share one owner, the last boss to light any; when it dies every cell
                // goes out.
                owner = boss;
                float now = Time.fixedTime;
                // The first spread is staggered between 1.2 and 1.95 seconds so neighbouring cells
                // don't spread in step; after that every 1.5.
                cells[key] = new Cell { at = hit.point, litAt = now, nextSpread = now + 1.5f * UnityEngine.Random.Range(0.8f, 1.3f), nextLook = now };
            }

            internal static void IgniteLine(CharacterBody boss, Vector3 from, Vector3 to) {
                float length = BossStrike.Flat(to - from).magnitude;
                for (float walked = 0f; walked <= length; walked += 4f) Ignite(boss, Vector3.Lerp(from, to, length > 0f ? walked / length : 0f));
            }

            internal static void PutOut() => cells.Clear();

            internal static void Tick() {
                if (cells.Count == 0) return;
                float now = Time.fixedTime;
                if (!owner || !owner.healthComponent || !owner.healthComponent.alive) { PutOut(); return; }
                var spreadTo = new List<Vector3>();
                // Iterate a copy because burnt-out cells are removed inside the loop; spread is
                // gathered and lit afterwards, so new cells wait a tick.
                foreach (var entry in cells.ToList()) {
                    var cell = entry.Value;
                    // A cell burns 9 seconds, then can't relight for another 9.
                    if (now - cell.litAt >= 9f) { cells.Remove(entry.Key); burnt[entry.Key] = now + 9f; continue; }
                    if (now >= cell.nextLook && SasukeAssets.amaterasuGroundEffect) {
                        cell.nextLook = now + 4f;
                        EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect, new EffectData { origin = cell.at, rotation = Quaternion.identity, scale = 2.4f }, true);
                    }
                    if (now < cell.nextSpread) continue;
                    cell.nextSpread = now + 1.5f;
                    foreach (var offset in new[] { Vector3.forward, Vector3.back, Vector3.left, Vector3.right })
                        if (UnityEngine.Random.value < 0.22f) spreadTo.Add(cell.at + offset * 4f);
                }
                foreach (var at in spreadTo) Ignite(owner, at);

                sinceTick += Time.fixedDeltaTime;
                if (sinceTick < 0.5f) return;
                sinceTick -= 0.5f;
                var team = owner.teamComponent ? owner.teamComponent.teamIndex : TeamIndex.Monster;
                foreach (var body in CharacterBody.readOnlyInstancesList.ToArray()) {
                    if (!Foe(body, team)) continue;
                    if (!cells.TryGetValue(Key(body.footPosition), out var cell)) continue;
                    // Only bodies within 3 of the burning ground's height are hurt, so one on a
                    // ledge above is spared; 0.1 a tick, twice a second.
                    if (Mathf.Abs(body.footPosition.y - cell.at.y) >= 3f) continue;
                    BossStrike.FireTick(owner, body, 0.1f);
                }
            }
        }

        /// <summary>A patch of burning ground, held as a spawned network object so every player sees it; it hurts the boss's foes standing in it
        /// and goes out when the boss dies.</summary>
        internal class FlamePatch : MonoBehaviour {
            internal static readonly List<FlamePatch> all = new List<FlamePatch>();
            public CharacterBody boss;
            private float nextLook;
            private float sinceTick;

            private void OnEnable() => all.Add(this);
            private void OnDisable() => all.Remove(this);

            private void Update() {
                // Runs on every machine and spawns the effect locally only, so each shows its own
                // copy every 4 seconds.
                if (Time.time < this.nextLook || !SasukeAssets.amaterasuGroundEffect) return;
                this.nextLook = Time.time + 4f;
                EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect,
                    new EffectData { origin = transform.position, rotation = Quaternion.identity, scale = 5f }, false);
            }

            private void FixedUpdate() {
                if (!NetworkServer.active) return;
                if (!boss || !boss.healthComponent || !boss.healthComponent.alive) { Destroy(gameObject); return; }
                sinceTick += Time.fixedDeltaTime;
                if (sinceTick < 0.5f) return;
                sinceTick -= 0.5f;
                var team = boss.teamComponent ? boss.teamComponent.teamIndex : TeamIndex.Monster;
                foreach (var body in CharacterBody.readOnlyInstancesList.ToArray())
                    // it waits under the feet, so someone at the same spot on a ledge above doesn't burn for a fire they can't reach
                    if (Foe(body, team) && InCircle(transform.position, 5f, body, 2.5f, 2f)) BossStrike.FireTick(boss, body, 0.5f);
            }
        }

        internal class FlameRing : MonoBehaviour {
            internal static readonly List<FlameRing> all = new List<FlameRing>();
            public CharacterBody boss;
            private List<Vector3> points;
            private float nextLook;
            private float sinceTick;

            private void OnEnable() => all.Add(this);
            private void OnDisable() => all.Remove(this);

            private void Update() {
                if (Time.time < this.nextLook || !SasukeAssets.amaterasuGroundEffect) return;
                this.nextLook = Time.time + 4f;
                if (this.points == null) {
                    this.points = new List<Vector3>();
                    // ceil(10π) = 32 points around the 30-metre ring, about 5.9 metres apart,
                    // worked out once on each machine; spots with no ground within 25 above or
                    // below are left out.
                    int count = Mathf.CeilToInt(Mathf.PI * 10f);
                    for (int i = 0; i < count; i++) {
                        float angle = i * 2f * Mathf.PI / count;
                        if (!Physics.Raycast(transform.position + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 30f + Vector3.up * 25f,
                            Vector3.down, out var hit, 50f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                        this.points.Add(hit.point);
                    }
                }
                foreach (var point in this.points)
                    EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect,
                        new EffectData { origin = point, rotation = Quaternion.identity, scale = 3.5f }, false);
            }

            private void FixedUpdate() {
                if (!NetworkServer.active) return;
                if (!boss || !boss.healthComponent || !boss.healthComponent.alive) { Destroy(gameObject); return; }
                sinceTick += Time.fixedDeltaTime;
                if (sinceTick < 0.5f) return;
                sinceTick -= 0.5f;
                var team = boss.teamComponent ? boss.teamComponent.teamIndex : TeamIndex.Monster;
                foreach (var body in CharacterBody.readOnlyInstancesList.ToArray()) {
                    if (!Foe(body, team)) continue;
                    var at = body.footPosition;
                    // Only a band 27.5 to 32.5 metres from the centre burns.
                    if (Mathf.Abs(Flat(at - transform.position).magnitude - 30f) >= 2.5f) continue;
                    if (Mathf.Abs(at.y - Ground(at, 1f, 6f).y) >= 2f) continue; // not standing on the ground the fire lies on
                    BossStrike.FireTick(boss, body, 0.5f);
                }
            }
        }
    }
}
