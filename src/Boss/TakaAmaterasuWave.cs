/*
 * Spawns a server-side object that moves a flame front at 22 units a second from a start point on
 * the ground along a flat direction. Each FixedUpdate it finds the ground under the new front,
 * hits and burns bodies in the strip between the previous front and the new one, and drops a flame
 * effect every 3 units. The same struck set goes to every hit call across the wave's life. The
 * wave destroys itself when the owner is gone, after 40 units, or when the ground height jumps
 * more than 3 units between steps.
 */
using HG;
using On;
using RoR2;
using SasukeMangekyouMod.Modules;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // The rival's black Amaterasu flame running along the ground: it follows the slope, strikes
    // and burns whoever stands in its path, throws them forward and up, and leaves flames behind.
    internal class TakaAmaterasuWave : MonoBehaviour
    {
        CharacterBody owner;
        Vector3 from, way;
        /// <summary>
        /// Kept for the whole wave and passed to each hit call.
        /// </summary>
        readonly HashSet<HealthComponent> struck = new();
        Vector3 last;
        /// <summary>
        /// run is the distance travelled so far. nextFlame starts at zero, so the first tick drops
        /// a flame.
        /// </summary>
        float run, nextFlame;
        internal static void Launch(CharacterBody owner, Vector3 from, Vector3 way)
        {
            if (!NetworkServer.active || !owner) return;
            way = BossStrike.Flat(way);
            var g = new GameObject("TakaBossAmaterasuWave");
            var wave = g.AddComponent<TakaAmaterasuWave>();
            wave.owner = owner;
            wave.from = BossStrike.Ground(from, 4f, 10f);
            // A direction that is nearly zero after flattening falls back to world forward.
            wave.way = way.sqrMagnitude > 0.01f ? way.normalized : Vector3.forward;
            wave.last = wave.from;
            Util.PlaySound(SasukeSounds.amaterasuIgnite, owner.gameObject);
        }

        void FixedUpdate()
        {
            if (!owner) { Destroy(gameObject); return; }
            run += 22f * Time.fixedDeltaTime;
            var to = BossStrike.Ground(from + way * run, 5f, 10f);
            // At 22 units a second the 40 unit limit is reached in about 1.8 s. A sudden rise or
            // drop of more than 3 units ends the wave at a ledge or wall.
            if (run >= 40f || Mathf.Abs(to.y - last.y) > 3f) { Destroy(gameObject); return; }
            var oldLast = last;
            // The strip reaches from the previous front to the new one; the extra unit makes it
            // overlap the last step so no gap is left between steps.
            var len = BossStrike.Flat(to - oldLast).magnitude;
            var caught = new List<CharacterBody>();
            BossStrike.Hit(owner, body => {
                var hit = BossStrike.InStrip(oldLast, way, len + 1f, 2.5f, body, 3f);
                if (hit) caught.Add(body);
                return hit;
            }, 3f, body => way * 1200f + Vector3.up * 900f, DamageTypeCombo.Generic, 1f, struck);
            foreach (var body in caught) BossStrike.Burn(owner, body, 4f, 0.4f);
            last = to;
            if (run >= nextFlame)
            {
                nextFlame = run + 3f;
                if (SasukeAssets.amaterasuGroundEffect)
                    EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect,
                        new EffectData { origin = to, rotation = Quaternion.identity, scale = 4f }, true);
            }
        }
    }
}
