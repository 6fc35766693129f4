/*
 * Computes a lunge displacement toward an enemy. A line-of-sight bullseye search along the aim
 * ray, sorted by angle, picks the first hurt box found. The result points from the body's core
 * toward that hurt box and is shortened by the stop gap and capped at max.
 */
using System.Linq;
using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    internal static class AirFollow
    {
        /// <summary>
        /// Lunges toward the best enemy in the aim ray within <paramref name="range"/>m and
        /// <paramref name="angle"/>°, stopping <paramref name="stop"/>m short; zero when there
        /// is none.
        /// </summary>
        public static Vector3 Lunge(CharacterBody body, Ray aim, TeamIndex team,
                                    float range, float angle, float stop, float max)
        {
            if (!body) return Vector3.zero;
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = range,
                maxAngleFilter = angle
            };
            search.RefreshCandidates();
            // Drops the caster itself from the candidates.
            search.FilterOutGameObject(body.gameObject);
            var hurtbox = search.GetResults().FirstOrDefault();
            if (!hurtbox) return Vector3.zero;
            var toward = hurtbox.transform.position - body.corePosition;
            var gap = toward.magnitude;
            if (gap < 0.01f) return Vector3.zero;
            // Normalizes the offset, then scales it by gap minus stop clamped to [0, max]: gap 10,
            // stop 2, max 6 gives length 6; gap 1.5, stop 2 gives zero.
            return toward / gap * Mathf.Clamp(gap - stop, 0f, max);
        }
    }
}
