// Stand-in for the game's content loading (RoR2.ContentManagement): content packs, their providers, and the host's load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.ExpansionManagement;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class ProgressArgs
    {
        public float progress { get; private set; }
        public void ReportProgress(float progress) => this.progress = progress;
    }
    public class LoadStaticContentAsyncArgs : ProgressArgs { }
    public class GetContentPackAsyncArgs : ProgressArgs { public ContentPack output = new ContentPack(); }
    public class FinalizeAsyncArgs : ProgressArgs { }

    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> assets = new List<T>();
        public void Add(T newAsset) => assets.Add(newAsset);
        public void CopyFrom(NamedAssetCollection<T> other) { assets.Clear(); assets.AddRange(other.assets); }
        public IEnumerator<T> GetEnumerator() => assets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => assets.GetEnumerator();
    }

    public class ContentPack
    {
        public string identifier;
        public NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>(), masterPrefabs = new NamedAssetCollection<GameObject>(),
            projectilePrefabs = new NamedAssetCollection<GameObject>(), networkedObjectPrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public NamedAssetCollection<ItemDef> itemDefs = new NamedAssetCollection<ItemDef>();
        public NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();
        public NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
        public NamedAssetCollection<ExpansionDef> expansionDefs = new NamedAssetCollection<ExpansionDef>();
        public NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.bodyPrefabs.CopyFrom(src.bodyPrefabs); dest.masterPrefabs.CopyFrom(src.masterPrefabs);
            dest.projectilePrefabs.CopyFrom(src.projectilePrefabs); dest.networkedObjectPrefabs.CopyFrom(src.networkedObjectPrefabs);
            dest.effectDefs.CopyFrom(src.effectDefs); dest.buffDefs.CopyFrom(src.buffDefs); dest.itemDefs.CopyFrom(src.itemDefs);
            dest.survivorDefs.CopyFrom(src.survivorDefs); dest.skillDefs.CopyFrom(src.skillDefs); dest.skillFamilies.CopyFrom(src.skillFamilies);
            dest.networkSoundEventDefs.CopyFrom(src.networkSoundEventDefs); dest.unlockableDefs.CopyFrom(src.unlockableDefs);
            dest.expansionDefs.CopyFrom(src.expansionDefs); dest.entityStateTypes.CopyFrom(src.entityStateTypes);
        }
    }

    public static class ContentManager
    {
        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;
        private static readonly List<ContentPack> packs = new List<ContentPack>();
        /// <summary>
        /// Only these two of the game's bodies join the body catalog in this stub, whereas the
        /// game's body catalog holds every body from its own content packs as well.
        /// </summary>
        private static readonly string[] gameBodies = { "CommandoBody", "BrotherHurtBody" };
        public static IReadOnlyList<ContentPack> allLoadedContentPacks => packs;

        // The host's entry: collects the providers, runs them to the end, fills the catalogs, then finds the achievements.
        public static void LoadContent()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(p => providers.Add(p));
            packs.Clear();
            // In this stub each loading phase runs to its end, provider after provider, within
            // this one call, and the progress reported to the args is never read; the game instead
            // runs loading as a coroutine spread over frames and shows that progress.
            foreach (var p in providers) Run(p.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            foreach (var p in providers)
            {
                var args = new GetContentPackAsyncArgs();
                Run(p.GenerateContentPackAsync(args));
                if (args.output.identifier == null) args.output.identifier = p.identifier;
                packs.Add(args.output);
            }
            foreach (var p in providers) Run(p.FinalizeAsync(new FinalizeAsyncArgs()));

            // The game's own bodies (those its callers name) stand in the catalog beside the mods'.
            BodyCatalog.SetBodyPrefabs(All(c => c.bodyPrefabs).Concat(gameBodies.Select(n => LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/" + n))).ToArray());
            MasterCatalog.SetMasterPrefabs(All(c => c.masterPrefabs));
            SurvivorCatalog.SetSurvivorDefs(All(c => c.survivorDefs));
            BuffCatalog.SetBuffDefs(All(c => c.buffDefs));
            ItemCatalog.SetItemDefs(All(c => c.itemDefs));
            SkillCatalog.SetSkillDefs(All(c => c.skillDefs));
            SkillCatalog.SetSkillFamilies(All(c => c.skillFamilies));
            EffectCatalog.SetEffectDefs(All(c => c.effectDefs));
            NetworkSoundEventCatalog.SetNetworkSoundEvents(All(c => c.networkSoundEventDefs));
            UnlockableCatalog.SetUnlockableDefs(All(c => c.unlockableDefs));
            EntityStateCatalog.SetStateTypes(All(c => c.entityStateTypes));
            AchievementManager.CollectAchievementDefs();
        }

        private static T[] All<T>(Func<ContentPack, NamedAssetCollection<T>> pick) => packs.SelectMany(c => pick(c)).ToArray();

        private static void Run(IEnumerator e)
        {
            // Nested enumerators are stepped through in place, but any other yielded value, such
            // as an asynchronous load, is passed over without waiting; a Unity coroutine would
            // wait for it.
            if (e == null) return;
            while (e.MoveNext()) if (e.Current is IEnumerator inner) Run(inner);
        }
    }
}
