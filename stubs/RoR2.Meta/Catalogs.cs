// Stand-in for the game (RoR2): the catalogs filled from the loaded content packs, and the indices they give.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum ItemIndex { None = -1 }
    public enum EffectIndex { Invalid = -1 }
    public enum SurvivorIndex { None = -1 }
    public enum UnlockableIndex { None = -1 }
    public enum NetworkSoundEventIndex { Invalid = -1 }

    public static class BodyCatalog
    {
        private static GameObject[] bodies = Array.Empty<GameObject>();
        internal static void SetBodyPrefabs(GameObject[] prefabs)
        {
            bodies = prefabs;
            for (int i = 0; i < prefabs.Length; i++) { var b = prefabs[i].GetComponent<CharacterBody>(); if (b) b.bodyIndex = (BodyIndex)i; }
        }
        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)Array.FindIndex(bodies, g => g.name == bodyName);
        public static BodyIndex FindBodyIndex(GameObject bodyObject) => FindBodyIndex(bodyObject ? bodyObject.GetComponent<CharacterBody>() : null);
        public static BodyIndex FindBodyIndex(CharacterBody body) => body ? body.bodyIndex : BodyIndex.None;
        public static GameObject GetBodyPrefab(BodyIndex bodyIndex) => (int)bodyIndex >= 0 && (int)bodyIndex < bodies.Length ? bodies[(int)bodyIndex] : null;
        public static GameObject FindBodyPrefab(string bodyName) => GetBodyPrefab(FindBodyIndex(bodyName));
        public static string GetBodyName(BodyIndex bodyIndex) { var g = GetBodyPrefab(bodyIndex); return g ? g.name : null; }
    }

    public static class MasterCatalog
    {
        private static GameObject[] masters = Array.Empty<GameObject>();
        internal static void SetMasterPrefabs(GameObject[] prefabs) => masters = prefabs;
    }

    public static class SurvivorCatalog
    {
        private static SurvivorDef[] survivors = Array.Empty<SurvivorDef>();
        internal static void SetSurvivorDefs(SurvivorDef[] defs) { survivors = defs; for (int i = 0; i < defs.Length; i++) defs[i].survivorIndex = (SurvivorIndex)i; }
        public static SurvivorDef FindSurvivorDefFromBody(GameObject body) => Array.Find(survivors, d => d.bodyPrefab && body && d.bodyPrefab.name == body.name.Replace("(Clone)", ""));
    }

    public static class BuffCatalog
    {
        public static BuffDef[] buffDefs { get; private set; } = Array.Empty<BuffDef>();
        internal static void SetBuffDefs(BuffDef[] defs) { buffDefs = defs; for (int i = 0; i < defs.Length; i++) defs[i].buffIndex = (BuffIndex)i; }
        public static BuffDef GetBuffDef(BuffIndex buffIndex) => (int)buffIndex >= 0 && (int)buffIndex < buffDefs.Length ? buffDefs[(int)buffIndex] : null;
        public static BuffIndex FindBuffIndex(string buffName) => (BuffIndex)Array.FindIndex(buffDefs, d => d.name == buffName);
    }

    public static class ItemCatalog
    {
        private static ItemDef[] items = Array.Empty<ItemDef>();
        internal static void SetItemDefs(ItemDef[] defs) { items = defs; for (int i = 0; i < defs.Length; i++) defs[i].itemIndex = (ItemIndex)i; }
    }

    // An effect prefab registered so it can be spawned by index.
    public class EffectDef
    {
        public GameObject prefab;
        public EffectIndex index = EffectIndex.Invalid;
        public EffectDef() { }
        public EffectDef(GameObject effectPrefab) { prefab = effectPrefab; }
    }

    public static class EffectCatalog
    {
        private static EffectDef[] defs = Array.Empty<EffectDef>();
        internal static void SetEffectDefs(EffectDef[] effectDefs) { defs = effectDefs; for (int i = 0; i < defs.Length; i++) defs[i].index = (EffectIndex)i; }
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
    }

    public static class UnlockableCatalog
    {
        private static UnlockableDef[] defs = Array.Empty<UnlockableDef>();
        internal static void SetUnlockableDefs(UnlockableDef[] unlockableDefs) { defs = unlockableDefs; for (int i = 0; i < defs.Length; i++) defs[i].index = (UnlockableIndex)i; }
        public static UnlockableDef GetUnlockableDef(string name) => Array.Find(defs, d => d.cachedName == name);
    }
}
