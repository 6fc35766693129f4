/*
 * Runs Sasuke's lightning aura off one buff. Update has no server check: it follows the buff to
 * build or remove the chest arcs and light and to throw random bolts between skeleton bones.
 * FixedUpdate runs only on the server and follows the same buff: Begin turns off stuns, Shock hits
 * nearby enemies every 0.4 seconds, and End puts the stun settings back and fires Pulse. The
 * static OnHurt cuts damage taken while the buff is up and adds what gets through to a stored
 * total that Pulse spends. NagashiDischarge draws the pulse effect, and NagashiStunLock spaces out
 * the pulse's stuns.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    // Nagashi, Sasuke's lightning aura. Lightning runs over his body, crackles on the ground and shocks enemies close to him.
    // While it lasts he takes less damage and can't be hit-stunned, stunned or frozen. When it ends he discharges outward.
    public class NagashiAura : MonoBehaviour
    {
        /// <summary>
        /// Base time between bone sparks in Update, jittered there to 0.07–0.14 seconds; it also
        /// sets how long each spark between bones lasts.
        /// </summary>
        private const float arcInterval = 0.1f;
        private bool boss;
        /// <summary>
        /// Scales every visual length, width and range: 2.5 for a boss and 1 otherwise, so a boss's
        /// 0.7 span limit becomes 1.75.
        /// </summary>
        private float Size => boss ? 2.5f : 1f;

        private CharacterBody body;
        private SetStateOnHurt stunnable;
        private Transform[] bones;
        /// <summary>
        /// Next Time.time at which Update may draw sparks; it is local to each machine and only
        /// affects visuals.
        /// </summary>
        private float nextArc;
        private bool active;
        /// <summary>
        /// The stun settings as they were when Begin ran, so End or OnDisable can put them back
        /// rather than forcing them on.
        /// </summary>
        private bool couldBeHitStunned;
        private bool couldBeStunned;
        private bool couldBeFrozen;
        /// <summary>
        /// Damage taken while active, after the reduction; Begin and End reset it to zero and Pulse
        /// caps how much of it counts.
        /// </summary>
        private float stored;
        /// <summary>
        /// Seconds since the last shock, advanced by the fixed step and reset to zero on each
        /// shock.
        /// </summary>
        private float sinceShock;

        /// <summary>
        /// Whether the visuals are currently built, so Show and Hide run only when the buff state
        /// changes.
        /// </summary>
        private bool shown;
        private GameObject arcs;
        private GameObject glow;
        private Light glowLight;

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            stunnable = GetComponent<SetStateOnHurt>();
            boss = TakaBoss.IsBoss(body);
        }

        // Soaks up a little damage while the storm is up, and charges the discharge with it.
        public static void OnHurt(HealthComponent victim, DamageInfo damageInfo)
        {
            // Damage that was rejected or hits a body without the buff is left untouched.
            if (damageInfo == null || damageInfo.rejected || !victim || !victim.body || !victim.body.HasBuff(SasukeBuffs.nagashiBuff)) return;
            // Both branches give 0.35, so a 100-damage hit becomes 65 whether or not he is a boss.
            damageInfo.damage *= 1f - (TakaBoss.IsBoss(victim.body) ? 0.35f : 0.35f);
            var aura = victim.body.GetComponent<NagashiAura>();
            // The reduced amount is stored, so in the example 65 goes toward the pulse; a body
            // without the component still gets the reduction.
            if (aura) aura.stored += damageInfo.damage;
        }

        private void Update()
        {
            // Visuals follow the buff itself rather than the server-only active flag, so they show
            // wherever the buff is known.
            bool show = body && body.HasBuff(SasukeBuffs.nagashiBuff);
            if (show != shown) { shown = show; if (show) Show(); else Hide(); }
            if (!show) return;

            if (glowLight) glowLight.intensity = Random.Range(1.25f, 2.75f);

            // The glow flickers every frame, while the bolts below are limited to the arc timer.
            if (Time.time < nextArc) return;
            nextArc = Time.time + arcInterval * Random.Range(0.7f, 1.4f);
            // Bones are looked up lazily and only once; an empty result stays empty, so the length
            // check below then skips sparks for good.
            if (bones == null) FindBones();
            if (bones.Length < 2) return;
            Vector3 core = body.corePosition;
            float size = Size;

            // A spark runs from one bone to another so the whole limb lights up.
            Transform from = bones[Random.Range(0, bones.Length)];
            for (int i = 0; i < 6; i++)
            {
                var to = bones[Random.Range(0, bones.Length)];
                float span = Vector3.Distance(from.position, to.position);
                // Six random picks look for a partner bone between 0.2 and 0.7 of Size away; if
                // none of the six fits, no limb spark is drawn that tick.
                if (span > 0.2f * size && span < 0.7f * size)
                {
                    LightningBolt.Create(from.position, to.position, 0.05f * size, arcInterval, true);
                    break;
                }
            }

            // Static that hops across the whole body.
            for (int i = 0; i < 3; i++)
            {
                Vector3 spot = bones[Random.Range(0, bones.Length)].position;
                // Each static bolt reaches 0.9 to 2 units out in a random direction, scaled by
                // Size, from a random bone.
                LightningBolt.Create(spot, spot + Random.onUnitSphere * Random.Range(0.9f, 2f) * size, Random.Range(arcInterval, 0.16f) * size, 0.14f, false);
            }

            // Every so often a bolt lands on the ground nearby.
            if (Random.value < 0.5f && Physics.Raycast(core + Random.insideUnitSphere * 0.4f * size, Vector3.down, out var hit, 6f * size, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                LightningBolt.Create(core, hit.point, 0.12f * size, 0.16f, true);
        }

        private void Show()
        {
            // Show can run before Update has searched for bones, so it does the search itself.
            if (bones == null) FindBones();
            Vector3 core = body.corePosition;
            float size = Size;
            for (int i = 0; i < 6; i++)
            {
                var dir = Random.onUnitSphere;
                LightningBolt.Create(core + dir * 0.3f * size, core + dir * Random.Range(1.5f, 2.7f) * size, Random.Range(0.13f, 0.2f) * size, 0.25f, false);
            }

            // Arcs run around his chest, and a flickering blue light is hung on him.
            Transform model = body.modelLocator ? body.modelLocator.modelTransform : null;
            ChildLocator locator = model ? model.GetComponent<ChildLocator>() : null;
            Transform mount = locator ? locator.FindChild("Chest") : null;
            // Falls back to the body's own transform when there is no model, ChildLocator or
            // "Chest" child.
            Transform anchor = mount ? mount : body.transform;

            if (SasukeAssets.arcMaterial)
            {
                arcs = new GameObject("SasukeNagashiArcs");
                // The object is inactive while LightningArcs is added and set up, so Unity does
                // not run its Awake or OnEnable until every field below is filled.
                arcs.SetActive(false);
                arcs.transform.SetParent(anchor, false);
                var bundle = arcs.AddComponent<LightningArcs>();
                bundle.shape = LightningArcs.Shape.Sphere;
                bundle.count = 5;
                bundle.reachMin = 0.55f * size;
                bundle.reachMax = 1.35f * size;
                bundle.width = 0.08f * size;
                bundle.interval = 0.04f;
                bundle.jag = 0.35f;
                bundle.points = 7;
                bundle.showChance = 0.9f;
                bundle.material = SasukeAssets.arcMaterial;
                arcs.SetActive(true);
            }

            // The light is made even when the arc material is missing; Update flickers it through
            // glowLight.
            glow = new GameObject("SasukeNagashiLight");
            glow.transform.SetParent(anchor, false);
            glowLight = glow.AddComponent<Light>();
            glowLight.type = LightType.Point;
            glowLight.color = new Color(0.55f, 0.8f, 1f);
            glowLight.range = 6f * size;
            glowLight.intensity = 1.75f;
            glowLight.shadows = LightShadows.None;
        }

        private void Hide()
        {
            // Both objects may be null if Show skipped the arcs; the fields are cleared so the
            // flicker stops touching a destroyed light.
            if (arcs) Destroy(arcs);
            if (glow) Destroy(glow);
            arcs = null;
            glow = null;
            glowLight = null;
        }

        // The skinned mesh also holds face bones; sparks stay off those.
        private static readonly string[] faceBones = { "eye", "lid", "lip", "mouth", "jaw", "tooth", "tongue", "cheek", "brow", "kao", "face" };

        private void FindBones()
        {
            var root = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            // Takes the skinned mesh with the most bones, on the view that it is the body rig
            // rather than a prop or accessory.
            var skin = root ? root.GetComponentsInChildren<SkinnedMeshRenderer>().OrderByDescending(s => s.bones.Length).FirstOrDefault() : null;
            // Drops null bones and any whose lowercased name contains a face word, so "Jaw_L" or
            // "kao_root" are left out; with no model or mesh this gives an empty array.
            bones = skin ? skin.bones.Where(b => b && !faceBones.Any(f => b.name.ToLowerInvariant().Contains(f))).ToArray() : new Transform[0];
        }

        // On the server the aura follows the buff: it starts and ends with it, and shocks at a steady rate in between.
        private void FixedUpdate()
        {
            // Gameplay runs only on the server; clients see just the visuals from Update.
            if (!NetworkServer.active || !body) return;
            bool alive = body.healthComponent && body.healthComponent.alive;
            bool buffed = alive && body.HasBuff(SasukeBuffs.nagashiBuff);
            // Dying while buffed counts as the end, but End is told he is dead, so no pulse fires
            // from a corpse.
            if (buffed && !active) Begin();
            else if (!buffed && active) End(alive);

            if (!active) return;
            sinceShock += Time.fixedDeltaTime;
            // Both branches are 0.4, so boss or not he shocks every 0.4 seconds, each tick with a
            // fresh crit roll.
            if (sinceShock >= (boss ? 0.4f : 0.4f)) { sinceShock = 0f; Shock(); }
        }

        // Hits every enemy close to him while it holds.
        private void Shock()
        {
            // With no team component he is treated as a player for the enemy check.
            var team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
            Vector3 core = body.corePosition;
            float range = boss ? 10f : 6f;
            // Loops over a copy of the body list, so the loop is not disturbed if the list changes
            // while hits are handled.
            foreach (var other in CharacterBody.readOnlyInstancesList.ToList())
            {
                if (!other || other == body || !other.healthComponent || !other.healthComponent.alive || !other.teamComponent || !other.mainHurtBox) continue;
                if (!TeamManager.IsTeamEnemy(team, other.teamComponent.teamIndex)) continue;
                // Compares squared lengths to skip a square root: a 6 range accepts bodies up to
                // 36 squared units away.
                if ((other.corePosition - core).sqrMagnitude > range * range) continue;

                // Each shock deals his full damage, or 0.4 of it as a boss, with a low proc
                // coefficient of 0.2 because it repeats so often.
                var info = new DamageInfo
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    damage = body.damage * (boss ? 0.4f : 1f),
                    crit = body.RollCrit(),
                    position = other.corePosition,
                    force = Vector3.zero,
                    procCoefficient = 0.2f,
                    damageType = DamageTypeCombo.GenericUtility,
                    damageColorIndex = DamageColorIndex.Default,
                    inflictedHurtbox = other.mainHurtBox
                };
                // Calling TakeDamage directly skips the usual hit pipeline, so the two global
                // events are raised by hand for on-hit items.
                other.healthComponent.TakeDamage(info);
                GlobalEventManager.instance.OnHitEnemy(info, other.gameObject);
                GlobalEventManager.instance.OnHitAll(info, other.gameObject);
                if (SasukeAssets.hitSparkEffect)
                    EffectManager.SpawnEffect(SasukeAssets.hitSparkEffect, new EffectData { origin = other.corePosition, scale = 1f }, true);
            }
        }

        /// <summary>
        /// Stored damage and the shock timer restart each time the aura turns on.
        /// </summary>
        private void Begin()
        {
            active = true;
            stored = 0f;
            sinceShock = 0f;
            // Without SetStateOnHurt the aura still runs; only the stun immunity is skipped.
            if (!stunnable) return;
            couldBeHitStunned = stunnable.canBeHitStunned;
            couldBeStunned = stunnable.canBeStunned;
            couldBeFrozen = stunnable.canBeFrozen;
            stunnable.canBeHitStunned = false;
            stunnable.canBeStunned = false;
            stunnable.canBeFrozen = false;
        }

        // When the buff drops, his stun settings come back, and if he is still alive the stored
        // damage goes out in a pulse.
        private void End(bool alive)
        {
            // Cleared first so the next FixedUpdate does not call End again.
            active = false;
            if (stunnable)
            {
                stunnable.canBeHitStunned = couldBeHitStunned;
                stunnable.canBeStunned = couldBeStunned;
                stunnable.canBeFrozen = couldBeFrozen;
            }
            // Pulse reads stored, so it must run before stored is cleared.
            if (alive) Pulse();
            stored = 0f;
        }

        // A burst around him, stronger for the damage he soaked up, that stuns everything it hits.
        private void Pulse()
        {
            Vector3 core = body.corePosition;
            // Base 3 times his damage plus stored damage up to 15 times it; with damage 12 and 50
            // stored that is 36 + 50 = 86. A boss uses 4 times plus at most 4 times, so 48 +
            // min(stored, 48).
            float dmg = body.damage * (boss ? 4f : 3f) + Mathf.Min(stored, (boss ? 4f : 15f) * body.damage);
            float radius = boss ? 14f : 8f;
            var blast = new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = core,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = dmg,
                baseForce = 400f,
                crit = body.RollCrit(),
                damageType = DamageTypeCombo.GenericUtility,
                damageColorIndex = DamageColorIndex.Default,
                procCoefficient = 1f
            }.Fire();

            // A blast can hit several hurtboxes on one target, so the set lets Disable run once
            // per health component; Add returns false for repeats.
            if (blast.hitPoints != null)
            {
                var done = new HashSet<HealthComponent>();
                foreach (var hit in blast.hitPoints)
                {
                    var health = hit.hurtBox ? hit.hurtBox.healthComponent : null;
                    if (health && health.alive && health.body && done.Add(health)) Disable(health.body);
                }
            }

            if (SasukeAssets.nagashiPulseEffect)
                EffectManager.SpawnEffect(SasukeAssets.nagashiPulseEffect, new EffectData { origin = core, scale = radius }, true);
            EffectManager.SimpleSoundEffect(SasukeAssets.chidoriBlastSoundEvent.index, core, true);
            ShakeEmitter.CreateSimpleShakeEmitter(core, new Wave { amplitude = 2f, frequency = 25f, cycleOffset = 0f }, 0.3f, radius * 3f, true);
        }

        // Bosses are slowed instead. Anyone else is stunned, but not again within five seconds
        // of the last stun from this.
        private static void Disable(CharacterBody victim)
        {
            // Bosses, judged by AmaterasuFlames.IsBoss rather than TakaBoss, get a two-second slow
            // and never the stun or lock.
            if (AmaterasuFlames.IsBoss(victim)) { victim.AddTimedBuff(RoR2.RoR2Content.Buffs.Slow50, 2f); return; }
            var mark = victim.GetComponent<NagashiStunLock>();
            // A target stunned by a pulse under five seconds ago is skipped entirely, with no stun
            // and no shock buff.
            if (mark && Time.time < mark.until) return;
            var state = victim.GetComponent<SetStateOnHurt>();
            // Targets that cannot be stunned are left alone and are not marked, so they are
            // checked again on every later pulse.
            if (!state || !state.canBeStunned) return;
            state.SetStun(1.5f);
            if (!mark) mark = victim.gameObject.AddComponent<NagashiStunLock>();
            // The lock starts from this stun: a target stunned at time 10 can be stunned again
            // from time 15.
            mark.until = Time.time + 5f;
            victim.AddTimedBuff(SasukeBuffs.chidoriShockBuff, 1.5f);
        }

        /// <summary>
        /// If the component is turned off mid-aura, the saved stun settings are restored without
        /// firing a pulse.
        /// </summary>
        private void OnDisable()
        {
            // The saved values are written only if Begin actually stored them.
            if (active && stunnable)
            {
                stunnable.canBeHitStunned = couldBeHitStunned;
                stunnable.canBeStunned = couldBeStunned;
                stunnable.canBeFrozen = couldBeFrozen;
            }
            active = false;
        }
    }

    // The pulse's effect: bolts burst outward, fork across the floor, and crackle there for about a second.
    public class NagashiDischarge : MonoBehaviour
    {
        /// <summary>
        /// Counts and timings for the effect: ten outward bolts, eight floor forks, and floor
        /// crackle every 0.035 seconds for one second.
        /// </summary>
        private const int outBolts = 10;
        private const int groundStrikes = 8;
        private const float crackleTime = 1f;
        private const float crackleInterval = 0.035f;
        private const float lift = 0.12f; // how far off the floor the bolts run, so they read coming off it instead of sinking into it

        private float radius;
        private Vector3 center;
        private Vector3 ground;
        private bool grounded;
        private float age;
        private float nextCrackle;
        private Light glow;

        private void Start()
        {
            var effect = GetComponent<EffectComponent>();
            // The radius comes from the effect's scale, which Pulse sets to the blast radius; 8 is
            // used if no effect data is present.
            radius = effect && effect.effectData != null ? effect.effectData.scale : 8f;
            center = transform.position;
            // Looks for a floor up to 8 units below; without one only the outward bolts are drawn
            // and Update does nothing.
            grounded = Physics.Raycast(center, Vector3.down, out var hit, 8f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            ground = grounded ? hit.point : center;

            // Sparks racing out across everything around him.
            for (int i = 0; i < outBolts; i++)
            {
                var dir = Random.onUnitSphere;
                // On the ground, downward directions are flattened to at most -0.15 in y before
                // normalizing, so bolts skim outward instead of diving into the floor.
                if (grounded) dir = new Vector3(dir.x, Mathf.Max(dir.y, -0.15f), dir.z).normalized;
                LightningBolt.Create(center + dir * 0.3f, center + dir * radius * Random.Range(0.35f, 0.6f), Random.Range(0.15f, 0.22f), 0.35f, false);
            }

            if (!grounded) return;

            // Forks off across the floor, branching a second time, with a light planted under him.
            for (int i = 0; i < groundStrikes; i++)
            {
                // The forks are spaced evenly with a little jitter: fork 2 of 8 lands between
                // about 76.5 and 103.5 degrees.
                float angle = (i + Random.Range(-0.3f, 0.3f)) * 360f / groundStrikes;
                var dir = Quaternion.Euler(0f, angle, 0f) * Vector3.forward;
                // A fork is drawn only when a floor is found under its end point; the branch then
                // turns up to 35 degrees off the same direction and runs 1.5 to 3 units further.
                if (Floor(ground + dir * radius * Random.Range(0.3f, 0.75f), out var near))
                {
                    LightningBolt.Create(center + Random.insideUnitSphere * 0.3f, near, Random.Range(0.13f, 0.18f), 0.4f, true);
                    if (Floor(near + Quaternion.Euler(0f, Random.Range(-35f, 35f), 0f) * dir * Random.Range(1.5f, 3f), out var far))
                        LightningBolt.Create(near + Vector3.up * lift, far + Vector3.up * lift, lift, 0.6f, true);
                }
            }

            // The light is a child of the effect object, so it is removed when the effect is.
            var lightObj = new GameObject("Light");
            lightObj.transform.SetParent(transform, false);
            lightObj.transform.position = ground + Vector3.up * 0.6f;
            glow = lightObj.AddComponent<Light>();
            glow.type = LightType.Point;
            glow.color = new Color(0.5f, 0.75f, 1f);
            glow.range = radius * 1.2f;
            glow.intensity = 1.5f;
            glow.shadows = LightShadows.None;
        }

        private void Update()
        {
            // Crackle runs only for grounded effects and stops once age reaches one second.
            if (!grounded || age >= crackleTime) return;
            age += Time.deltaTime;
            // t falls from 1 to 0 over the crackle time and scales the light's flicker.
            float t = 1f - age / crackleTime;
            if (glow) glow.intensity = Mathf.Max(0f, t) * Random.Range(1f, 2f);
            if (age < nextCrackle) return;
            nextCrackle = age + crackleInterval;

            // Crackling on the floor that thins out as it dies.
            for (int j = 0; j < 3; j++)
            {
                // Each of three tries goes ahead with chance sqrt(t): at age 0.75, t is 0.25, so
                // about half the tries draw.
                if (Random.value > Mathf.Sqrt(t)) continue;
                var around = Random.insideUnitCircle * radius * 0.9f;
                // Both ends of a crackle need a floor hit, so crackle never hangs in the air past
                // a ledge.
                if (!Floor(ground + new Vector3(around.x, 0f, around.y), out var a)) continue;
                var step = Random.insideUnitCircle.normalized * Random.Range(0.8f, 2f);
                if (Floor(a + new Vector3(step.x, 0f, step.y), out var b))
                    LightningBolt.Create(a + Vector3.up * lift, b + Vector3.up * lift, Random.Range(0.08f, lift), 0.22f, true);
            }
        }

        // The floor under a spot, or the spot itself if there is none.
        private static bool Floor(Vector3 around, out Vector3 point)
        {
            // Casts from 2.5 units above the spot down 6 units, so floors from 2.5 above to 3.5
            // below are found.
            bool hit = Physics.Raycast(around + Vector3.up * 2.5f, Vector3.down, out var info, 6f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            point = hit ? info.point : around;
            return hit;
        }
    }

    // Marks someone the pulse stunned, with the time until it may stun them again.
    public class NagashiStunLock : MonoBehaviour
    {
        /// <summary>
        /// Time.time before which Disable will not stun this target again.
        /// </summary>
        public float until;
    }
}
