/*
 * Collects the mod's bodies, masters, survivors, skills, items, states, buffs, effects, sounds and
 * unlockables into one static ContentPack. The ContentPacks provider hands a copy of that pack to
 * the game. The Add and CreateAndAdd helpers only append to the pack's lists, so they must run
 * before the game generates content packs. ContentPacks.Initialize must be called, or the game
 * never asks for the pack.
 */
using System;
using System.Collections;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace SasukeMangekyouMod.Modules
{
    // Everything the mod makes for the game, gathered into one content pack.
    public static class Content
    {
        /// <summary>
        /// This one pack is shared by every helper and by the provider below.
        /// </summary>
        internal static readonly ContentPack pack = new ContentPack();

        public static void AddCharacterBodyPrefab(GameObject bodyPrefab) => pack.bodyPrefabs.Add(bodyPrefab);
        internal static void AddMasterPrefab(GameObject masterPrefab) => pack.masterPrefabs.Add(masterPrefab);
        internal static void AddSurvivorDef(SurvivorDef survivorDef) => pack.survivorDefs.Add(survivorDef);
        internal static void AddSkillDef(SkillDef skillDef) => pack.skillDefs.Add(skillDef);
        internal static void AddSkillFamily(SkillFamily skillFamily) => pack.skillFamilies.Add(skillFamily);
        public static void AddItemDef(ItemDef itemDef) => pack.itemDefs.Add(itemDef);
        public static void AddEntityState(Type entityState) => pack.entityStateTypes.Add(entityState);

        /// <summary>
        /// The def is returned so the caller can keep it for later checks and uses.
        /// </summary>
        public static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.iconSprite = buffIcon;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            pack.buffDefs.Add(buffDef);
            return buffDef;
        }

        public static void CreateAndAddEffectDef(GameObject effectPrefab) => pack.effectDefs.Add(new EffectDef(effectPrefab));

        public static NetworkSounds CreateAndAddNetworkSounds(string eventName)
        {
            NetworkSounds sound = ScriptableObject.CreateInstance<NetworkSounds>();
            sound.name = sound.eventName = eventName;
            // The Wwise ID is derived from the event name itself, so the event name must match a
            // loaded sound event.
            sound.akId = AkSoundEngine.GetIDFromString(eventName);
            pack.networkSoundEventDefs.Add(sound);
            return sound;
        }

        public static UnlockableDef CreateAndAddUnlockbleDef(string identifier, string nameToken, Sprite achievementIcon)
        {
            UnlockableDef unlockableDef = ScriptableObject.CreateInstance<UnlockableDef>();
            // Both name fields get the identifier, which is how the game looks up the unlockable.
            unlockableDef.name = unlockableDef.cachedName = identifier;
            unlockableDef.nameToken = nameToken;
            unlockableDef.achievementIcon = achievementIcon;
            pack.unlockableDefs.Add(unlockableDef);
            return unlockableDef;
        }
    }

    // A sound the server plays on every client; its index is set when the game loads the content.
    public class NetworkSounds : NetworkSoundEventDef { }

    // Hands the content pack to the game when it collects the mods' content.
    public class ContentPacks : IContentPackProvider
    {
        public string identifier => SasukeMangekyouPlugin.MODUID;

        /// <summary>
        /// Each time the game collects providers, this provider adds itself to the list.
        /// </summary>
        public void Initialize() => ContentManager.collectContentPackProviders += add => add(this);

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            // The pack is stamped with the mod's identifier during the load step, before it is
            // copied out.
            Content.pack.identifier = identifier;
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // This copies the pack as it stands at this moment; anything added afterwards never
            // reaches the game.
            ContentPack.Copy(Content.pack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            // All the work is done earlier, so each step reports completion at once and yields
            // nothing.
            args.ReportProgress(1f);
            yield break;
        }
    }
}
