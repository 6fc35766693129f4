/*
 * Sets up a boss version of the survivor: three buffs, a body cloned from the survivor's prefab
 * and scaled up with fixed stats, an AI master, and the boss's entity states, all built in a fixed
 * order by Init. Once it runs, three hooks tie the boss into combat. The stat hook adds armor,
 * damage and speed while the awakened buff is on. The damage-dealt hook passes each landed hit to
 * the body's TakaBossBrain. The damage-process hook runs on the server before the game applies a
 * hit: it can reject a big blow while the reading buff is on, or raise the boss's own damage
 * against a target under the genjutsu buff. IsBoss only works after the body catalog loads and
 * fills bodyIndex. Three server console commands let the next pattern, a set share of damage, or a
 * lit eye be forced for testing.
 */
using BepInEx.Configuration;
using EntityStates;
using KinematicCharacterController;
using R2API;
using RoR2;
using RoR2.Projectile;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Items;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    public static class TakaBoss
    {
        public const string BODY = "QuaneniaSasukeMangekyouBossBody";
        public const string MASTER = "QuaneniaSasukeMangekyouBossMaster";
        private const string TOKEN = "QUANENIA_SASUKEMANGEKYOU_BOSS_";

        public static GameObject bodyPrefab;
        public static GameObject masterPrefab;
        public static BuffDef mangekyouBuff; // the last bar's power, hidden
        public static BuffDef readBuff; // his eye lit: the next big blow is read
        public static BuffDef markedBuff;

        public static void Init(GameObject takaBodyPrefab, AssetBundle bundle)
        {
            // The buffs are made first because the mark's visual-effect check and the damage hooks
            // below read these fields.
            mangekyouBuff = Content.CreateAndAddBuff("SasukeMangekyouBossAwakened", null, BossVfx.red, false, false);
            mangekyouBuff.isHidden = true;
            readBuff = Content.CreateAndAddBuff("SasukeMangekyouBossReading", null, BossVfx.red, false, false);
            readBuff.isHidden = true;
            markedBuff = Content.CreateAndAddBuff("SasukeMangekyouBossMarked", bundle.LoadAsset<Sprite>("texSasukePassiveIcon"), BossVfx.red, false, true);
            // the mark, shown to everyone but the marked player's own view
            if (SasukeAssets.tomoeMarkPrefab)
            {
                var marker = TakaItems.RuntimePrefab(SasukeAssets.tomoeMarkPrefab, "SasukeMangekyouBossMark");
                // The effect shows on any body holding the mark, except when that body has
                // authority on this machine.
                TempVisualEffectAPI.AddTemporaryVisualEffect(marker, (CharacterBody body) => body && markedBuff && body.HasBuff(markedBuff) && !body.hasEffectiveAuthority, true, "");
            }
            AddTokens();
            BossVfx.Init(bundle);
            BossStrike.Init();
            TakaBossSusanoo.Init();
            TakaBossRibcage.Init();
            // The body must exist before CreateMaster, which builds the master from bodyPrefab.
            CreateBody(takaBodyPrefab);
            CreateMaster();
            AddStates();

            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            On.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess;
            // Body indices are only assigned once the game finishes loading. Until then bodyIndex
            // stays None and IsBoss returns false for every body.
            RoR2Application.onLoad += () =>
            {
                bodyIndex = BodyCatalog.FindBodyIndex(bodyPrefab);
            };
            KizunaMod.KizunaRivals.Register("Sage", false, masterPrefab);
        }

        /// <summary>
        /// Both indices are checked against None, so a body that has no index cannot match the
        /// unset default.
        /// </summary>
        public static bool IsBoss(CharacterBody body) => body && body.bodyIndex != BodyIndex.None && body.bodyIndex == bodyIndex;

        public static bool IsAwakened(CharacterBody body) => body && mangekyouBuff && body.HasBuff(mangekyouBuff);

        /// <summary>
        /// Only the server changes the buff. A repeated call with the same value does nothing,
        /// since it adds only when the buff is missing and removes only when it is present.
        /// </summary>
        public static void SetAwakened(CharacterBody body, bool on)
        {
            if (!NetworkServer.active || !body || !mangekyouBuff) return;
            if (on && !body.HasBuff(mangekyouBuff)) body.AddBuff(mangekyouBuff);
            else if (!on && body.HasBuff(mangekyouBuff)) body.RemoveBuff(mangekyouBuff);
        }

        #region the character

        private static void CreateBody(GameObject takaBodyPrefab)
        {
            // The survivor's prefab is cloned, so the boss keeps its model and components without
            // changing the original.
            bodyPrefab = PrefabAPI.InstantiateClone(takaBodyPrefab, BODY, true);
            // the survivor's own components have no place on the boss
            foreach (var component in new Type[] { typeof(FormController), typeof(MangekyouBody), typeof(SasukeVoice) })
            {
                var destroy = bodyPrefab.GetComponent(component);
                // DestroyImmediate removes the component at once, so it is gone before the setup
                // below looks at the prefab. A plain Destroy would wait until the end of the
                // frame.
                if (destroy) UnityEngine.Object.DestroyImmediate(destroy);
            }
            // The boss fights through entity states, not skills, so every skill slot and the
            // passive are cleared. The AI drivers below use SkillSlot.None for the same reason.
            Skills.ClearGenericSkills(bodyPrefab);
            var skills = bodyPrefab.GetComponent<SkillLocator>();
            skills.passiveSkill.enabled = false;
            skills.primary = skills.secondary = skills.utility = skills.special = null;

            var body = bodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = "QUANENIA_SASUKEMANGEKYOU_BOSS_NAME";
            body.subtitleNameToken = "QUANENIA_SASUKEMANGEKYOU_BOSS_SUBTITLE";
            // Health grows by 990 for each level past the first, so a level 3 boss with nothing
            // else raising it has 3300 + 2 × 990 = 5280.
            body.baseMaxHealth = 3300f;
            body.levelMaxHealth = 990f;
            body.baseRegen = 0f;
            body.levelRegen = 0f;
            body.baseArmor = 20f;
            body.levelArmor = 0f;
            body.baseDamage = 18f;
            body.levelDamage = 3.6f;
            body.baseMoveSpeed = 13f;
            body.levelMoveSpeed = 0f;
            body.baseJumpCount = 1;
            body.isChampion = true;
            body.hullClassification = HullClassification.Golem;
            body.bodyFlags |= CharacterBody.BodyFlags.ImmuneToExecutes | CharacterBody.BodyFlags.IgnoreFallDamage;
            body.preferredPodPrefab = null;
            body.preferredInitialStateType = new SerializableEntityStateType(typeof(BossEntrance));

            // a deliberate 2.5, him towering over a survivor
            var model = bodyPrefab.GetComponent<ModelLocator>();
            if (model && model.modelTransform) model.modelTransform.localScale *= 2.5f;
            // Each direct child's offset is scaled by the same 2.5 as the model, so attachments
            // stay where they were relative to the larger body.
            foreach (Transform child in bodyPrefab.transform) child.localPosition *= 2.5f;
            var kinematicMotor = bodyPrefab.GetComponent<KinematicCharacterMotor>();
            // The collision capsule's radius, height and vertical offset all grow by 2.5 to match
            // the model.
            if (kinematicMotor && kinematicMotor.Capsule) kinematicMotor.SetCapsuleDimensions(kinematicMotor.CurrentCapsuleRadius * 2.5f, kinematicMotor.CurrentCapsuleHeight * 2.5f, kinematicMotor.CurrentCapsuleYOffset * 2.5f);
            var motor = bodyPrefab.GetComponent<CharacterMotor>();
            if (motor) motor.mass = 3000f; // a boss never gets pushed around
            var setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt) { setStateOnHurt.canBeHitStunned = false; setStateOnHurt.canBeStunned = false; setStateOnHurt.canBeFrozen = false; }

            var stateMachine = EntityStateMachine.FindByCustomName(bodyPrefab, "Body");
            // The Body state machine starts in BossEntrance and falls back to BossMain. This
            // matches preferredInitialStateType set above.
            stateMachine.initialStateType = new SerializableEntityStateType(typeof(BossEntrance));
            stateMachine.mainStateType = new SerializableEntityStateType(typeof(BossMain));
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(BossDeath));

            var rival = bodyPrefab.AddComponent<KizunaMod.KizunaRivalBoss>();
            // These fields set the rival component's phase change: the state it enters, the name
            // tokens, and the values it is given.
            rival.transitionState = new SerializableEntityStateType(typeof(BossAwaken));
            rival.phaseTwoNameToken = "QUANENIA_SASUKEMANGEKYOU_BOSS_NAME";
            rival.phaseTwoSubtitleToken = "QUANENIA_SASUKEMANGEKYOU_BOSS_MANGEKYOU_SUBTITLE";
            rival.phaseTwoHealth = 1f;
            rival.longestChange = 12f;
            TakaBossSusanoo.Setup(bodyPrefab);
            bodyPrefab.AddComponent<TakaBossRibcage>();
            bodyPrefab.AddComponent<TakaBossBrain>();
            bodyPrefab.AddComponent<TakaBossLook>();
            // gold and experience on death
            if (!bodyPrefab.GetComponent<DeathRewards>()) bodyPrefab.AddComponent<DeathRewards>();
            bodyPrefab.AddComponent<Rewards>();

            Content.AddCharacterBodyPrefab(bodyPrefab);
        }

        private static void CreateMaster()
        {
            masterPrefab = Prefabs.CreateBlankMasterPrefab(bodyPrefab, MASTER);
            var ai = masterPrefab.GetComponent<RoR2.CharacterAI.BaseAI>();
            ai.aimVectorDampTime = 0.1f;
            ai.aimVectorMaxSpeed = 360f;
            ai.fullVision = true;
            ai.neverRetaliateFriendlies = true;
            // stand still when close, otherwise chase the enemy
            var hold = masterPrefab.AddComponent<RoR2.CharacterAI.AISkillDriver>();
            hold.customName = "Hold Close";
            hold.skillSlot = SkillSlot.None;
            hold.requireSkillReady = false;
            hold.minDistance = 0f;
            hold.maxDistance = 8f;
            hold.moveTargetType = RoR2.CharacterAI.AISkillDriver.TargetType.CurrentEnemy;
            hold.movementType = RoR2.CharacterAI.AISkillDriver.MovementType.Stop;
            hold.aimType = RoR2.CharacterAI.AISkillDriver.AimType.AtMoveTarget;
            hold.moveInputScale = 1f;
            var chase = masterPrefab.AddComponent<RoR2.CharacterAI.AISkillDriver>();
            chase.customName = "Chase";
            chase.skillSlot = SkillSlot.None;
            chase.requireSkillReady = false;
            chase.minDistance = 0f;
            chase.maxDistance = float.PositiveInfinity;
            chase.moveTargetType = RoR2.CharacterAI.AISkillDriver.TargetType.CurrentEnemy;
            chase.activationRequiresTargetLoS = false;
            chase.movementType = RoR2.CharacterAI.AISkillDriver.MovementType.ChaseMoveTarget;
            chase.aimType = RoR2.CharacterAI.AISkillDriver.AimType.AtMoveTarget;
            chase.moveInputScale = 1f;
        }

        private static void AddStates()
        {
            // Every state the boss can enter is registered here. A new state class that is left
            // out of this list is not added to the game's content.
            foreach (var state in new[] { typeof(BossMain), typeof(BossEntrance), typeof(BossCombo), typeof(BossShunshin), typeof(BossRest), typeof(BossCounter), typeof(BossAwaken), typeof(BossDeath), typeof(BossAmaterasu), typeof(BossChidori), typeof(BossChidoriBlade), typeof(BossShuriken), typeof(BossEnton), typeof(BossAwakenedCombo), typeof(BossGaze), typeof(BossExecution), typeof(BossSweep), typeof(BossArm), typeof(BossArrows), typeof(BossKagutsuchi), typeof(BossNagashi), typeof(BossSusAwaken), typeof(BossEmsAwaken), typeof(BossSusCombo), typeof(BossEmsCombo), typeof(BossSusArrow), typeof(BossSusHand), typeof(BossSusRain), typeof(BossSusBroken), typeof(BossEmsShield), typeof(BossEmsStunned), typeof(BossEmsCharge), typeof(BossEmsKagutsuchi), typeof(BossRibStagger) })
                Content.AddEntityState(state);
        }

        #endregion

        #region Mangekyo

        // the Mangekyo's power: stronger and faster while it burns
        private static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // The bonuses apply only to the boss while it is awakened. For example, damageMultAdd
            // 0.05 makes the damage multiplier 1.05, and moveSpeedMultAdd 0.08 makes speed 8%
            // faster.
            if (!IsBoss(sender) || !IsAwakened(sender)) return;
            args.armorAdd += 5f;
            args.damageMultAdd += 0.05f;
            args.moveSpeedMultAdd += 0.08f;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            // This runs after damage has landed, so a hit that Read rejected never reaches the
            // brain through this hook.
            if (report == null || !IsBoss(report.victimBody)) return;
            var brain = report.victimBody.GetComponent<TakaBossBrain>();
            if (brain) brain.Hurted(report.attackerBody, report.damageDealt);
        }

        private static void TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Any exception is caught and logged, so orig still runs and the hit is never lost
            // because of this hook.
            try
            {
                // Only the server checks the hit, and only a live target with an unrejected hit.
                if (NetworkServer.active && self && self.alive && damageInfo != null && !damageInfo.rejected)
                {
                    if (IsBoss(self.body)) Read(self, damageInfo);
                    // his damage lands heavier on a target under the Genjutsu
                    else if (damageInfo.attacker && IsBoss(damageInfo.attacker.GetComponent<CharacterBody>()) && self.body && MangekyouContent.genjutsuBuff && self.body.HasBuff(MangekyouContent.genjutsuBuff))
                        damageInfo.damage *= 1.3f;
                }
            }
            catch (Exception e)
            {
                Log.Error("the Taka rival's damage hook: " + e);
            }
            orig(self, damageInfo);
        }

        // his eye lit: a big enough blow is rejected and answered by the brain
        private static void Read(HealthComponent self, DamageInfo damageInfo)
        {
            var body = self.body;
            // Only blows of at least 2% of fullHealth are read. For example, at level 1 with
            // nothing else raising health, 3300 × 0.02 = 66, so a 65 damage hit passes through.
            if (!readBuff || !body.HasBuff(readBuff) || damageInfo.damage < self.fullHealth * 0.02f) return;
            // DamageType.Generic is zero. If either bypass flag is set the masked value is
            // nonzero, and the hit goes through unread.
            if ((damageInfo.damageType.damageType & (DamageType.BypassBlock | DamageType.BypassOneShotProtection)) != DamageType.Generic) return; // not blockable: read none
            var attacker = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            var rival = body.GetComponent<KizunaMod.KizunaRivalBoss>();
            // Hits with no attacker body are not read, nor the boss's own hits, nor any hit while
            // the rival component reports that it is changing.
            if (!attacker || attacker == body || (rival && rival.changing)) return;
            // Setting rejected here makes orig skip the damage. The brain is then told who
            // attacked so it can answer.
            damageInfo.rejected = true;
            body.GetComponent<TakaBossBrain>()?.Dodged(attacker);
        }

        #endregion

        #region localization

        private static void AddTokens()
        {
            Modules.Language.Add("QUANENIA_SASUKEMANGEKYOU_BOSS_NAME", "Sasuke Uchiha");
            Modules.Language.Add("QUANENIA_SASUKEMANGEKYOU_BOSS_SUBTITLE", "Taka");
            Modules.Language.Add("QUANENIA_SASUKEMANGEKYOU_BOSS_MANGEKYOU_SUBTITLE", "Mangekyo Sharingan");
            // The same three tokens are added again for both Spanish locales. Only the subtitle's
            // spelling differs from the default.
            foreach (var language in new[] { "es-419", "es-ES" })
            {
                Modules.Language.Add("QUANENIA_SASUKEMANGEKYOU_BOSS_NAME", "Sasuke Uchiha", language);
                Modules.Language.Add("QUANENIA_SASUKEMANGEKYOU_BOSS_SUBTITLE", "Taka", language);
                Modules.Language.Add("QUANENIA_SASUKEMANGEKYOU_BOSS_MANGEKYOU_SUBTITLE", "Mangekyō Sharingan", language);
            }
        }

        #endregion

        #region dev commands

        /// <summary>
        /// This is filled in by the onLoad handler in Init and read by IsBoss.
        /// </summary>
        private static BodyIndex bodyIndex = BodyIndex.None;

        // the rival itself: gold, experience and a boss drop on death
        private class Rewards : MonoBehaviour
        {
            /// <summary>
            /// The base reward is 800 × 0.2 = 160, scaled by the run's difficulty coefficient.
            /// </summary>
            const float cost = 800f, share = 0.2f;
            void Start()
            {
                var deathRewards = GetComponent<DeathRewards>();
                if (!NetworkServer.active || !deathRewards || !Run.instance) return;
                // The result is at least 1, and the cast to uint drops the fraction. For example,
                // a coefficient of 2.5 gives 400 gold and 400 experience, and 1.37 gives 219.2,
                // which becomes 219.
                var scale = (uint)Mathf.Max(1f, cost * share * Run.instance.compensatedDifficultyCoefficient);
                deathRewards.goldReward = scale;
                deathRewards.expReward = scale;
                deathRewards.bossDropTable = TakaItems.dropTable;
            }
        }

        [ConCommand(commandName = "tkboss_pattern", flags = ConVarFlags.SenderMustBeServer, helpText = "Taka boss dev: tkboss_pattern <Amaterasu|Chidori|Blade|Shuriken|Enton|Gaze|Execution|Sweep|Arm|Arrows|Kagutsuchi|Nagashi|SusArrow|SusHand|SusRain|EmsShield|EmsCharge|EmsKagutsuchi> =the rival's next pattern, whatever its rules say")]
        private static void CCPattern(ConCommandArgs args)
        {
            TakaBossBrain.Pattern pattern;
            // TryParse ignores case. If there is no argument or it does not match, the valid names
            // are printed and nothing changes.
            if (args.Count == 0 || !Enum.TryParse(args[0], true, out pattern))
            {
                Debug.Log("[SasukeMangekyou] tkboss_pattern <" + string.Join("|", Enum.GetNames(typeof(TakaBossBrain.Pattern))) + ">");
                return;
            }
            // This only sets the brain's static forced field. How and when it is used depends on
            // TakaBossBrain.
            TakaBossBrain.forced = pattern;
            Debug.Log("[SasukeMangekyou] the rival's next pattern: " + pattern);
        }

        [ConCommand(commandName = "tkboss_hurt", flags = ConVarFlags.SenderMustBeServer, helpText = "Taka boss dev: tkboss_hurt [share] = the rival takes that share of his health (0.1 by default) from the first player, unblockable (his first bar still can't kill him)")]
        private static void CCHurt(ConCommandArgs args)
        {
            // With no argument the share is 0.1 of fullCombinedHealth, which counts shields. For
            // example, 5000 gives 500 damage.
            var share = args.Count > 0 ? args.GetArgFloat(0) : 0.1f;
            // The first player's body is the attacker if there is one. Otherwise the attacker is
            // null.
            var player = PlayerCharacterMasterController.instances.Count > 0 ? PlayerCharacterMasterController.instances[0].master : null;
            var attackerGo = player && player.GetBody() ? player.GetBody().gameObject : null;
            // The instance list is copied first, because the damage below can kill a body and
            // change the live list while it is being looped over.
            foreach (var body in new List<CharacterBody>(CharacterBody.readOnlyInstancesList))
            {
                if (!IsBoss(body) || !body.healthComponent || !body.healthComponent.alive) continue;
                // BypassBlock makes Read let this hit through even with the eye lit. A proc
                // coefficient of 0 means the hit triggers no item effects.
                body.healthComponent.TakeDamage(new DamageInfo { attacker = attackerGo, inflictor = attackerGo, damage = body.healthComponent.fullCombinedHealth * share, position = body.corePosition, procCoefficient = 0f, damageType = DamageType.BypassBlock | DamageType.BypassArmor });
                Debug.Log("[SasukeMangekyou] the rival: " + body.healthComponent.combinedHealth.ToString("0") + "/" + body.healthComponent.fullCombinedHealth.ToString("0") + (body.HasBuff(readBuff) ? ", his eye lit" : ""));
            }
        }

        [ConCommand(commandName = "tkboss_read", flags = ConVarFlags.SenderMustBeServer, helpText = "Taka boss dev: tkboss_read = the rival's eye lit now (the next big blow is read)")]
        private static void CCRead(ConCommandArgs args)
        {
            foreach (var body in CharacterBody.readOnlyInstancesList)
                if (IsBoss(body)) body.GetComponent<TakaBossBrain>()?.LightEye();
            Debug.Log("[SasukeMangekyou] the rival's eye is lit");
        }

        #endregion
    }
}
