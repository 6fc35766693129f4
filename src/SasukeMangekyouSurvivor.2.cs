/*
 * Builds the playable character from its asset bundle and registers the hooks that give it its
 * combat rules. InitializeCharacter runs the shared base setup, then the subsystem inits, state
 * machines, skills, skins, the AI master and extra body components, and subscribes the hooks last.
 * At runtime, RecalculateStatsAPI_GetStatCoefficients turns buffs into stats.
 * HealthComponent_TakeDamageProcess edits each incoming DamageInfo on the server before the game
 * applies it. OnServerDamageDealt reacts after damage lands. Every hook identifies the character
 * through IsSasuke, which resolves and caches the body index from bodyName on first use.
 */
using BepInEx.Configuration;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Modules.Characters;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    /// <summary>
    /// The generic argument ties this class to the singleton that IsSasuke reads back through
    /// CharacterBase&lt;SasukeMangekyouSurvivor&gt;.instance.
    /// </summary>
    public class SasukeMangekyouSurvivor : SurvivorBase<SasukeMangekyouSurvivor>
    {
        // Prefix for every language token of this character.
        public const string SASUKE_PREFIX = "QUANENIA_SASUKEMANGEKYOU_";

        public override string assetBundleName => "sasukemangekyoubundle";

        /// <summary>
        /// Besides naming the prefab, this string is what IsSasuke looks up in BodyCatalog, so
        /// renaming it changes how every hook recognises the character.
        /// </summary>
        public override string bodyName => "SasukeMangekyouBody";

        public override string masterName => "SasukeMangekyouMonsterMaster";

        public override string modelPrefabName => "mdlSasukeMangekyou";

        public override string displayPrefabName => "SasukeMangekyouDisplay";

        public override string survivorTokenPrefix => SASUKE_PREFIX;

        /// <summary>
        /// A new BodyInfo is built on each read, and each build loads the portrait from
        /// assetBundle, so it is only usable once assetBundle is set.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = SASUKE_PREFIX + "NAME",
            subtitleNameToken = SASUKE_PREFIX + "SUBTITLE",

            characterPortrait = assetBundle.LoadAsset<Texture>("texSasukeMangekyouIcon"),
            bodyColor = new Color(0.45f, 0.35f, 0.85f),
            sortPosition = 103,

            crosshair = Asset.LoadCrosshair("SimpleDot"),
            podPrefab = null,

            maxHealth = 120f,
            healthRegen = 1.5f,
            armor = 12f,
            damage = 12f,
            moveSpeed = 7.5f,
            jumpCount = 2,
        };

        public override UnityEngine.AssetBundle assetBundle { get; protected set; }

        public override GameObject bodyPrefab { get; protected set; }

        public override CharacterBody prefabCharacterBody { get; protected set; }

        public override GameObject characterModelObject { get; protected set; }

        public override CharacterModel prefabCharacterModel { get; protected set; }

        public override GameObject displayPrefab { get; protected set; }

        /// <summary>
        /// A fresh array is built on each access, and its materials are loaded again each time.
        /// SasukeGear is given the same matSasukeBody material as SasukeBody.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos => new CustomRendererInfo[]
        {
                new CustomRendererInfo
                {
                    childName = "SasukeBody",
                    material = Materials.LoadMaterial(assetBundle, "matSasukeBody"),
                },
                new CustomRendererInfo
                {
                    childName = "SasukeCloak",
                    material = Materials.LoadMaterial(assetBundle, "matSasukeCloak"),
                },
                new CustomRendererInfo
                {
                    childName = "SasukeEyes",
                    material = Materials.LoadMaterial(assetBundle, "matSasukeEyes"),
                },
                new CustomRendererInfo
                {
                    childName = "SasukeGear",
                    material = Materials.LoadMaterial(assetBundle, "matSasukeBody"),
                },
                new CustomRendererInfo
                {
                    childName = "SasukeSkinBody",
                    material = Materials.LoadMaterial(assetBundle, "matSasukeSkinBody"),
                },
                new CustomRendererInfo
                {
                    childName = "SasukeSkinPoncho",
                    material = Materials.LoadMaterial(assetBundle, "matSasukeSkinPoncho"),
                },

        };

        public override UnlockableDef characterUnlockableDef => null;

        public override ItemDisplaysBase itemDisplays => null;

        //set for use in Hooks
        static BodyIndex sasukeBodyIndex = (BodyIndex)(-1);

        /// <summary>
        /// The base call runs first because every step after it reads bodyPrefab, the model object
        /// or the display prefab.
        /// </summary>
        public override void InitializeCharacter()
        {
            base.InitializeCharacter();

            SasukeStates.Init();
            SasukeTokens.Init();
            StormVoice.Init(new[] { "SasukeMangekyou_Voices.bnk", "SasukeMangekyou_Sfx.bnk" });

            // Buff and asset definitions are created here, ahead of the skill states and hooks
            // that read SasukeBuffs and SasukeAssets fields.
            SasukeBuffs.Init(assetBundle);
            SasukeAssets.Init(assetBundle);
            // The Mangekyou second form & Taka Kizuna partnership.
            MangekyouTokens.Init();
            // The Mangekyou content receives the body name along with the bundle.
            MangekyouContent.Init(assetBundle, bodyName);
            TakaKizuna.Init(assetBundle);

            // State machines must exist before the skills, because each skill def names the
            // machine it runs on ("Body" or "Weapon").
            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();

            InitializeCharacterMaster();

            AdditionalBodySetup();

            // Hooks are subscribed last, after the body, buffs and content they refer to are set
            // up; each subscription adds another handler, so this should run only once.
            AddHooks();
        }

        private void AdditionalBodySetup()
        {
            // The hitboxes are attached to the model object, where the melee states can find them
            // by group name.
            AddHitboxes();

            // Sets SasukeIntro as the body's preferred initial state.
            prefabCharacterBody.preferredInitialStateType = new SerializableEntityStateType(typeof(SasukeIntro));

            bodyPrefab.AddComponent<SharinganEyes>();
            bodyPrefab.AddComponent<SusanooGuard>();

            // Form handling for the base and Mangekyou forms.
            bodyPrefab.AddComponent<Forms.FormController>();
            // Both form components go on the body prefab, so every spawned instance carries them.
            bodyPrefab.AddComponent<MangekyouBody>();
            bodyPrefab.AddComponent<SasukeVoice>();
            // Lobby/character-select voice on the display prefab.
            if (displayPrefab)
                displayPrefab.AddComponent<SasukeLobbyVoice>();

            // The trail and tilt components go on the model object rather than the body root.
            characterModelObject.AddComponent<BladeTrail>();

            characterModelObject.AddComponent<ModelTilt>();

            // Cloak physics on the model and the display.
            CloakPhysics.Setup(characterModelObject);
            // The display prefab may be missing; the Unity null check skips the cloak setup in
            // that case instead of passing null on.
            if (displayPrefab) CloakPhysics.Setup(displayPrefab);

            // The GetComponent result is used without a check, so the body prefab must already
            // carry a CharacterDeathBehavior.
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(EntityStates.Commando.DeathState));

            Ragdoll.Setup(characterModelObject);

            // The body and the display both load the character's soundbanks.
            foreach (GameObject soundTarget in new[] { bodyPrefab, displayPrefab })
            {
                // The array can hold a destroyed or missing display prefab; the truthiness test
                // skips it, so only present objects get a loader.
                if (soundTarget)
                {
                    // Each target gets its own loader holding the same soundbank list.
                    var soundbankLoader = soundTarget.AddComponent<RoR2.WwiseUtils.SoundbankLoader>();
                    soundbankLoader.soundbankStrings = SasukeSounds.soundbanks;
                }
            }
        }

        /// <summary>
        /// Worked numbers with reach 1.4: the Kusanagi box is centred 1.82 ahead and sized 3.36 x
        /// 3.36 x 3.64. The wide box is centred 1.96 ahead and sized 5.04 x 4.2 x 4.2. The Chidori
        /// box is not scaled by reach.
        /// </summary>
        public void AddHitboxes()
        {
            // Forward attacks reach noticeably farther ahead of the model: the
            // whole group slides out and every box grows to match.
            const float reach = 1.4f;

            // The group names are the keys the attack states use to find these boxes, so they must
            // match exactly.
            Prefabs.SetupHitBoxGroup(characterModelObject, "KusanagiGroup", new Transform[]
                {
                    CreateHitboxTransform("KusanagiHitbox",
                        new Vector3(0f, 1.1f, 1.3f * reach), new Vector3(2.4f, 2.4f, 2.6f) * reach)
                });

            Prefabs.SetupHitBoxGroup(characterModelObject, "KusanagiWideGroup", new Transform[]
                {
                    CreateHitboxTransform("KusanagiWideHitbox",
                        new Vector3(0f, 1.2f, 1.4f * reach), new Vector3(3.6f, 3.0f, 3.0f) * reach)
                });

            Prefabs.SetupHitBoxGroup(characterModelObject, "ChidoriBladeGroup", new Transform[]
                {
                    CreateHitboxTransform("ChidoriBladeHitbox", new Vector3(0f, 1.1f, 1.2f), new Vector3(3.2f, 2.8f, 3.2f))
                });
        }

        /// <summary>
        /// Creates an empty child of the model whose transform alone defines the hitbox volume; the
        /// callers pass values in world units.
        /// </summary>
        private Transform CreateHitboxTransform(string name, Vector3 localPosition, Vector3 size)
        {
            Transform modelTransform = characterModelObject.transform;
            Transform t = new GameObject(name).transform;
            // worldPositionStays is false, so the new child takes the local values set below
            // directly instead of keeping a world pose.
            t.SetParent(modelTransform, false);
            // Position and size are given in world units; divide out the model's scale.
            Vector3 modelScale = modelTransform.lossyScale;
            // Example: with a model lossyScale of 2 on every axis, a requested forward offset of
            // 1.82 becomes a localPosition z of 0.91, which puts it back at 1.82 in world space.
            t.localPosition = new Vector3(localPosition.x / modelScale.x, localPosition.y / modelScale.y, localPosition.z / modelScale.z);
            t.localScale = new Vector3(size.x / modelScale.x, size.y / modelScale.y, size.z / modelScale.z);
            return t;
        }

        /// <summary>
        /// Two machines are created: "Body" runs the secondary and utility skills, and "Weapon"
        /// runs the primary and special. Skills on different machines can therefore overlap in
        /// time.
        /// </summary>
        public override void InitializeEntityStateMachines()
        {
            //clear existing state machines from your cloned body
            Prefabs.ClearEntityStateMachines(bodyPrefab);

            //the main state machine controls what state the character is in. most of the time it's a Body state.
            //addmainentitystatemachine requires parameters for what the initial state of this machine is, and the main state of the machine
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(SasukeMain), typeof(EntityStates.SpawnTeleporterState));

            //this creates a basic state machine that isn't the main machine
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon", null, null, true, true);
        }

        /// <summary>
        /// The passive is set first, then one skill family per slot, each created empty before its
        /// single skill def is added.
        /// </summary>
        public override void InitializeSkills()
        {
            //remove the genericskills from the commando body we cloned
            Skills.ClearGenericSkills(bodyPrefab);
            //add our own
            AddPassiveSkill();
            AddPrimarySkills();
            AddSecondarySkills();
            AddUtilitySkills();
            AddSpecialSkills();
        }

        private void AddPassiveSkill()
        {
            // The passive is display data only: a name, a description and an icon on the
            // SkillLocator, with no state attached.
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = SASUKE_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = SASUKE_PREFIX + "PASSIVE_DESCRIPTION",
                icon = assetBundle.LoadAsset<Sprite>("texSasukePassiveIcon"),
            };
        }

        /// <summary>
        /// The primary is the only skill built with the positional SkillDefInfo constructor, and it
        /// runs on the "Weapon" machine.
        /// </summary>
        private void AddPrimarySkills()
        {
            //remove cloned skilldefs
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);

            // Kusanagi: a four-hit combo.
            SteppedSkillDef kusanagi = Skills.CreateSkillDef<SlotSteppedSkillDef>(new SkillDefInfo
            (
                "SasukeMangekyouKusanagi",
                SASUKE_PREFIX + "PRIMARY_KUSANAGI_NAME",
                SASUKE_PREFIX + "PRIMARY_KUSANAGI_DESCRIPTION",
                assetBundle.LoadAsset<Sprite>("texSasukePrimaryIcon"),
                new SerializableEntityStateType(typeof(SasukePrimary)),
                "Weapon",
                true
            ));

            // With 4 steps, consecutive uses cycle through steps 0 to 3 before returning to step
            // 0.
            kusanagi.stepCount = 4;
            // If the next use comes more than 0.6 seconds after the last one, the combo restarts
            // from its first step.
            kusanagi.stepGraceDuration = 0.6f;

            Skills.AddPrimarySkills(bodyPrefab, kusanagi);
        }

        private void AddSecondarySkills()
        {
            //remove cloned skilldefs
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);

            // One charge, recharged every 6 seconds. The skill runs on "Body" at Skill priority,
            // so higher-priority states can interrupt it. Activating it ends sprinting.
            SkillDef chidori = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SasukeMangekyouChidori",
                skillNameToken = SASUKE_PREFIX + "SECONDARY_CHIDORI_NAME",
                skillDescriptionToken = SASUKE_PREFIX + "SECONDARY_CHIDORI_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texSasukeSecondaryIcon"),

                activationState = new SerializableEntityStateType(typeof(ChidoriCharge)),
                activationStateMachineName = "Body",
                interruptPriority = EntityStates.InterruptPriority.Skill,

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

            Skills.AddSecondarySkills(bodyPrefab, chidori);
        }

        private void AddUtilitySkills()
        {
            //remove cloned skilldefs
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);

            // Two stocks, each restored separately every 5 seconds, so a dodge can be chained
            // right after another. As a non-combat skill, using it does not mark the character as
            // in combat.
            SkillDef shunshin = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SasukeMangekyouShunshin",
                skillNameToken = SASUKE_PREFIX + "UTILITY_SHUNSHIN_NAME",
                skillDescriptionToken = SASUKE_PREFIX + "UTILITY_SHUNSHIN_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texSasukeUtilityIcon"),

                activationState = new SerializableEntityStateType(typeof(Shunshin)),
                activationStateMachineName = "Body",
                interruptPriority = EntityStates.InterruptPriority.PrioritySkill,

                // Two-charge Shunshin so the perfect-dodge time window has reuse.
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

            Skills.AddUtilitySkills(bodyPrefab, shunshin);
        }

        private void AddSpecialSkills()
        {
            //remove cloned skilldefs
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);

            // Only some fields are set here; the rest keep SkillDefInfo's defaults. It runs on
            // "Weapon" at PrioritySkill with a single charge on a 12-second cooldown.
            SkillDef amaterasu = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SasukeMangekyouAmaterasu",
                skillNameToken = SASUKE_PREFIX + "SPECIAL_AMATERASU_NAME",
                skillDescriptionToken = SASUKE_PREFIX + "SPECIAL_AMATERASU_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texSasukeSpecialIcon"),

                activationState = new SerializableEntityStateType(typeof(AmaterasuCast)),
                activationStateMachineName = "Weapon",
                interruptPriority = EntityStates.InterruptPriority.PrioritySkill,

                baseRechargeInterval = 12f,
                baseMaxStock = 1,

                isCombatSkill = true,
                mustKeyPress = true,
                cancelSprintingOnActivation = false
            });

            Skills.AddSpecialSkills(bodyPrefab, amaterasu);
        }

        public override void InitializeSkins()
        {
            // Skins are built against the prefab model and the display, with the main-skin icon
            // loaded from the bundle.
            SasukeSkins.Init(prefabCharacterModel, displayPrefab, assetBundle.LoadAsset<Sprite>("texMainSkin"));
        }

        //Character Master is what governs the AI of your character when it is not controlled by a player (artifact of vengeance, goobo)
        public override void InitializeCharacterMaster()
        {
            // The AI master is built from the finished body prefab and saved under masterName.
            SasukeAI.Init(bodyPrefab, masterName);
        }

        #region Hooks

        /// <summary>
        /// Two handlers use global events and one detours HealthComponent.TakeDamageProcess; the
        /// Amaterasu and Mangekyou modules then add their own hooks.
        /// </summary>
        private void AddHooks()
        {
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
            On.RoR2.HealthComponent.TakeDamageProcess += HealthComponent_TakeDamageProcess;
            RoR2.GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            AmaterasuFlames.Init();
            MangekyouContent.AddHooks();
        }

        /// <summary>
        /// If the singleton is missing or the catalog lookup fails, the cached index stays None,
        /// and the lookup is tried again on the next call.
        /// </summary>
        private static bool IsSasuke(CharacterBody body)
        {
            if (sasukeBodyIndex == BodyIndex.None)
            {
                CharacterBase<SasukeMangekyouSurvivor> instance = CharacterBase<SasukeMangekyouSurvivor>.instance;
                if (instance != null)
                    sasukeBodyIndex = BodyCatalog.FindBodyIndex(instance.bodyName);
            }
            // Checking body.bodyIndex against None stops an unresolved cached index from matching
            // a body whose index is also None.
            return body && body.bodyIndex != BodyIndex.None && body.bodyIndex == sasukeBodyIndex;
        }

        // The slow from the slowed buff, and the guaranteed crit of the counter buff.
        private static void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Both effects are additive contributions into RecalculateStatsAPI, so they stack with
            // other mods' modifiers instead of replacing them.
            if (sender.HasBuff(SasukeBuffs.slowedBuff))
                args.moveSpeedReductionMultAdd += 0.18f;
            if (sender.HasBuff(SasukeBuffs.counterBuff))
                args.critAdd += 100f;
        }

        /// <summary>
        /// Runs before the game applies the hit and only on the server. Every change is made in
        /// place on damageInfo, so orig sees the edited damage and flags. The order matters: the
        /// mark bonus is applied before OnHisHit sees the hit, and the stun roll runs before the
        /// victim-side dodge, precognition and guard checks.
        /// </summary>
        private static void HealthComponent_TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            if (NetworkServer.active && self && self.body && damageInfo != null && !damageInfo.rejected)
            {
                // DoT ticks are excluded from the mark bonus, the stun roll and the dodge counter,
                // so burn or bleed ticks never trigger them.
                bool dot = (damageInfo.damageType.damageType & DamageType.DoT) != (DamageType)0;
                // Damage without an attacker object leaves attacker null, which skips every
                // attacker-side rule below.
                CharacterBody attacker = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;

                // Marked targets take +20% from Sasuke's secondary and special hits.
                if (!dot && attacker && IsSasuke(attacker) && TakaKizuna.Marked(self.body) &&
                    (damageInfo.damageType.damageSource & (DamageSource.Secondary | DamageSource.Special)) != 0)
                    damageInfo.damage *= 1.2f;

                // Every Sasuke hit on someone else feeds the Mangekyou form.
                if (attacker && IsSasuke(attacker) && attacker != self.body)
                    MangekyouContent.OnHisHit(self, damageInfo, attacker);

                // A stunning primary hit stuns only on a 30% roll; otherwise the stun is stripped.
                if (!dot && attacker && IsSasuke(attacker) &&
                    (damageInfo.damageType.damageSource & DamageSource.Primary) != 0 &&
                    (damageInfo.damageType.damageType & DamageType.Stun1s) != (DamageType)0)
                {
                    // The 30 percent roll goes through the attacker's master, so that master's
                    // luck shifts the odds.
                    if (Util.CheckRoll(30f, attacker.master))
                    {
                        // On success the Stun1s flag stays on the damage. A 1-second
                        // chidoriShockBuff is added only if the target's SetStateOnHurt exists and
                        // allows stuns.
                        SetStateOnHurt targetState = self.body.GetComponent<SetStateOnHurt>();
                        if (targetState && targetState.canBeStunned)
                            self.body.AddTimedBuff(SasukeBuffs.chidoriShockBuff, 1f);
                    }
                    else
                    {
                        // On a failed roll the flag is cleared before orig runs, so this hit
                        // applies no stun.
                        damageInfo.damageType.damageType &= ~DamageType.Stun1s;
                    }
                }

                // Sasuke's incoming-hit hooks.
                if (IsSasuke(self.body))
                {
                    // Only a Sasuke victim reaches here; the three branches below are exclusive,
                    // so a hit is handled by the dodge window, by precognition, or else by the
                    // Susanoo guard.
                    bool phasing = self.body.HasBuff(SasukeBuffs.shunshinDodgeBuff);
                    if (phasing)
                    {
                        // The first real hit during the dodge spends it and grants the counter.
                        // No attacker or a self-hit is nothing to counter.
                        if (!dot && damageInfo.attacker && damageInfo.attacker != self.gameObject &&
                            !MangekyouContent.IsBlind(self.body))
                        {
                            // The dodge buff is cleared at once so that later hits in the same
                            // window don't grant the counter again. The counter buff lasts 2
                            // seconds, and its 100 crit is spent by OnServerDamageDealt on the
                            // next critical hit.
                            self.body.ClearTimedBuffs(SasukeBuffs.shunshinDodgeBuff);
                            self.body.AddTimedBuff(SasukeBuffs.counterBuff, 2f);
                            MangekyouContent.OnPerfectDodge(self.body);
                            TakaKizuna.PerfectDodge(self.body, damageInfo.attacker);
                        }
                    }
                    else if (MangekyouContent.TryPrecognition(self, damageInfo))
                    {
                        // A successful precognition counts as a perfect dodge for the bond, but
                        // unlike the dodge window it adds no counter buff here.
                        TakaKizuna.PerfectDodge(self.body, damageInfo.attacker);
                    }
                    else
                    {
                        // The guard is reached only when there was no dodge window and
                        // precognition did not trigger.
                        SusanooGuard.TryProtect(self, damageInfo);
                    }
                }
                else
                {
                    // Any other victim, ally or enemy, is offered Susanoo protection through the
                    // bond.
                    TakaKizuna.TryLendSusanoo(self, damageInfo);
                }

                // Runs for every hit that passed the server and rejection checks, after all of the
                // edits above.
                TakaKizuna.BeforeHit(self, damageInfo);
            }
            // orig is called on every path, including clients and rejected hits, so the hook only
            // changes the damage and never blocks it.
            orig(self, damageInfo);
        }

        // Marks, Amaterasu feed and counter consumption on Sasuke's hits;
        // primary finishers slam the corpse down instead of launching it.
        private static void OnServerDamageDealt(DamageReport report)
        {
            // Runs after the damage lands and only for hits dealt by Sasuke to a live body
            // reference. A non-self, non-DoT hit adds a 6-second mark unless Sasuke is blinded. A
            // hit with a positive proc coefficient and an empty proc chain feeds the burn. A crit
            // clears the counter buff. A killing primary hit whose force is 800 within 1 (799.5
            // passes, 801 does not) is pushed again along the same direction with a force of 2000.
            if (report == null || !report.attackerBody || !report.victimBody || !IsSasuke(report.attackerBody)) return;

            // The report's DamageInfo is only read here, never modified, since the damage has
            // already been applied.
            DamageInfo dmg = report.damageInfo;
            if ((dmg.damageType.damageType & DamageType.DoT) != (DamageType)0) return;  // no burn chains off burn ticks
            // A blinded Sasuke marks nobody.
            if (report.victimBody != report.attackerBody && !MangekyouContent.IsBlind(report.attackerBody))
                report.victimBody.AddTimedBuff(SasukeBuffs.sharinganMarkBuff, 6f);
            // Direct hits with a proc coefficient and no proc chain feed the burn.
            if (report.victimBody != report.attackerBody && dmg.procCoefficient > 0f &&
                dmg.procChainMask.Equals(default(ProcChainMask)))
                AmaterasuBurn.Feed(report.attackerBody.gameObject, report.victimBody, dmg.procCoefficient);
            // A critical hit spends the counter.
            if (dmg.crit && report.attackerBody.HasBuff(SasukeBuffs.counterBuff))
                report.attackerBody.ClearTimedBuffs(SasukeBuffs.counterBuff);
            // A killing primary hit with the launch force slams the corpse downward instead.
            if (!report.victim.alive && (dmg.damageType.damageSource & DamageSource.Primary) != 0 &&
                Mathf.Abs(dmg.force.magnitude - 800f) < 1f)
                report.victim.TakeDamageForce(dmg.force.normalized * 2000f, true);
        }
    }
    #endregion
}
