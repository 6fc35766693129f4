// Stand-in for the game (RoR2, RoR2.Achievements): achievements found by their attribute, tracked per local user, with server-side trackers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2.Achievements;

namespace RoR2
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier, unlockableRewardIdentifier, prerequisiteAchievementIdentifier;
        public readonly uint lunarCoinReward;
        public readonly Type serverTrackerType;
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, uint lunarCoinReward, Type serverTrackerType = null)
        {
            this.identifier = identifier; this.unlockableRewardIdentifier = unlockableRewardIdentifier;
            this.prerequisiteAchievementIdentifier = prerequisiteAchievementIdentifier; this.lunarCoinReward = lunarCoinReward;
            this.serverTrackerType = serverTrackerType;
        }
    }

    public class AchievementDef
    {
        public string identifier, unlockableRewardIdentifier, prerequisiteAchievementIdentifier, nameToken, descriptionToken;
        public uint lunarCoinReward;
        public Type type, serverTrackerType;
        public int index;
    }

    public static class AchievementManager
    {
        private static readonly List<AchievementDef> defs = new List<AchievementDef>();
        private static readonly Dictionary<LocalUser, UserAchievementManager> managers = new Dictionary<LocalUser, UserAchievementManager>();
        public static IReadOnlyList<AchievementDef> allAchievementDefs => defs;

        // Finds every BaseAchievement with [RegisterAchievement] in the loaded assemblies, then (re)installs them for the local user.
        public static void CollectAchievementDefs()
        {
            foreach (var m in managers.Values) m.Clear();
            managers.Clear();
            defs.Clear();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    if (t.IsAbstract || !typeof(BaseAchievement).IsAssignableFrom(t)) continue;
                    var a = t.GetCustomAttribute<RegisterAchievementAttribute>();
                    if (a == null) continue;
                    var token = "ACHIEVEMENT_" + a.identifier.ToUpperInvariant();
                    defs.Add(new AchievementDef
                    {
                        identifier = a.identifier, unlockableRewardIdentifier = a.unlockableRewardIdentifier,
                        prerequisiteAchievementIdentifier = a.prerequisiteAchievementIdentifier, lunarCoinReward = a.lunarCoinReward,
                        type = t, serverTrackerType = a.serverTrackerType, nameToken = token + "_NAME", descriptionToken = token + "_DESCRIPTION",
                        index = defs.Count
                    });
                }
            }
            // Only the first local user gets a manager here, where the game keeps one for each
            // signed-in local user.
            GetUserAchievementManager(LocalUserManager.GetFirstLocalUser());
        }

        public static UserAchievementManager GetUserAchievementManager(LocalUser user)
        {
            if (!managers.TryGetValue(user, out var m)) { managers[user] = m = new UserAchievementManager(user); m.InstallAll(); }
            return m;
        }
    }

    // The achievements of one local user: installs those not yet earned, grants them with their unlockable.
    public class UserAchievementManager
    {
        public readonly LocalUser localUser;
        public UserProfile userProfile => localUser.userProfile;
        private readonly Dictionary<string, BaseAchievement> installed = new Dictionary<string, BaseAchievement>();

        public UserAchievementManager(LocalUser localUser) { this.localUser = localUser; }

        internal void InstallAll()
        {
            foreach (var def in AchievementManager.allAchievementDefs)
            {
                if (installed.ContainsKey(def.identifier) || userProfile.HasAchievement(def.identifier)) continue;
                if (def.prerequisiteAchievementIdentifier != null && !userProfile.HasAchievement(def.prerequisiteAchievementIdentifier)) continue;
                var a = (BaseAchievement)Activator.CreateInstance(def.type);
                a.owner = this; a.achievementDef = def;
                installed[def.identifier] = a;
                a.OnInstall();
            }
        }

        internal void Clear()
        {
            foreach (var a in installed.Values.ToList()) a.OnUninstall();
            installed.Clear();
        }

        public void GrantAchievement(AchievementDef def)
        {
            if (installed.TryGetValue(def.identifier, out var a)) { installed.Remove(def.identifier); a.OnUninstall(); }
            userProfile.AddAchievement(def.identifier, true);
            var unlockable = UnlockableCatalog.GetUnlockableDef(def.unlockableRewardIdentifier);
            if (unlockable) userProfile.GrantUnlockable(unlockable);
            InstallAll();
        }
    }
}

namespace RoR2.Achievements
{
    public abstract class BaseAchievement
    {
        public UserAchievementManager owner;
        public AchievementDef achievementDef;
        protected BodyIndex requiredBodyIndex = BodyIndex.None;
        protected bool meetsBodyRequirement { get; private set; }
        private BaseServerAchievement serverTracker;
        private bool granted;

        public LocalUser localUser => owner.localUser;

        public virtual void OnInstall()
        {
            requiredBodyIndex = LookUpRequiredBodyIndex();
            if (requiredBodyIndex == BodyIndex.None) return;
            localUser.onBodyChanged += HandleBodyChanged;
            HandleBodyChanged();
        }
        public virtual void OnUninstall()
        {
            if (serverTracker != null) SetServerTracked(false);
            if (requiredBodyIndex == BodyIndex.None) return;
            localUser.onBodyChanged -= HandleBodyChanged;
            if (meetsBodyRequirement) { meetsBodyRequirement = false; OnBodyRequirementBroken(); }
        }
        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;
        public virtual void OnBodyRequirementMet() { }
        public virtual void OnBodyRequirementBroken() { }

        private void HandleBodyChanged()
        {
            var b = localUser.cachedBody;
            bool meets = b && b.bodyIndex == requiredBodyIndex;
            if (meets == meetsBodyRequirement) return;
            meetsBodyRequirement = meets;
            if (meets) OnBodyRequirementMet(); else OnBodyRequirementBroken();
        }

        public void Grant()
        {
            if (granted) return;
            granted = true;
            owner.GrantAchievement(achievementDef);
        }

        // Runs the achievement's server tracker while on (this machine is the server).
        protected void SetServerTracked(bool shouldTrack)
        {
            if (shouldTrack == (serverTracker != null) || achievementDef.serverTrackerType == null) return;
            if (shouldTrack)
            {
                serverTracker = (BaseServerAchievement)Activator.CreateInstance(achievementDef.serverTrackerType, true);
                serverTracker.achievement = this;
                serverTracker.OnInstall();
            }
            else
            {
                var t = serverTracker; serverTracker = null;
                t.OnUninstall();
            }
        }
    }

    public abstract class BaseServerAchievement
    {
        internal BaseAchievement achievement;
        public NetworkUser networkUser => achievement.localUser.currentNetworkUser;
        public virtual void OnInstall() { }
        public virtual void OnUninstall() { }
        protected void Grant() => achievement.Grant();
    }
}
