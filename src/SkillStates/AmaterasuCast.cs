/*
 * Casts Amaterasu in two states. On the client with authority, 0.25 s in, this state picks what
 * burns and hands it to AmaterasuIgnite, along with the time left and one crit roll. AmaterasuAim
 * first reads the enemy under the crosshair, or the wall point if there is none, then adds marked
 * enemies that are not already burning, nearest first, up to five targets in all. A HashSet shared
 * between the two steps keeps the crosshair target from being taken twice.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    // "Amaterasu". The Mangekyou awakens, the words are spoken, and the black fire takes
    // what the crosshair is on and every marked enemy in range and in sight; with nothing
    // aimed at, it takes the ground the sight line lands on.
    public class AmaterasuCast : BaseSkillState
    {
        private float duration;
        /// <summary>
        /// Set on the tick the targets are chosen, so a later tick in this state cannot pick
        /// targets and queue the ignite state again.
        /// </summary>
        private bool released;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = 0.45f;
            PlayAnimation("Gesture, Override", "Amaterasu", "ThrowBomb.playbackRate", 0.65f);
            SharinganEyes.Mangekyou(gameObject, 1.5f);        // the sharingan becomes what awakens.
            Util.PlaySound(SasukeSounds.amaterasuCast, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.Amaterasu, 1f, true);
            StartAimMode(duration + 0.5f);
            var eye = FindModelChild("EyePoint");
            // The flash is parented to the eye so it follows the head, and it is removed after 1
            // s. With no EyePoint child or no prefab, the cast goes on without it.
            if (eye && SasukeAssets.mangekyouFlashPrefab)
                Object.Destroy(Object.Instantiate(SasukeAssets.mangekyouFlashPrefab, eye.position, eye.rotation, eye), 1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the client with authority picks targets and changes state, once, 0.25 s into
            // the cast.
            if (!isAuthority || released || fixedAge < 0.25f) return;
            released = true;
            // The ignite state runs out the rest of the cast: at fixedAge 0.25 that is 0.45 − 0.25
            // = 0.2 s. A late tick at 0.44 would give 0.01, so it is floored at 0.05 s.
            var ignite = new AmaterasuIgnite
            {
                remaining = Mathf.Max(0.05f, duration - fixedAge),
                crit = RollCrit()
            };
            PickTargets(ignite);
            outer.SetNextState(ignite);
        }

        // what the crosshair is on, then every marked enemy in range and in sight; with
        // nothing aimed at, the fire takes the ground the spell's sight line lands on.
        private void PickTargets(AmaterasuIgnite ignite)
        {
            var aimRay = GetAimRay();
            var team = GetTeam();
            // Health components already taken. They are passed to MarkedInSight so the crosshair
            // target is not added again as a marked one.
            var hit = new HashSet<HealthComponent>();
            var hurtBox = AmaterasuAim.AtCrosshair(aimRay, team, healthComponent,
                                                   60f, out bool hitWorld, out var worldPoint);
            if (hurtBox)
            {
                ignite.targets.Add(HurtBoxReference.FromHurtBox(hurtBox));
                hit.Add(hurtBox.healthComponent);
            }
            else if (hitWorld)
            {
                // Ground fire happens only when no enemy was read and the ray met world geometry
                // within 60 m. Aiming at open sky gives neither, so only marked enemies burn.
                ignite.hasGround = true;
                ignite.groundPoint = worldPoint;
            }
            // A cone of 0 degrees turns the angle test off, so marked enemies behind the caster
            // count too, as long as nothing solid lies between.
            foreach (var other in AmaterasuAim.MarkedInSight(aimRay, team, 40f,
                                                             0f, skipBurning: true,
                                                             skip: hit))
            {
                // Five targets at most, the crosshair target included. With one under the
                // crosshair, the four nearest marked enemies join it; with none, the five nearest
                // are taken.
                if (ignite.targets.Count >= 5) break;
                ignite.targets.Add(HurtBoxReference.FromHurtBox(other.mainHurtBox));
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }

    // What the crosshair is on, for the hit and for the fire — one reading.
    internal static class AmaterasuAim
    {
        public static HurtBox AtCrosshair(Ray aim, TeamIndex team, HealthComponent self,
                                          float range, out bool hitWorld, out Vector3 worldPoint)
        {
            hitWorld = Physics.Raycast(aim, out var worldHit, range,
                                       LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            worldPoint = hitWorld ? worldHit.point : aim.GetPoint(range);
            // The sweep reaches half a metre past the wall, so an enemy standing against the
            // surface under the crosshair is still found; a wall at 20 m gives a 20.5 m sweep.
            float overReach = hitWorld ? worldHit.distance + 0.5f : range;
            var hits = Physics.SphereCastAll(aim, 1f, overReach,
                                             LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            // SphereCastAll returns hits in no set order, so they are sorted and the nearest valid
            // hurt box wins.
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var h in hits)
            {
                var candidate = h.collider ? h.collider.GetComponent<HurtBox>() : null;
                if (candidate && candidate.healthComponent && candidate.healthComponent.alive
                    && candidate.healthComponent != self
                    && FriendlyFireManager.ShouldDirectHitProceed(candidate.healthComponent, team))
                    return candidate;
            }
            // between entities (a point above a body, or the gaps of the sphere cast): the
            // enemy whose body the crosshair is closest to, in sight.
            return NearestToCrosshair(aim, team, self, range);
        }

        /// <summary>
        /// Returns the enemy within range, inside a 7 degree cone and with no world geometry in
        /// between, whose angle to the aim line is smallest. Returns null if there is none.
        /// </summary>
        private static HurtBox NearestToCrosshair(Ray aim, TeamIndex team,
                                                  HealthComponent self, float range)
        {
            HurtBox best = null;
            float cone = Mathf.Cos(Mathf.Deg2Rad * 7f);
            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || !body.healthComponent || !body.healthComponent.alive
                    || body.healthComponent == self || !body.mainHurtBox || !body.teamComponent
                    || !TeamManager.IsTeamEnemy(team, body.teamComponent.teamIndex)) continue;
                var to = body.mainHurtBox.transform.position - aim.origin;
                if (to.sqrMagnitude > range * range) continue;
                float dot = Vector3.Dot(to.normalized, aim.direction.normalized);
                if (dot < cone) continue;
                if (Physics.Linecast(aim.origin, body.mainHurtBox.transform.position,
                                     LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                // Raising the bar to this dot means a later body must lie closer to the line to
                // replace it: bodies at 5°, 3° and 6° end with the 3° one.
                cone = dot;
                best = body.mainHurtBox;
            }
            return best;
        }

        public static System.Collections.Generic.List<CharacterBody> MarkedInSight(
            Ray aim, TeamIndex team, float range, float coneDegrees, bool skipBurning,
            System.Collections.Generic.ICollection<HealthComponent> skip)
        {
            var found = new System.Collections.Generic.List<CharacterBody>();
            // Zero or fewer degrees stores −2, which the check below treats as no angle limit,
            // since a dot product never falls under −1.
            float cone = coneDegrees > 0f ? Mathf.Cos(Mathf.Deg2Rad * coneDegrees) : -2f;
            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || !TakaKizuna.Marked(body) || !body.healthComponent || !body.healthComponent.alive
                    || !body.mainHurtBox) continue;
                if (skipBurning && body.HasBuff(SasukeBuffs.amaterasuBuff)) continue;
                if (skip != null && skip.Contains(body.healthComponent)) continue;
                if (!body.teamComponent || !TeamManager.IsTeamEnemy(team, body.teamComponent.teamIndex)) continue;
                var to = body.corePosition - aim.origin;
                if (to.sqrMagnitude > range * range) continue;
                if (cone > -1f && Vector3.Dot(to.normalized, aim.direction.normalized) < cone) continue;
                if (Physics.Linecast(aim.origin, body.corePosition,
                                     LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                found.Add(body);
            }
            // Squared distance gives the same order as distance, so a caller that caps the count
            // keeps the nearest.
            found.Sort((a, b) => (a.corePosition - aim.origin).sqrMagnitude
                                     .CompareTo((b.corePosition - aim.origin).sqrMagnitude));
            return found;
        }
    }
}
