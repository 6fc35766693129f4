// Stand-in for the game (RoR2): the catalogs filled from the loaded content packs, and the indices they give.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum EffectIndex { Invalid = -1 }
    public enum SurvivorIndex { None = -1 }
    public enum SkinIndex { None = -1 }
    public enum UnlockableIndex { None = -1 }
    public enum NetworkSoundEventIndex { Invalid = -1 }

    public static class BodyCatalog
    {
        private static GameObject[] bodies = Array.Empty<GameObject>();
        public static int bodyCount => bodies.Length;
        public static IEnumerable<GameObject> allBodyPrefabs => bodies;
        internal static void SetBodyPrefabs(GameObject[] prefabs)
        {
            bodies = prefabs;
            for (int i = 0; i < prefabs.Length; i++) { var b = prefabs[i].GetComponent<CharacterBody>(); if (b) b.bodyIndex = (BodyIndex)i; }
        }
        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)Array.FindIndex(bodies, g => g.name == bodyName);
        public static BodyIndex FindBodyIndexCaseInsensitive(string bodyName) => (BodyIndex)Array.FindIndex(bodies, g => string.Equals(g.name, bodyName, StringComparison.OrdinalIgnoreCase));
        public static BodyIndex FindBodyIndex(GameObject bodyObject) => FindBodyIndex(bodyObject ? bodyObject.GetComponent<CharacterBody>() : null);
        public static BodyIndex FindBodyIndex(CharacterBody body) => body ? body.bodyIndex : BodyIndex.None;
        public static GameObject GetBodyPrefab(BodyIndex bodyIndex) => (int)bodyIndex >= 0 && (int)bodyIndex < bodies.Length ? bodies[(int)bodyIndex] : null;
        public static CharacterBody GetBodyPrefabBodyComponent(BodyIndex bodyIndex) { var g = GetBodyPrefab(bodyIndex); return g ? g.GetComponent<CharacterBody>() : null; }
        public static GameObject FindBodyPrefab(string bodyName) => GetBodyPrefab(FindBodyIndex(bodyName));
        public static GameObject FindBodyPrefab(CharacterBody body) => GetBodyPrefab(FindBodyIndex(body));
        public static string GetBodyName(BodyIndex bodyIndex) { var g = GetBodyPrefab(bodyIndex); return g ? g.name : null; }
    }

    public static class MasterCatalog
    {
        public enum MasterIndex { None = -1 }
        private static GameObject[] masters = Array.Empty<GameObject>();
        public static IEnumerable<GameObject> allMasters => masters;
        internal static void SetMasterPrefabs(GameObject[] prefabs) => masters = prefabs;
        public static MasterIndex FindMasterIndex(string masterName) => (MasterIndex)Array.FindIndex(masters, g => g.name == masterName);
        public static MasterIndex FindMasterIndex(GameObject masterObject) => masterObject ? FindMasterIndex(masterObject.name.Replace("(Clone)", "")) : MasterIndex.None;
        public static GameObject GetMasterPrefab(MasterIndex masterIndex) => (int)masterIndex >= 0 && (int)masterIndex < masters.Length ? masters[(int)masterIndex] : null;
        public static GameObject FindMasterPrefab(string masterName) => GetMasterPrefab(FindMasterIndex(masterName));
    }

    public static class SurvivorCatalog
    {
        private static SurvivorDef[] survivors = Array.Empty<SurvivorDef>();
        public static IEnumerable<SurvivorDef> allSurvivorDefs => survivors;
        public static int survivorCount => survivors.Length;
        internal static void SetSurvivorDefs(SurvivorDef[] defs) { survivors = defs; for (int i = 0; i < defs.Length; i++) defs[i].survivorIndex = (SurvivorIndex)i; }
        public static SurvivorDef GetSurvivorDef(SurvivorIndex survivorIndex) => (int)survivorIndex >= 0 && (int)survivorIndex < survivors.Length ? survivors[(int)survivorIndex] : null;
        public static SurvivorIndex FindSurvivorIndex(string survivorName) => (SurvivorIndex)Array.FindIndex(survivors, d => d.cachedName == survivorName);
        public static SurvivorDef FindSurvivorDef(string survivorName) => GetSurvivorDef(FindSurvivorIndex(survivorName));
        public static SurvivorDef FindSurvivorDefFromBody(GameObject body) => Array.Find(survivors, d => d.bodyPrefab && body && d.bodyPrefab.name == body.name.Replace("(Clone)", ""));
        public static SurvivorIndex GetSurvivorIndexFromBodyIndex(BodyIndex bodyIndex) { var d = FindSurvivorDefFromBody(BodyCatalog.GetBodyPrefab(bodyIndex)); return d ? d.survivorIndex : SurvivorIndex.None; }
    }

    public static class BuffCatalog
    {
        public static BuffDef[] buffDefs { get; private set; } = Array.Empty<BuffDef>();
        public static int buffCount => buffDefs.Length;
        internal static void SetBuffDefs(BuffDef[] defs) { buffDefs = defs; for (int i = 0; i < defs.Length; i++) defs[i].buffIndex = (BuffIndex)i; }
        public static BuffDef GetBuffDef(BuffIndex buffIndex) => (int)buffIndex >= 0 && (int)buffIndex < buffDefs.Length ? buffDefs[(int)buffIndex] : null;
        public static BuffIndex FindBuffIndex(string buffName) => (BuffIndex)Array.FindIndex(buffDefs, d => d.name == buffName);
    }

    public static class ItemCatalog
    {
        private static ItemDef[] items = Array.Empty<ItemDef>();
        public static int itemCount => items.Length;
        public static IEnumerable<ItemDef> allItemDefs => items;
        internal static void SetItemDefs(ItemDef[] defs) { items = defs; for (int i = 0; i < defs.Length; i++) defs[i].itemIndex = (ItemIndex)i; }
        public static ItemDef GetItemDef(ItemIndex itemIndex) => (int)itemIndex >= 0 && (int)itemIndex < items.Length ? items[(int)itemIndex] : null;
        public static ItemIndex FindItemIndex(string itemName) => (ItemIndex)Array.FindIndex(items, d => d.name == itemName);
    }

    // An effect prefab registered so it can be spawned by index.
    public class EffectDef
    {
        public GameObject prefab;
        public EffectIndex index = EffectIndex.Invalid;
        public EffectDef() { }
        public EffectDef(GameObject effectPrefab) { prefab = effectPrefab; }
        public string prefabName => prefab ? prefab.name : null;
    }

    public static class EffectCatalog
    {
        private static EffectDef[] defs = Array.Empty<EffectDef>();
        public static int effectCount => defs.Length;
        internal static void SetEffectDefs(EffectDef[] effectDefs) { defs = effectDefs; for (int i = 0; i < defs.Length; i++) defs[i].index = (EffectIndex)i; }
        public static EffectDef GetEffectDef(EffectIndex effectIndex) => (int)effectIndex >= 0 && (int)effectIndex < defs.Length ? defs[(int)effectIndex] : null;
        public static EffectIndex FindEffectIndexFromPrefab(GameObject effectPrefab) => effectPrefab ? (EffectIndex)Array.FindIndex(defs, d => d.prefab == effectPrefab) : EffectIndex.Invalid;
    }

    // A sound event the server can play for every peer, by index.
    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
        public NetworkSoundEventIndex index = NetworkSoundEventIndex.Invalid;
        public uint akId;
    }

    public static class NetworkSoundEventCatalog
    {
        private static NetworkSoundEventDef[] defs = Array.Empty<NetworkSoundEventDef>();
        internal static void SetNetworkSoundEvents(NetworkSoundEventDef[] soundDefs)
        {
            defs = soundDefs;
            for (int i = 0; i < defs.Length; i++) { defs[i].index = (NetworkSoundEventIndex)i; defs[i].akId = AkSoundEngine.GetIDFromString(defs[i].eventName); }
        }
        public static NetworkSoundEventIndex FindNetworkSoundEventIndex(string eventName) => (NetworkSoundEventIndex)Array.FindIndex(defs, d => d.eventName == eventName);
        public static NetworkSoundEventDef GetNetworkSoundEventDef(NetworkSoundEventIndex index) => (int)index >= 0 && (int)index < defs.Length ? defs[(int)index] : null;
        public static string GetEventNameFromNetworkIndex(NetworkSoundEventIndex index) => GetNetworkSoundEventDef(index)?.eventName;
        public static uint GetAkIdFromNetworkSoundIndex(NetworkSoundEventIndex index) => GetNetworkSoundEventDef(index)?.akId ?? 0u;
    }

    public static class UnlockableCatalog
    {
        private static UnlockableDef[] defs = Array.Empty<UnlockableDef>();
        public static int unlockableCount => defs.Length;
        public static IEnumerable<UnlockableDef> allUnlockables => defs;
        internal static void SetUnlockableDefs(UnlockableDef[] unlockableDefs) { defs = unlockableDefs; for (int i = 0; i < defs.Length; i++) defs[i].index = (UnlockableIndex)i; }
        public static UnlockableDef GetUnlockableDef(string name) => Array.Find(defs, d => d.cachedName == name);
        public static UnlockableDef GetUnlockableDef(UnlockableIndex index) => (int)index >= 0 && (int)index < defs.Length ? defs[(int)index] : null;
    }
}
