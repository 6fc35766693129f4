// Stand-in for the game (RoR2): the players of this one machine (local user, network user, profile) and the player's master controller.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    // What a player has earned: achievements and unlockables.
    public class UserProfile
    {
        public readonly List<string> achievementsList = new List<string>();
        public readonly List<string> unlockables = new List<string>();
        public event Action<UserProfile, UnlockableDef> onUnlockableGranted;
        public bool HasAchievement(string achievementName) => achievementsList.Contains(achievementName);
        public void AddAchievement(string achievementName, bool isExternal) { if (!HasAchievement(achievementName)) achievementsList.Add(achievementName); }
        public bool HasUnlockable(UnlockableDef unlockableDef) => unlockableDef && unlockables.Contains(unlockableDef.cachedName);
        public bool HasUnlockable(string unlockableName) => unlockables.Contains(unlockableName);
        public void GrantUnlockable(UnlockableDef unlockableDef)
        {
            if (!unlockableDef || HasUnlockable(unlockableDef)) return;
            unlockables.Add(unlockableDef.cachedName);
            onUnlockableGranted?.Invoke(this, unlockableDef);
        }
    }

    public class NetworkUser : NetworkBehaviour
    {
        private static readonly List<NetworkUser> instances = new List<NetworkUser>();
        public LocalUser localUser;
        public bool isLocalPlayer => localUser != null;
        public PlayerCharacterMasterController masterController
        {
            get { foreach (var p in PlayerCharacterMasterController.instances) if (p && p.networkUser == this) return p; return null; }
        }
        public CharacterMaster master { get { var c = masterController; return c ? c.master : null; } }
        public CharacterBody GetCurrentBody() { var m = master; return m ? m.GetBody() : null; }
        private void OnEnable() => instances.Add(this);
        private void OnDisable() => instances.Remove(this);
    }

    public class LocalUser
    {
        public UserProfile userProfile = new UserProfile();
        private NetworkUser networkUser;
        public CharacterBody cachedBody { get; private set; }
        public event Action onBodyChanged;
        public event Action<NetworkUser> onNetworkUserFound;

        // The player's network user (made again when the world was cleared).
        public NetworkUser currentNetworkUser
        {
            // Unlike the game, where this stays null until a network user is linked to the local
            // user, this stub makes a new NetworkUser object whenever none is held and raises
            // onNetworkUserFound.
            get
            {
                if (!networkUser)
                {
                    var go = new GameObject("NetworkUser");
                    networkUser = go.AddComponent<NetworkUser>();
                    networkUser.localUser = this;
                    onNetworkUserFound?.Invoke(networkUser);
                }
                return networkUser;
            }
        }
        public CharacterMaster cachedMaster => currentNetworkUser.master;

        internal void UpdateCachedBody(CharacterBody dying)
        {
            var body = currentNetworkUser.GetCurrentBody();
            if (body == dying) body = null;
            if (body == cachedBody) return;
            cachedBody = body;
            onBodyChanged?.Invoke();
        }
    }

    public static class LocalUserManager
    {
        private static readonly List<LocalUser> users = new List<LocalUser>();

        static LocalUserManager()
        {
            CharacterBody.onBodyStartGlobal += b => { foreach (var u in users) u.UpdateCachedBody(null); };
            CharacterBody.onBodyDestroyGlobal += b => { foreach (var u in users) u.UpdateCachedBody(b); };
        }

        // The one player of this machine, made on first use.
        public static LocalUser GetFirstLocalUser()
        {
            // The game gives null here when no local user is signed in, while this stub adds one
            // instead.
            if (users.Count == 0) users.Add(new LocalUser());
            return users[0];
        }
    }

    // Marks a master as a player's: links it to the player's network user.
    public class PlayerCharacterMasterController : MonoBehaviour
    {
        private static readonly List<PlayerCharacterMasterController> _instances = new List<PlayerCharacterMasterController>();
        public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = _instances.AsReadOnly();
        private NetworkUser _networkUser;
        public CharacterMaster master => GetComponent<CharacterMaster>();
        public NetworkUser networkUser { get => _networkUser; set => _networkUser = value; }

        private void Awake()
        {
            // The local player takes the first player master that has no user yet.
            if (_networkUser) return;
            var nu = LocalUserManager.GetFirstLocalUser().currentNetworkUser;
            if (!nu.masterController) _networkUser = nu;
        }
        private void OnEnable() => _instances.Add(this);
        private void OnDisable() => _instances.Remove(this);
    }
}
