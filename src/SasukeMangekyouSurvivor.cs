/*
 * Defines a playable survivor through the SurvivorBase template: its body stats, model renderers,
 * hitboxes, entity state machines, skills, skins and AI master, plus global damage and stat hooks.
 * InitializeCharacter drives the setup in a fixed order. The base call comes first, then scaling
 * and content registration, then state machines, skills, skins and master, then extra body
 * components and hooks, with boss, visuals and items last. At runtime three static handlers share
 * a body index that is resolved lazily. One adjusts speed and crit from buffs, one rewrites
 * incoming DamageInfo on the server before the original damage code runs, and one reacts after
 * damage lands. Damage carrying the DoT flag is treated as an Amaterasu burn tick and skipped by
 * most of these paths.
 */
using System;
using EntityStates;
using BepInEx.Configuration;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Modules.Characters;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Items;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    public class SasukeMangekyouSurvivor : SurvivorBase<SasukeMangekyouSurvivor>
    {
        /// <summary>
        /// Returned by survivorTokenPrefix. The token strings in bodyInfo and the skill defs spell
        /// the same prefix out literally, so changing this constant does not rename them.
        /// </summary>
        public const string SASUKE_PREFIX = "QUANENIA_SASUKEMANGEKYOU_";

        public override string assetBundleName => "sasukemangekyoubundle";
        public override string bodyName => "QuaneniaSasukeMangekyouBody";
        public override string masterName => "QuaneniaSasukeMangekyouMonsterMaster";
        public override string modelPrefabName => "mdlSasukeMangekyou";
        public override string displayPrefabName => "SasukeMangekyouDisplay";
        public override string survivorTokenPrefix => SASUKE_PREFIX;

        /// <summary>
        /// Expression-bodied, so every read builds a new BodyInfo and loads the portrait from
        /// assetBundle again; it can only be read once assetBundle is set.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = "QUANENIA_SASUKEMANGEKYOU_NAME",
            subtitleNameToken = "QUANENIA_SASUKEMANGEKYOU_SUBTITLE",

            characterPortrait = assetBundle.LoadAsset<Texture>("texSasukeMangekyouIcon"),
            bodyColor = new Color(0.45f, 0.35f, 0.85f),

            sortPosition = 103f,

            crosshair = Asset.LoadCrosshair("SimpleDot"),
            podPrefab = null,

            maxHealth = 120f,
            healthRegen = 1.5f,
            armor = 12f,
            damage = 12f,

            moveSpeed = 7.5f,

            jumpCount = 2
        };

        /// <summary>
        /// Also rebuilt on each read, loading materials from the bundle every time. Each childName
        /// is paired with one material, and SasukeGear reuses the body material rather than having
        /// its own.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos => new CustomRendererInfo[]
        {
            new CustomRendererInfo
            {
                childName = "SasukeBody",
                material = Materials.LoadMaterial(assetBundle, "matSasukeBody")
            },
            new CustomRendererInfo
            {
                childName = "SasukeCloak",
                material = Materials.LoadMaterial(assetBundle, "matSasukeCloak")
            },
            new CustomRendererInfo
            {
                childName = "SasukeEyes",
                material = Materials.LoadMaterial(assetBundle, "matSasukeEyes")
            },
            new CustomRendererInfo
            {
                childName = "SasukeGear",
                material = Materials.LoadMaterial(assetBundle, "matSasukeBody")
            },
            new CustomRendererInfo
            {
                childName = "SasukeSkinBody",
                material = Materials.LoadMaterial(assetBundle, "matSasukeSkinBody")
            },
            new CustomRendererInfo
            {
                childName = "SasukeSkinPoncho",
                material = Materials.LoadMaterial(assetBundle, "matSasukeSkinPoncho")
            },
            new CustomRendererInfo
            {
                childName = "SasukeSkinSchool",
                material = Materials.LoadMaterial(assetBundle, "matSasukeSkinSchool")
            },
            new CustomRendererInfo
            {
                childName = "SasukeBladeLine",
                material = Materials.LoadMaterial(assetBundle, "matSasukeBladeLine")
            }
        };

        /// <summary>
        /// Both are null: no unlockable is attached to the character and no item display rules are
        /// supplied.
        /// </summary>
        public override UnlockableDef characterUnlockableDef => null;
        public override ItemDisplaysBase itemDisplays => null;

        /// <summary>
        /// These properties have protected setters and are read throughout initialization below, so
        /// they must be populated before any of the Initialize methods that use them run.
        /// </summary>
        public override AssetBundle assetBundle { get; protected set; }
        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }

        public override void InitializeCharacter()
        {
            // Everything after this reads assetBundle, bodyPrefab, characterModelObject or
            // displayPrefab, so the base setup has to run first.
            base.InitializeCharacter();

            // Scaling happens before AddHitboxes runs, and CreateHitboxTransform divides by the
            // model's lossyScale. Hitbox sizes therefore stay in world units despite this 1.17
            // factor.
            characterModelObject.transform.localScale = Vector3.one * 1.17f;
            // The display prefab can be missing, so every use of it in this class is null-checked.
            if (displayPrefab)
            {
                displayPrefab.transform.localScale = Vector3.one * 1.17f;
            }

            SasukeStates.Init();
            SasukeTokens.Init();

            // Registers the voice and effect sound bank names before the buff, asset and form
            // content that follow.
            StormVoice.Init(new string[] { "SasukeMangekyou_Voices.bnk", "SasukeMangekyou_Sfx.bnk" });
            SasukeBuffs.Init(assetBundle);
            SasukeAssets.Init(assetBundle);

            MangekyouTokens.Init();
            MangekyouContent.Init(assetBundle, bodyName);
            SusanooTokens.Init();
            SusanooContent.Init(assetBundle, bodyName);
            EmsTokens.Init();
            EmsContent.Init(assetBundle);

            TakaKizuna.Init(assetBundle);
            TakaGift.Init();

            // State machines are built before skills because every skill def names its target
            // machine ("Body" or "Weapon") by string.
            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();

            AdditionalBodySetup();
            // InitializeCharacter is meant to run once: each call would subscribe the static
            // handlers in AddHooks again.
            AddHooks();

            // These run last, after the body prefab has its hitboxes, components and hooks in
            // place.
            TakaBoss.Init(bodyPrefab, assetBundle);
            EntonVisuals.Init();
            TakaItems.Init(assetBundle);
        }

        private void AdditionalBodySetup()
        {
            AddHitboxes();

            // Newly spawned bodies enter the SasukeIntro state first.
            prefabCharacterBody.preferredInitialStateType = new SerializableEntityStateType(typeof(SasukeIntro));

            // Components added to the prefab are copied into every spawned instance, while the
            // ones on characterModelObject below live on the model rather than the body.
            bodyPrefab.AddComponent<SharinganEyes>();
            bodyPrefab.AddComponent<SusanooGuard>();
            bodyPrefab.AddComponent<NagashiAura>();

            bodyPrefab.AddComponent<FormController>();
            bodyPrefab.AddComponent<MangekyouBody>();
            bodyPrefab.AddComponent<SusanooArmor>();
            bodyPrefab.AddComponent<SusanooArrows>();
            characterModelObject.AddComponent<SusanooLook>();

            bodyPrefab.AddComponent<SasukeVoice>();
            if (displayPrefab)
            {
                displayPrefab.AddComponent<SasukeLobbyVoice>();
            }

            characterModelObject.AddComponent<BladeTrail>();
            characterModelObject.AddComponent<ModelTilt>();

            // Cloak physics is set up separately on the in-game model and on the lobby display.
            CloakPhysics.Setup(characterModelObject);
            if (displayPrefab)
            {
                CloakPhysics.Setup(displayPrefab);
            }

            // Reuses the stock Commando death state; GetComponent assumes the prefab already has a
            // CharacterDeathBehavior and would throw otherwise.
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(EntityStates.Commando.DeathState));
            Ragdoll.Setup(characterModelObject);

            // The array may hold a null displayPrefab; the loop's Unity null check skips it, so
            // only existing prefabs get a SoundbankLoader.
            GameObject[] soundbankTargets = new GameObject[] { bodyPrefab, displayPrefab };
            foreach (GameObject obj in soundbankTargets)
            {
                if (!obj) continue;
                RoR2.WwiseUtils.SoundbankLoader loader = obj.AddComponent<RoR2.WwiseUtils.SoundbankLoader>();
                loader.soundbankStrings = SasukeSounds.soundbanks;
            }
        }

        /// <summary>
        /// Six single-box groups are built on the model. hitboxScale enlarges only the two Kusanagi
        /// groups, both their forward offset and size. For example, KusanagiHitbox sits 1.3 × 1.4 =
        /// 1.82 ahead with size 3.36 × 3.36 × 3.64.
        /// </summary>
        public void AddHitboxes()
        {
            float hitboxScale = 1.4f;

            Prefabs.SetupHitBoxGroup(characterModelObject, "KusanagiGroup", new Transform[]
            {
                CreateHitboxTransform("KusanagiHitbox", new Vector3(0f, 1.1f, 1.3f * hitboxScale),
                    new Vector3(2.4f, 2.4f, 2.6f) * hitboxScale)
            });
            // Wide variant: centre z = 1.4 × 1.4 = 1.96, size 5.04 × 4.2 × 4.2.
            Prefabs.SetupHitBoxGroup(characterModelObject, "KusanagiWideGroup", new Transform[]
            {
                CreateHitboxTransform("KusanagiWideHitbox", new Vector3(0f, 1.2f, 1.4f * hitboxScale),
                    new Vector3(3.6f, 3f, 3f) * hitboxScale)
            });
            // Not scaled by hitboxScale; the values are used as written.
            Prefabs.SetupHitBoxGroup(characterModelObject, "ChidoriBladeGroup", new Transform[]
            {
                CreateHitboxTransform("ChidoriBladeHitbox", new Vector3(0f, 1.1f, 1.2f), new Vector3(3.2f, 2.8f, 3.2f))
            });

            // Reach grows across these three groups: the claw box reaches 3.4 + 6.5/2 = 6.65
            // forward, the Susanoo sword 4.6 + 4.5 = 9.1, and the EMS sword 5.2 + 5.25 = 10.45.
            Prefabs.SetupHitBoxGroup(characterModelObject, "SusanooClawGroup", new Transform[]
            {
                CreateHitboxTransform("SusanooClawHitbox", new Vector3(0f, 2f, 3.4f), new Vector3(8f, 5f, 6.5f))
            });
            Prefabs.SetupHitBoxGroup(characterModelObject, "SusanooSwordGroup", new Transform[]
            {
                CreateHitboxTransform("SusanooSwordHitbox", new Vector3(0f, 2f, 4.6f), new Vector3(10f, 6f, 9f))
            });
            Prefabs.SetupHitBoxGroup(characterModelObject, "EmsSwordGroup", new Transform[]
            {
                CreateHitboxTransform("EmsSwordHitbox", new Vector3(0f, 2.4f, 5.2f), new Vector3(13f, 7f, 10.5f))
            });
        }

        /// <summary>
        /// Creates an empty child of the model and converts the world-unit position and size into
        /// local values. It divides each axis by the parent's lossyScale so the box keeps the
        /// requested world dimensions whatever the model scale. With a lossyScale of 1.17, a size
        /// of 2.4 becomes a local 2.05 and ends up 2.4 in the world. A zero scale axis would divide
        /// by zero.
        /// </summary>
        private Transform CreateHitboxTransform(string name, Vector3 localPosition, Vector3 size)
        {
            Transform parent = characterModelObject.transform;
            Transform hitbox = new GameObject(name).transform;
            // Passing false keeps the new object's local values as-is, so the localPosition set
            // below is measured from the model root.
            hitbox.SetParent(parent, false);

            Vector3 parentScale = parent.lossyScale;
            hitbox.localPosition = new Vector3(localPosition.x / parentScale.x, localPosition.y / parentScale.y,
                localPosition.z / parentScale.z);
            hitbox.localScale = new Vector3(size.x / parentScale.x, size.y / parentScale.y, size.z / parentScale.z);

            return hitbox;
        }

        public override void InitializeEntityStateMachines()
        {
            // Removes any existing state machines before adding the two this character uses.
            // Chidori and Shunshin run on "Body"; the primary, Enton, Nagashi and Amaterasu run on
            // "Weapon". A skill can only interrupt or coexist with another according to which
            // machine it shares.
            Prefabs.ClearEntityStateMachines(bodyPrefab);
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(SasukeMain), typeof(SpawnTeleporterState));
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon", null, null, true, true);
        }

        public override void InitializeSkills()
        {
            // Existing generic skills are cleared first so rebuilding leaves no stale slots. Each
            // Add method then creates its own slot and family in turn.
            Skills.ClearGenericSkills(bodyPrefab);
            AddPassiveSkill();
            AddPrimarySkills();
            AddSecondarySkills();
            AddUtilitySkills();
            AddSpecialSkills();
        }

        private void AddPassiveSkill()
        {
            // The passive slot carries only a name token, description token and icon; no entity
            // state is attached to it here.
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = "QUANENIA_SASUKEMANGEKYOU_PASSIVE_NAME",
                skillDescriptionToken = "QUANENIA_SASUKEMANGEKYOU_PASSIVE_DESCRIPTION",
                icon = assetBundle.LoadAsset<Sprite>("texSasukePassiveIcon")
            };
        }

        private void AddPrimarySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary, false);

            // Built as a SlotSteppedSkillDef but held as its SteppedSkillDef base so the step
            // fields can be set.
            SteppedSkillDef kusanagi = Skills.CreateSkillDef<SlotSteppedSkillDef>(new SkillDefInfo
                (
                    "SasukeMangekyouKusanagi",
                    "QUANENIA_SASUKEMANGEKYOU_PRIMARY_KUSANAGI_NAME",
                    "QUANENIA_SASUKEMANGEKYOU_PRIMARY_KUSANAGI_DESCRIPTION",
                    assetBundle.LoadAsset<Sprite>("texSasukePrimaryIcon"),
                    new SerializableEntityStateType(typeof(SasukePrimary)),
                    "Weapon",
                    true
                ));

            // The combo cycles through four steps. The 0.6 s grace is the window in which the next
            // activation continues the sequence instead of restarting at the first step.
            kusanagi.stepCount = 4;
            kusanagi.stepGraceDuration = 0.6f;

            Skills.AddPrimarySkills(bodyPrefab, new SkillDef[] { kusanagi });
        }

        private void AddSecondarySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary, false);

            // Chidori is the default secondary. It runs on the "Body" machine, so it cannot
            // overlap Shunshin, which uses the same machine. It cancels sprinting and has a 6 s
            // cooldown with one charge.
            SkillDef chidori = Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = "SasukeMangekyouChidori",
                    skillNameToken = "QUANENIA_SASUKEMANGEKYOU_SECONDARY_CHIDORI_NAME",
                    skillDescriptionToken = "QUANENIA_SASUKEMANGEKYOU_SECONDARY_CHIDORI_DESCRIPTION",
                    skillIcon = assetBundle.LoadAsset<Sprite>("texSasukeSecondaryIcon"),
                    activationState = new SerializableEntityStateType(typeof(ChidoriCharge)),
                    activationStateMachineName = "Body",
                    interruptPriority = InterruptPriority.Skill,
                    baseRechargeInterval = 6f,
                    baseMaxStock = 1,
                    rechargeStock = 1,
                    requiredStock = 1,
                    stockToConsume = 1,
                    resetCooldownTimerOnUse = false,
                    fullRestockOnAssign = true,
                    dontAllowPastMaxStocks = false,
                    mustKeyPress = true,
                    beginSkillCooldownOnSkillEnd = false,
                    isCombatSkill = true,
                    canceledFromSprinting = false,
                    cancelSprintingOnActivation = true,
                    forceSprintDuringState = false
                });

            // Enton runs on "Weapon" with higher interrupt priority and keeps two charges, each
            // recharging in 4 s. It does not cancel sprinting.
            SkillDef enton = Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = "SasukeMangekyouEnton",
                    skillNameToken = "QUANENIA_SASUKEMANGEKYOU_SECONDARY_ENTON_NAME",
                    skillDescriptionToken = "QUANENIA_SASUKEMANGEKYOU_SECONDARY_ENTON_DESCRIPTION",
                    skillIcon = assetBundle.LoadAsset<Sprite>("texSasukeEntonIcon"),
                    activationState = new SerializableEntityStateType(typeof(EntonCharge)),
                    activationStateMachineName = "Weapon",
                    interruptPriority = InterruptPriority.PrioritySkill,
                    baseRechargeInterval = 4f,
                    baseMaxStock = 2,
                    rechargeStock = 1,
                    requiredStock = 1,
                    stockToConsume = 1,
                    resetCooldownTimerOnUse = false,
                    fullRestockOnAssign = true,
                    dontAllowPastMaxStocks = false,
                    mustKeyPress = true,
                    beginSkillCooldownOnSkillEnd = false,
                    isCombatSkill = true,
                    canceledFromSprinting = false,
                    cancelSprintingOnActivation = false,
                    forceSprintDuringState = false
                });

            Skills.AddSecondarySkills(bodyPrefab, new SkillDef[] { chidori, enton });
            // The unlockable array is matched by position to the skill array above: Chidori has
            // none, and Enton is gated by the first unlockable. Reordering one array without the
            // other would gate the wrong skill.
            Skills.AddUnlockablesToFamily(bodyPrefab.GetComponent<SkillLocator>().secondary.skillFamily,
                new UnlockableDef[] { null, UnlockablesOfAlternatives().Item1 });
        }

        /// <summary>
        /// Lazily creates both skill unlockables on the first call, passing the Enton and Nagashi
        /// icons, then returns them as a pair. It is called once for the secondary (Item1) and once
        /// for the utility (Item2). The null check on enton means the second call reuses what the
        /// first created.
        /// </summary>
        private (UnlockableDef, UnlockableDef) UnlockablesOfAlternatives()
        {
            if (!TakaSkillUnlocks.enton)
            {
                TakaSkillUnlocks.Init(assetBundle.LoadAsset<Sprite>("texSasukeEntonIcon"),
                    assetBundle.LoadAsset<Sprite>("texSasukeNagashiIcon"));
            }

            return (TakaSkillUnlocks.enton, TakaSkillUnlocks.nagashi);
        }

        private void AddUtilitySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility, false);

            // Shunshin is the default utility: "Body" machine, two charges at 5 s each. It is not
            // a combat skill.
            SkillDef shunshin = Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = "SasukeMangekyouShunshin",
                    skillNameToken = "QUANENIA_SASUKEMANGEKYOU_UTILITY_SHUNSHIN_NAME",
                    skillDescriptionToken = "QUANENIA_SASUKEMANGEKYOU_UTILITY_SHUNSHIN_DESCRIPTION",
                    skillIcon = assetBundle.LoadAsset<Sprite>("texSasukeUtilityIcon"),
                    activationState = new SerializableEntityStateType(typeof(Shunshin)),
                    activationStateMachineName = "Body",
                    interruptPriority = InterruptPriority.PrioritySkill,
                    baseRechargeInterval = 5f,
                    baseMaxStock = 2,
                    rechargeStock = 1,
                    requiredStock = 1,
                    stockToConsume = 1,
                    resetCooldownTimerOnUse = false,
                    fullRestockOnAssign = true,
                    dontAllowPastMaxStocks = false,
                    mustKeyPress = true,
                    beginSkillCooldownOnSkillEnd = false,
                    isCombatSkill = false,
                    canceledFromSprinting = false,
                    cancelSprintingOnActivation = false,
                    forceSprintDuringState = false
                });

            // Nagashi runs on "Weapon" with a single charge on a 9 s cooldown and is also marked
            // non-combat.
            SkillDef nagashi = Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = "SasukeMangekyouNagashi",
                    skillNameToken = "QUANENIA_SASUKEMANGEKYOU_UTILITY_NAGASHI_NAME",
                    skillDescriptionToken = "QUANENIA_SASUKEMANGEKYOU_UTILITY_NAGASHI_DESCRIPTION",
                    skillIcon = assetBundle.LoadAsset<Sprite>("texSasukeNagashiIcon"),
                    activationState = new SerializableEntityStateType(typeof(ChidoriNagashi)),
                    activationStateMachineName = "Weapon",
                    interruptPriority = InterruptPriority.PrioritySkill,
                    baseRechargeInterval = 9f,
                    baseMaxStock = 1,
                    rechargeStock = 1,
                    requiredStock = 1,
                    stockToConsume = 1,
                    resetCooldownTimerOnUse = false,
                    fullRestockOnAssign = true,
                    dontAllowPastMaxStocks = false,
                    mustKeyPress = true,
                    beginSkillCooldownOnSkillEnd = false,
                    isCombatSkill = false,
                    canceledFromSprinting = false,
                    cancelSprintingOnActivation = false,
                    forceSprintDuringState = false
                });

            Skills.AddUtilitySkills(bodyPrefab, new SkillDef[] { shunshin, nagashi });
            // Same positional pairing as the secondary family: the default has no unlockable, and
            // Nagashi uses the second one.
            Skills.AddUnlockablesToFamily(bodyPrefab.GetComponent<SkillLocator>().utility.skillFamily,
                new UnlockableDef[] { null, UnlockablesOfAlternatives().Item2 });
        }

        private void AddSpecialSkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special, false);

            // Only some fields are set here; every other SkillDefInfo field keeps its default. It
            // has one charge on a 12 s cooldown.
            SkillDef amaterasu = Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = "SasukeMangekyouAmaterasu",
                    skillNameToken = "QUANENIA_SASUKEMANGEKYOU_SPECIAL_AMATERASU_NAME",
                    skillDescriptionToken = "QUANENIA_SASUKEMANGEKYOU_SPECIAL_AMATERASU_DESCRIPTION",
                    skillIcon = assetBundle.LoadAsset<Sprite>("texSasukeSpecialIcon"),
                    activationState = new SerializableEntityStateType(typeof(AmaterasuCast)),
                    activationStateMachineName = "Weapon",
                    interruptPriority = InterruptPriority.PrioritySkill,
                    baseRechargeInterval = 12f,
                    baseMaxStock = 1,
                    isCombatSkill = true,
                    mustKeyPress = true,
                    cancelSprintingOnActivation = false
                });

            Skills.AddSpecialSkills(bodyPrefab, new SkillDef[] { amaterasu });
            // Called after the special family has been created, since SusanooContent works on the
            // prefab whose special slot now exists.
            SusanooContent.AddChoice(bodyPrefab);
        }

        public override void InitializeSkins()
        {
            // Skins are applied to both the in-game model and the display prefab, using the main
            // skin icon.
            SasukeSkins.Init(prefabCharacterModel, displayPrefab, assetBundle.LoadAsset<Sprite>("texMainSkin"));
        }

        public override void InitializeCharacterMaster()
        {
            SasukeAI.Init(bodyPrefab, masterName);
        }

        private void AddHooks()
        {
            // The three handlers are static and fire for every body in the game, which is why each
            // one checks IsSasuke or buffs before acting.
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
            On.RoR2.HealthComponent.TakeDamageProcess += HealthComponent_TakeDamageProcess;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            AmaterasuFlames.Init();
            MangekyouContent.AddHooks();
            SusanooContent.AddHooks();
            EmsContent.AddHooks();
        }

        /// <summary>
        /// Starts as BodyIndex.None and is looked up in BodyCatalog on first use. If the lookup
        /// also yields None, the next call tries again.
        /// </summary>
        private static BodyIndex sasukeBodyIndex = BodyIndex.None;

        /// <summary>
        /// Any damage with the DoT flag, not only Amaterasu, is classed as a burn tick by the
        /// checks below.
        /// </summary>
        private const DamageType AMATERASU_BURN_FLAG = DamageType.DoT;

        /// <summary>
        /// Resolves and caches the body index, then compares it with the body's index. A body whose
        /// own index is None is rejected first, so an unresolved cache can never produce a match.
        /// </summary>
        private static bool IsSasuke(CharacterBody body)
        {
            if (sasukeBodyIndex == BodyIndex.None && CharacterBase<SasukeMangekyouSurvivor>.instance != null)
            {
                sasukeBodyIndex = BodyCatalog.FindBodyIndex(CharacterBase<SasukeMangekyouSurvivor>.instance.bodyName);
            }

            return body && body.bodyIndex != BodyIndex.None && body.bodyIndex == sasukeBodyIndex;
        }

        /// <summary>
        /// Applies to any body holding these buffs, not only this survivor. Slowed adds 0.18 to the
        /// move-speed reduction. Counter adds 100 crit chance, so hits crit while it lasts;
        /// OnServerDamageDealt removes it after the first crit.
        /// </summary>
        private static void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender,
            RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender.HasBuff(SasukeBuffs.slowedBuff))
            {
                args.moveSpeedReductionMultAdd += 0.18f;
            }

            if (sender.HasBuff(SasukeBuffs.counterBuff))
            {
                args.critAdd += 100f;
            }
        }

        /// <summary>
        /// Server-only prefix to the game's damage processing. Every change to damageInfo here
        /// happens before orig runs, so it affects the damage actually applied. The rejected check
        /// is made only once at entry, so later steps still run if an earlier one sets rejected.
        /// </summary>
        private static void HealthComponent_TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig,
            HealthComponent self, DamageInfo damageInfo)
        {
            if (NetworkServer.active && self && self.body && damageInfo != null && !damageInfo.rejected)
            {
                // Burn ticks are excluded from the bonus, the stun roll and perfect dodges below.
                bool amaterasuBurn = (damageInfo.damageType.damageType & AMATERASU_BURN_FLAG) != 0;

                // A null or body-less attacker leaves this null, which skips every attacker-based
                // branch.
                CharacterBody attacker = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
                // Secondary or Special hits from this survivor on a Marked target deal 20% more;
                // for example, 100 damage becomes 120.
                if (!amaterasuBurn && attacker && IsSasuke(attacker) && TakaKizuna.Marked(self.body) &&
                    ((damageInfo.damageType.damageSource & (DamageSource.Secondary | DamageSource.Special)) != 0))
                {
                    damageInfo.damage *= 1.2f;
                }

                // Runs for every hit this survivor lands on another body, including burn ticks.
                if (attacker && IsSasuke(attacker) && attacker != self.body)
                {
                    MangekyouContent.OnHisHit(self, damageInfo, attacker);
                }

                // Only primary hits that already carry Stun1s reach this roll. It succeeds 30% of
                // the time, with the attacker's master passed into the roll.
                if (!amaterasuBurn && attacker && IsSasuke(attacker) &&
                    (damageInfo.damageType.damageSource & DamageSource.Primary) != 0 &&
                    (damageInfo.damageType.damageType & DamageType.Stun1s) != 0)
                {
                    if (Util.CheckRoll(30f, attacker.master))
                    {
                        SetStateOnHurt stateOnHurt = self.body.GetComponent<SetStateOnHurt>();
                        // On a successful roll the stun flag stays; the 1 s shock buff is added
                        // only if the target can be stunned.
                        if (stateOnHurt && stateOnHurt.canBeStunned)
                        {
                            self.body.AddTimedBuff(SasukeBuffs.chidoriShockBuff, 1f);
                        }
                    }
                    else
                    {
                        // On a failed roll the stun flag is removed, so about 70% of these primary
                        // hits do not stun.
                        damageInfo.damageType.damageType &= ~DamageType.Stun1s;
                    }
                }

                // When this survivor is the victim, the options are tried in priority order: the
                // dodge buff, then precognition, then the Susanoo guard. If the dodge buff is
                // present but its conditions fail, for example on a burn tick, a self-hit or while
                // blind, neither precognition nor the guard is tried.
                if (IsSasuke(self.body))
                {
                    if (self.body.HasBuff(SasukeBuffs.shunshinDodgeBuff))
                    {
                        if (!amaterasuBurn && damageInfo.attacker && damageInfo.attacker != self.gameObject &&
                            !MangekyouContent.IsBlind(self.body))
                        {
                            // Clearing the buff makes each dodge buff good for one perfect dodge.
                            // It then grants the 2 s counter buff that forces crits through the
                            // stat hook.
                            self.body.ClearTimedBuffs(SasukeBuffs.shunshinDodgeBuff);
                            TakaSkillUnlocks.PerfectDodged(self.body);
                            self.body.AddTimedBuff(SasukeBuffs.counterBuff, 2f);
                            MangekyouContent.OnPerfectDodge(self.body);
                            TakaKizuna.PerfectDodge(self.body, damageInfo.attacker);
                        }
                    }
                    else if (MangekyouContent.TryPrecognition(self, damageInfo))
                    {
                        TakaKizuna.PerfectDodge(self.body, damageInfo.attacker);
                    }
                    else
                    {
                        SusanooGuard.TryProtect(self, damageInfo);
                    }

                    // Runs for every hit on this survivor, whichever defensive branch was taken.
                    NagashiAura.OnHurt(self, damageInfo);
                }
                else
                {
                    // Other victims may be lent a Susanoo, and boss bodies also get the Nagashi
                    // aura reaction.
                    TakaKizuna.TryLendSusanoo(self, damageInfo);
                    if (TakaBoss.IsBoss(self.body))
                    {
                        NagashiAura.OnHurt(self, damageInfo);
                    }
                }

                // Last step before orig, run for every server-side hit that got this far, whoever
                // the attacker or victim.
                TakaKizuna.BeforeHit(self, damageInfo);
            }

            orig(self, damageInfo);
        }

        /// <summary>
        /// Runs after damage is dealt and acts only when this survivor is the attacker; burn ticks
        /// are dropped entirely below.
        /// </summary>
        private static void OnServerDamageDealt(DamageReport report)
        {
            if (report == null || !report.attackerBody || !report.victimBody || !IsSasuke(report.attackerBody))
            {
                return;
            }

            DamageInfo damageInfo = report.damageInfo;

            bool amaterasuBurn = (damageInfo.damageType.damageType & AMATERASU_BURN_FLAG) != 0;
            if (amaterasuBurn)
            {
                return;
            }

            // Marks the victim for 6 s and triggers the bond reaction, except on self-hits or
            // while the attacker is blind.
            if (report.victimBody != report.attackerBody &&
                !MangekyouContent.IsBlind(report.attackerBody))
            {
                report.victimBody.AddTimedBuff(SasukeBuffs.sharinganMarkBuff, 6f);
                TakaKizuna.ReadThroughMirrors(report.attackerBody, report.victimBody);
            }

            if (report.victimBody != report.attackerBody && damageInfo.procCoefficient > 0f)
            {
                // A default ProcChainMask means the hit was not caused by another proc. Only such
                // direct hits with a positive proc coefficient feed the burn, scaled by that
                // coefficient.
                if (damageInfo.procChainMask.Equals(default(ProcChainMask)))
                {
                    AmaterasuBurn.Feed(report.attackerBody.gameObject,
                        report.victimBody, damageInfo.procCoefficient);
                }
            }

            // The first crit consumes the counter buff, so the forced crit from the stat hook
            // lasts for one landed crit or until the buff's 2 s run out.
            if (damageInfo.crit && report.attackerBody.HasBuff(SasukeBuffs.counterBuff))
            {
                report.attackerBody.ClearTimedBuffs(SasukeBuffs.counterBuff);
            }

            // For killing primary hits whose force magnitude is within 1 of 800, extra force is
            // applied in the same direction at magnitude 2000. For example, a force of (0, 0, 800)
            // adds (0, 0, 2000).
            if (!report.victim.alive && (damageInfo.damageType.damageSource & DamageSource.Primary) != 0 &&
                Mathf.Abs(damageInfo.force.magnitude - 800f) < 1f)
            {
                report.victim.TakeDamageForce(damageInfo.force.normalized * 2000f, true);
            }
        }
    }
}
