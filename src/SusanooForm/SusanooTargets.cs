using System.Collections.Generic;
using System.Linq;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    // Who the skills see: the enemies the searches find, one hurt box per body.
    internal static class SusanooTargets
    {
        // every living enemy of the body inside the distance, any direction — aimed or not.
        public static List<HurtBox> Enemies(CharacterBody body, Vector3 center, float distance)
        {
            // A 180° angle with no line-of-sight filter finds enemies in every direction, even
            // through walls, so searchDirection has no effect. A body without a team counts as
            // Player.
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player),
                filterByLoS = false,
                searchOrigin = center,
                searchDirection = Vector3.forward,
                sortMode = BullseyeSearch.SortMode.Distance,
                maxDistanceFilter = distance,
                maxAngleFilter = 180f
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(body.gameObject);
            // Results are sorted by distance, so Grab's fallback gets the nearest enemy.
            return Unique(search.GetResults());
        }

        // those boxes without repeating a body: a body with more than one in the sphere must
        // not be hit twice.
        private static List<HurtBox> Unique(IEnumerable<HurtBox> hurtBoxes)
        {
            var unique = new List<HurtBox>();
            var seen = new HashSet<HealthComponent>();
            foreach (var hurtBox in hurtBoxes)
            {
                // Dead or bodiless entries are dropped, so callers can read healthComponent.body
                // without a check.
                var health = hurtBox ? hurtBox.healthComponent : null;
                if (!health || !health.alive || !health.body) continue;
                // The first box of each body is kept, so the input order decides which box stands
                // for it.
                if (seen.Add(health)) unique.Add(hurtBox);
            }
            return unique;
        }

        // the enemy the hand catches: what the aim points at, in line of sight; failing that,
        // the nearest enemy in the grab's reach.
        public static HurtBox Grab(CharacterBody body, Ray aim, float range, float angle)
        {
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = range + 4f,
                maxAngleFilter = angle
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(body.gameObject);
            var aimed = Unique(search.GetResults()).FirstOrDefault();
            if (aimed) return aimed;
            // The fallback measures from the body's core and ignores aim and sight.
            return Enemies(body, body.corePosition, range).FirstOrDefault();
        }

        // the most and the best: what the crosshair is on, then everything that burns or is
        // marked, nearest first, then the rest of what is in sight.
        public static List<HurtBox> Volley(CharacterBody body, Ray aim, float range, int most)
        {
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = range,
                maxAngleFilter = 70f
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(body.gameObject);
            var inSight = Unique(search.GetResults());

            var chosen = new List<HurtBox>();
            // what the crosshair is on always goes up.
            var aimed = inSight.FirstOrDefault(hurtBox => Vector3.Angle(aim.direction, hurtBox.healthComponent.body.corePosition - aim.origin) < 8f);
            if (aimed) chosen.Add(aimed);
            // Burning and marked enemies are ranked by distance from the body, not from the aim
            // origin.
            foreach (var hurtBox in inSight.OrderBy(hurtBox => (hurtBox.healthComponent.body.corePosition - body.corePosition).sqrMagnitude))
            {
                if (chosen.Count >= most) break;
                var enemy = hurtBox.healthComponent.body;
                if (chosen.Contains(hurtBox)) continue;
                if (SusanooContent.BurningWithHis(body.gameObject, enemy) || enemy.HasBuff(SasukeBuffs.sharinganMarkBuff))
                    chosen.Add(hurtBox);
            }
            // Free slots are filled in angle order, nearest the crosshair first.
            foreach (var hurtBox in inSight)
            {
                if (chosen.Count >= most) break;
                if (!chosen.Contains(hurtBox)) chosen.Add(hurtBox);
            }
            return chosen;
        }
    }
}
