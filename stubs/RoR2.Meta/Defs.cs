// Stand-in for the game (RoR2): survivor, skin and unlockable definitions, and the loadout that picks skill variants and skins per body.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class UnlockableDef : ScriptableObject
    {
        public string cachedName, nameToken;
        public Sprite achievementIcon;
        public UnlockableIndex index = UnlockableIndex.None;
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
        public SurvivorIndex survivorIndex = SurvivorIndex.None;
    }

    // A skin: materials for the model's renderers and which of its objects show; applied to a live model by path.
    public class SkinDef : ScriptableObject
    {
        [Serializable] public struct GameObjectActivation { public GameObject gameObject; public bool shouldActivate; }

        public SkinDef[] baseSkins = Array.Empty<SkinDef>();
        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public GameObjectActivation[] gameObjectActivations = Array.Empty<GameObjectActivation>();

        public void Apply(GameObject modelObject)
        {
            foreach (var b in baseSkins) if (b) b.Apply(modelObject);
            var model = modelObject.GetComponent<CharacterModel>();
            if (model && rendererInfos.Length > 0)
            {
                var infos = new CharacterModel.RendererInfo[rendererInfos.Length];
                for (int i = 0; i < infos.Length; i++)
                {
                    infos[i] = rendererInfos[i];
                    var t = Counterpart(rendererInfos[i].renderer ? rendererInfos[i].renderer.transform : null, modelObject.transform);
                    infos[i].renderer = t ? t.GetComponent<Renderer>() : null;
                }
                model.baseRendererInfos = infos;
            }
            foreach (var a in gameObjectActivations)
            {
                var t = Counterpart(a.gameObject ? a.gameObject.transform : null, modelObject.transform);
                if (t) t.gameObject.SetActive(a.shouldActivate);
            }
        }

        // The transform of the live model standing where `part` stands under rootObject.
        private Transform Counterpart(Transform part, Transform model)
        {
            if (!part || !rootObject) return null;
            var path = new List<string>();
            for (var t = part; t && t != rootObject.transform; t = t.parent) path.Insert(0, t.name);
            return path.Count == 0 ? model : model.Find(string.Join("/", path));
        }
    }

    // The choices of a player: skill variant per body and slot, skin per body.
    public class Loadout
    {
        public readonly BodyLoadoutManager bodyLoadoutManager = new BodyLoadoutManager();

        public class BodyLoadoutManager
        {
            private readonly Dictionary<(BodyIndex, int), uint> skills = new Dictionary<(BodyIndex, int), uint>();
            private readonly Dictionary<BodyIndex, uint> skins = new Dictionary<BodyIndex, uint>();

            // The picked variant, else the family's default (slot = index among the body prefab's GenericSkills).
            public uint GetSkillVariant(BodyIndex bodyIndex, int skillSlot)
            {
                if (skills.TryGetValue((bodyIndex, skillSlot), out var v)) return v;
                var prefab = BodyCatalog.GetBodyPrefab(bodyIndex);
                var all = prefab ? prefab.GetComponents<GenericSkill>() : Array.Empty<GenericSkill>();
                return skillSlot >= 0 && skillSlot < all.Length && all[skillSlot].skillFamily ? all[skillSlot].skillFamily.defaultVariantIndex : 0u;
            }
            public void SetSkillVariant(BodyIndex bodyIndex, int skillSlot, uint skillVariant) => skills[(bodyIndex, skillSlot)] = skillVariant;
            public uint GetSkinIndex(BodyIndex bodyIndex) => skins.TryGetValue(bodyIndex, out var v) ? v : 0u;
            public void SetSkinIndex(BodyIndex bodyIndex, uint skinIndex) => skins[bodyIndex] = skinIndex;
        }
    }

    // Text by token, per language; English is the fallback.
    public class Language
    {
        private static readonly Dictionary<string, Language> languagesByName = new Dictionary<string, Language>();
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public readonly string name;

        private Language(string name) { this.name = name; }

        public static Language english => GetOrCreateLanguage("en");
        public static Language currentLanguage { get; private set; } = english;
        public static Language FindLanguageByName(string languageName) => languageName != null && languagesByName.TryGetValue(languageName, out var l) ? l : null;
        public static Language GetOrCreateLanguage(string languageName)
        {
            var l = FindLanguageByName(languageName);
            if (l == null) languagesByName[languageName] = l = new Language(languageName);
            return l;
        }

        public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;
        public string GetLocalizedStringByToken(string token)
        {
            if (token == null) return "";
            if (strings.TryGetValue(token, out var s)) return s;
            return this != english && english.strings.TryGetValue(token, out s) ? s : token;
        }

        public static string GetString(string token) => currentLanguage.GetLocalizedStringByToken(token);
        public static string GetString(string token, string language) => (FindLanguageByName(language) ?? english).GetLocalizedStringByToken(token);
    }
}

namespace RoR2.ExpansionManagement
{
    public class ExpansionDef : ScriptableObject
    {
        public string nameToken;
    }
}
