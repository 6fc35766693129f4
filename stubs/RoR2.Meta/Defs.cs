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
        public bool hidden;
        public int sortScore;
        public UnlockableIndex index = UnlockableIndex.None;
        public Func<string> getHowToUnlockString, getUnlockedString;
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public float desiredSortPosition;
        public bool hidden;
        public UnlockableDef unlockableDef;
        public SurvivorIndex survivorIndex = SurvivorIndex.None;
    }

    // A skin: materials for the model's renderers and which of its objects show; applied to a live model by path.
    public class SkinDef : ScriptableObject
    {
        [Serializable] public struct GameObjectActivation { public GameObject gameObject; public bool shouldActivate; }
        [Serializable] public struct MeshReplacement { public Renderer renderer; public Mesh mesh; }

        public SkinDef[] baseSkins = Array.Empty<SkinDef>();
        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public GameObjectActivation[] gameObjectActivations = Array.Empty<GameObjectActivation>();
        public MeshReplacement[] meshReplacements = Array.Empty<MeshReplacement>();
        public SkinIndex skinIndex = SkinIndex.None;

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
            public void Copy(BodyLoadoutManager dest)
            {
                dest.skills.Clear(); foreach (var kv in skills) dest.skills[kv.Key] = kv.Value;
                dest.skins.Clear(); foreach (var kv in skins) dest.skins[kv.Key] = kv.Value;
            }
        }

        public void Copy(Loadout dest) => bodyLoadoutManager.Copy(dest.bodyLoadoutManager);
    }

    // Text by token, per language; English is the fallback.
    public class Language
    {
        private static readonly Dictionary<string, Language> languagesByName = new Dictionary<string, Language>();
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public readonly string name;
        public static event Action onCurrentLanguageChanged;

        private Language(string name) { this.name = name; }

        public static Language english => GetOrCreateLanguage("en");
        public static Language currentLanguage { get; private set; } = english;
        public static string currentLanguageName => currentLanguage.name;
        public static IEnumerable<Language> GetAllLanguages() => languagesByName.Values;
        public static Language FindLanguageByName(string languageName) => languageName != null && languagesByName.TryGetValue(languageName, out var l) ? l : null;
        public static Language GetOrCreateLanguage(string languageName)
        {
            var l = FindLanguageByName(languageName);
            if (l == null) languagesByName[languageName] = l = new Language(languageName);
            return l;
        }
        public static void SetCurrentLanguage(string languageName)
        {
            currentLanguage = GetOrCreateLanguage(languageName);
            onCurrentLanguageChanged?.Invoke();
        }

        public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;
        public bool TokenIsRegistered(string token) => token != null && strings.ContainsKey(token);
        public string GetLocalizedStringByToken(string token)
        {
            if (token == null) return "";
            if (strings.TryGetValue(token, out var s)) return s;
            return this != english && english.strings.TryGetValue(token, out s) ? s : token;
        }

        public static string GetString(string token) => currentLanguage.GetLocalizedStringByToken(token);
        public static string GetString(string token, string language) => (FindLanguageByName(language) ?? english).GetLocalizedStringByToken(token);
        public static string GetStringFormatted(string token, params object[] args) => string.Format(GetString(token), args);
        public static bool IsTokenInvalid(string token) => !currentLanguage.TokenIsRegistered(token) && !english.TokenIsRegistered(token);
    }
}

namespace RoR2.ExpansionManagement
{
    public class ExpansionDef : ScriptableObject
    {
        public string nameToken, descriptionToken;
        public Sprite iconSprite, disabledIconSprite;
    }
}
