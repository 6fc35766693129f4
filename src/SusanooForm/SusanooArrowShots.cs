/*
 * Simulates arrows as damage sweeps that move over time instead of striking at once. Each physics
 * tick, every shot moves speed times the fixed step along its ray and fires a BulletAttack over
 * only that new segment. A set of struck health components for each shot lets a target take damage
 * from that shot once at most, across all its segments. Of attaches one component per body the
 * first time it is asked.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    public class SusanooArrowShots : MonoBehaviour
    {
        public static SusanooArrowShots Of(CharacterBody body)
        {
            SusanooArrowShots shots = body.GetComponent<SusanooArrowShots>();
            return shots ? shots : body.gameObject.AddComponent<SusanooArrowShots>();
        }

        /// <summary>
        /// Shots still in flight; a shot is removed once it reaches its reach distance.
        /// </summary>
        private readonly List<Shot> shots = new List<Shot>();

        private class Shot
        {
            public Vector3 origin;
            public Vector3 direction;
            public float reach;
            public float speed;
            public float travelled;

            public float damage;
            public float radius;
            public float force;
            public bool crit;
            public DamageTypeCombo type;

            /// <summary>
            /// Shared by every segment of this shot, so piercing does not hit the same health
            /// component twice.
            /// </summary>
            public readonly HashSet<HealthComponent> struck = new HashSet<HealthComponent>();
        }

        public void Loose(Vector3 origin, Vector3 direction, float reach, float speed, float damage, float radius, float force, bool crit, DamageTypeCombo type)
        {
            Shot shot = new Shot
            {
                origin = origin,
                direction = direction.normalized,
                reach = reach,
                speed = Mathf.Max(1f, speed),
                damage = damage,
                radius = radius,
                force = force,
                crit = crit,
                type = type,
            };

            // The first segment fires in the same tick; a shot whose reach is shorter than one
            // step's travel is never stored.
            if (!Advance(shot, Time.fixedDeltaTime))
                shots.Add(shot);
        }

        private void FixedUpdate()
        {
            // Iterates in reverse so that RemoveAt does not skip entries.
            for (int i = shots.Count - 1; i >= 0; i--)
            {
                if (Advance(shots[i], Time.fixedDeltaTime))
                    shots.RemoveAt(i);
            }
        }

        private bool Advance(Shot shot, float step)
        {
            // Segment end is capped at the reach; with speed 90 and a 0.02 s step, each tick
            // covers 1.8, so a 45 unit reach takes 25 ticks.
            float end = Mathf.Min(shot.reach, shot.travelled + shot.speed * step);
            float span = end - shot.travelled;
            // Segments shorter than 0.01 fire no bullet but still advance the shot.
            if (span > 0.01f)
            {
                var strike = new BulletAttack
                {
                    owner = gameObject,
                    weapon = gameObject,
                    origin = shot.origin + shot.direction * shot.travelled,
                    aimVector = shot.direction,
                    minSpread = 0f,
                    maxSpread = 0f,
                    bulletCount = 1,
                    maxDistance = span,
                    radius = shot.radius,
                    smartCollision = true,
                    stopperMask = LayerIndex.world.mask,
                    damage = shot.damage,
                    procCoefficient = 1f,
                    force = shot.force,
                    falloffModel = BulletAttack.FalloffModel.None,
                    damageType = shot.type,
                    isCrit = shot.crit,
                    hitEffectPrefab = SusanooContent.impactEffect,
                    tracerEffectPrefab = null,
                };
                // Copied into locals so the wrapper uses this shot's set and the bullet's original
                // callback.
                var struck = shot.struck;
                var hit = strike.hitCallback;
                strike.hitCallback = delegate (BulletAttack attack, ref BulletAttack.BulletHit hit2)
                {
                    HealthComponent victim = hit2.hitHurtBox ? hit2.hitHurtBox.healthComponent : null;
                    // A body this shot has already struck skips the original handler, so it takes
                    // no damage a second time.
                    if (victim && !struck.Add(victim))
                        return true;
                    return hit(attack, ref hit2);
                };
                strike.Fire();
            }

            shot.travelled = end;
            // The 0.001 tolerance ends the shot even when float rounding leaves it a hair short of
            // its reach.
            return end >= shot.reach - 0.001f;
        }
    }
}
