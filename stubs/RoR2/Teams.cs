// Stand-in for the game (RoR2): teams (TeamIndex, TeamComponent, TeamMask, TeamManager, FriendlyFireManager).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral = 0, Player = 1, Monster = 2, Lunar = 3, Void = 4, Count = 5 }

    public partial class TeamComponent : NetworkBehaviour
    {
        [SerializeField] private TeamIndex _teamIndex = TeamIndex.None;
        /// <summary>
        /// Setting the team only stores it here; the game's setter also moves the component between
        /// its per-team member lists.
        /// </summary>
        public TeamIndex teamIndex { get => _teamIndex; set => _teamIndex = value; }
        public static TeamIndex GetObjectTeam(GameObject go) { var t = go ? go.GetComponent<TeamComponent>() : null; return t ? t.teamIndex : TeamIndex.None; }
    }

    public struct TeamMask
    {
        public byte a;
        public static readonly TeamMask none = default;
        public static TeamMask all => new TeamMask { a = 0x1F };
        public static TeamMask allButNeutral => new TeamMask { a = 0x1E };
        public bool HasTeam(TeamIndex t) => t >= 0 && t < TeamIndex.Count && (a & (1 << (int)t)) != 0;
        public void RemoveTeam(TeamIndex t) { if (t >= 0 && t < TeamIndex.Count) a &= (byte)~(1 << (int)t); }
        public static TeamMask GetEnemyTeams(TeamIndex t) { var m = allButNeutral; m.RemoveTeam(t); return m; }
    }

    public class TeamManager : MonoBehaviour
    {
        public static bool IsTeamEnemy(TeamIndex a, TeamIndex b) => a != b || a == TeamIndex.None;
    }

    public static class FriendlyFireManager
    {
        public enum FriendlyFireMode { Off, FreeForAll, FriendlyFire }
        public static FriendlyFireMode friendlyFireMode = FriendlyFireMode.Off;
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex)
        {
            var t = victim ? victim.GetComponent<TeamComponent>() : null;
            return !t || friendlyFireMode != FriendlyFireMode.Off || TeamManager.IsTeamEnemy(t.teamIndex, attackerTeamIndex);
        }
        public static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex) => ShouldDirectHitProceed(victim, attackerTeamIndex);
    }
}
