/*
 * Builds a survivor's body prefab by cloning the game's Commando body, filling in its tokens and
 * stats from a BodyInfo, and swapping in a model from an asset bundle. CharacterBase builds the
 * body, and SurvivorBase adds the lobby display prefab and the SurvivorDef. Both add what they
 * make to the mod's content pack. Initialize records the singleton instance and then runs
 * InitializeCharacter. The state machine, skill, skin and master steps are left abstract for
 * subclasses and are not called from here.
 */
using System.IO;
using R2API;
using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Modules.Characters
{
    // A character built on the game's base body: the asset bundle, the body prefab and its model.
    public abstract class CharacterBase<T> where T : CharacterBase<T>
    {
        /// <summary>
        /// Each concrete T gets its own static field, because the generic type is closed over that
        /// subclass.
        /// </summary>
        public static T instance;

        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string modelPrefabName { get; }
        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }

        public virtual void Initialize()
        {
            // The instance is recorded before any building starts.
            instance = this as T;
            InitializeCharacter();
        }

        public virtual void InitializeCharacter()
        {
            // The bundle sits beside the plug-in's dll.
            assetBundle = AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(SasukeMangekyouPlugin.instance.Info.Location), assetBundleName));
            if (!assetBundle) Log.Error($"asset bundle {assetBundleName} not found beside the plug-in");

            BodyInfo info = bodyInfo;
            // The third argument makes R2API register the clone as a network prefab.
            bodyPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), bodyName, true);
            CharacterBody body = prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = info.bodyNameToken;
            body.subtitleNameToken = info.subtitleNameToken;
            body.portraitIcon = info.characterPortrait;
            body.bodyColor = info.bodyColor;
            body.sortPosition = info.sortPosition;
            body._defaultCrosshairPrefab = info.crosshair;
            body.preferredPodPrefab = info.podPrefab;
            // Level growth as the game gives its survivors: 30% health, 20% regen and damage per level.
            body.autoCalculateLevelStats = false;
            body.baseMaxHealth = info.maxHealth;
            // With autoCalculateLevelStats off, these per-level values are used as set. For
            // example, a maxHealth of 110 gains 33 per level, and a damage of 12 gains 2.4.
            body.levelMaxHealth = info.maxHealth * 0.3f;
            body.baseRegen = info.healthRegen;
            body.levelRegen = info.healthRegen * 0.2f;
            body.baseArmor = info.armor;
            body.baseDamage = info.damage;
            body.levelDamage = info.damage * 0.2f;
            body.baseMoveSpeed = info.moveSpeed;
            body.baseJumpCount = info.jumpCount;

            // The bundle's model takes the place of the base body's own.
            ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            // The old model is destroyed at once, so the prefab never holds two models.
            if (modelLocator.modelTransform) Object.DestroyImmediate(modelLocator.modelTransform.gameObject);
            characterModelObject = Prefabs.CloneModel(assetBundle, modelPrefabName, customRendererInfos);
            // The model is parented with world position off, so it keeps its local placement under
            // the model base.
            characterModelObject.transform.SetParent(modelLocator.modelBaseTransform, false);
            modelLocator.modelTransform = characterModelObject.transform;
            // The body's direction component now turns and animates the new model's animator.
            bodyPrefab.GetComponent<CharacterDirection>().modelAnimator = characterModelObject.GetComponent<Animator>();
            prefabCharacterModel = characterModelObject.GetComponent<CharacterModel>();
            prefabCharacterModel.body = body;

            // A single hurtbox on the "MainHurtbox" child serves as both the main hurtbox and the
            // bullseye. Its index 0 matches its place in the group's array, which is why
            // bullseyeCount is 1.
            HurtBox hurtBox = Prefabs.Part(characterModelObject, "MainHurtbox").gameObject.AddComponent<HurtBox>();
            HurtBoxGroup hurtBoxGroup = characterModelObject.AddComponent<HurtBoxGroup>();
            hurtBox.healthComponent = bodyPrefab.GetComponent<HealthComponent>();
            hurtBox.hurtBoxGroup = hurtBoxGroup;
            hurtBox.isBullseye = true;
            hurtBox.indexInGroup = 0;
            hurtBoxGroup.hurtBoxes = new[] { hurtBox };
            hurtBoxGroup.mainHurtBox = hurtBox;
            hurtBoxGroup.bullseyeCount = 1;

            // The prefab only reaches the game once ContentPacks copies the pack over.
            Content.AddCharacterBodyPrefab(bodyPrefab);
        }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();
    }

    // A character that can be picked: its display in the lobby and its survivor entry.
    public abstract class SurvivorBase<T> : CharacterBase<T> where T : SurvivorBase<T>
    {
        public abstract string masterName { get; }
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }
        public abstract GameObject displayPrefab { get; protected set; }

        public override void InitializeCharacter()
        {
            // The base build runs first because the display and the SurvivorDef need the bundle
            // and the body prefab.
            base.InitializeCharacter();
            displayPrefab = Prefabs.CloneModel(assetBundle, displayPrefabName, customRendererInfos);

            SurvivorDef survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            survivor.name = survivor.cachedName = bodyName;
            survivor.bodyPrefab = bodyPrefab;
            survivor.displayPrefab = displayPrefab;
            survivor.primaryColor = prefabCharacterBody.bodyColor;
            // For example, a prefix of "HERO_" gives the tokens "HERO_NAME", "HERO_DESCRIPTION",
            // "HERO_OUTRO_FLAVOR" and "HERO_OUTRO_FAILURE".
            survivor.displayNameToken = survivorTokenPrefix + "NAME";
            survivor.descriptionToken = survivorTokenPrefix + "DESCRIPTION";
            survivor.outroFlavorToken = survivorTokenPrefix + "OUTRO_FLAVOR";
            survivor.mainEndingEscapeFailureFlavorToken = survivorTokenPrefix + "OUTRO_FAILURE";
            survivor.desiredSortPosition = prefabCharacterBody.sortPosition;
            survivor.unlockableDef = characterUnlockableDef;
            Content.AddSurvivorDef(survivor);
        }
    }

    // What the base body is given.
    public class BodyInfo
    {
        public string bodyName, bodyNameToken, subtitleNameToken;
        public Texture characterPortrait;
        public Color bodyColor = Color.white;
        public float sortPosition = 100f;
        public GameObject crosshair, podPrefab;
        /// <summary>
        /// These are the defaults for any value the subclass leaves unset: 100 health, 1 regen, 0
        /// armor, 12 damage, 7 move speed and one jump.
        /// </summary>
        public float maxHealth = 100f, healthRegen = 1f, armor, damage = 12f, moveSpeed = 7f;
        public int jumpCount = 1;
    }

    // The material of the renderer on a named child of the model.
    public class CustomRendererInfo
    {
        /// <summary>
        /// Both fields are passed to Prefabs.CloneModel along with the model for each renderer
        /// named here.
        /// </summary>
        public string childName;
        public Material material;
    }

    public abstract class ItemDisplaysBase { }
}
