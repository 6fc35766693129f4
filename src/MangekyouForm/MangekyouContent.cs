/*
 * Turns Sasuke into a gauge-driven transformation and registers it with the shared form
 * controller. Init binds the toggle key, creates buffs, network sounds, effects, four skills and
 * their entity states, then builds a FormDefinition with a 100-point gauge, a 25-point entry
 * threshold and a drain of 5 per second. Server hooks fill the gauge from his damage, kills and
 * perfect dodges. While he is transformed, a stat hook speeds him up and TryPrecognition can
 * reject hits. Leaving with an empty gauge blinds him, and gauge that is left over feeds his
 * running Amaterasu burns. Init has to run before the hooks matter, since IsHim and IsTransformed
 * return false while the definition and buffs are still null.
 */
using System;
using BepInEx.Configuration;
using EntityStates;
using RoR2;
using RoR2.Skills;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using R2API;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm
{
    // Sasuke's Mangekyou form: a gauge-driven transformation with its own kit, buffs and effects.
    public static class MangekyouContent
    {
        /// <summary>
        /// IsHim compares each body's definition against this exact instance, so the gauge hooks
        /// add nothing until Init has assigned it.
        /// </summary>
        public static FormDefinition definition;
        /// <summary>
        /// IsTransformed tests for formBuff and IsBlind tests for blindBuff; the precognition pair
        /// separates the 3-second cooldown from the short dodge marker.
        /// </summary>
        public static BuffDef formBuff, gaugeBuff, precognitionCooldownBuff, precognitionDodgeBuff, genjutsuBuff, blindBuff;

        /// <summary>
        /// Five-step combo with a 0.6-second grace between steps; both values are set in
        /// CreateSkills.
        /// </summary>
        public static SteppedSkillDef kusanagi;
        public static SkillDef genjutsu, execution, stare;

        public static GameObject waveEffect, genjutsuBurstEffect, darkHitEffect, slashMarkEffect, executionFlashEffect, auraPrefab, genjutsuMarkPrefab;
        public static NetworkSounds darkHitSoundEvent, slashSoundEvent, genjutsuSoundEvent, blindSoundEvent, slamSoundEvent;
        public static ConfigEntry<KeyboardShortcut> key;

        /// <summary>
        /// Kept so CreateSkills and the Load helpers can read it after Init stores it.
        /// </summary>
        static AssetBundle bundle;

        public static void Init(AssetBundle assetBundle, string bodyName)
        {
            // Must be stored before CreateEffects and CreateSkills run, because both read the
            // static field rather than the parameter.
            bundle = assetBundle;
            key = Config.BindAndOptions("Mangekyou", "Form key", new KeyboardShortcut(KeyCode.X),
                "The key that awakens Taka Sasuke's Mangekyo once its gauge holds a quarter, and puts it to rest again", false);

            Color red = new Color(0.8f, 0.08f, 0.12f);
            // The same sprite serves as formBuff's icon and the definition's icon.
            Sprite icon = assetBundle.LoadAsset<Sprite>("texSasukeMangekyouTransformIcon");

            formBuff = Content.CreateAndAddBuff("SasukeMangekyouAwakened", icon, red, false, false);
            // Hidden buffs still work as state flags but are not shown among the body's buff
            // icons.
            formBuff.isHidden = true;
            gaugeBuff = Content.CreateAndAddBuff("SasukeMangekyouGauge", null, red, true, false);
            gaugeBuff.isHidden = true;
            precognitionCooldownBuff = Content.CreateAndAddBuff("SasukePrecognitionCooldown", null, Color.gray, false, false);
            precognitionCooldownBuff.isHidden = true;
            precognitionDodgeBuff = Content.CreateAndAddBuff("SasukePrecognitionDodge", null, red, false, false);
            precognitionDodgeBuff.isHidden = true;
            genjutsuBuff = Content.CreateAndAddBuff("SasukeGenjutsu", assetBundle.LoadAsset<Sprite>("texSasukeGenjutsuIcon"), red, false, true);
            blindBuff = Content.CreateAndAddBuff("SasukeMangekyouBlind", assetBundle.LoadAsset<Sprite>("texSasukeBlindIcon"), Color.gray, false, false);

            darkHitSoundEvent = Content.CreateAndAddNetworkSounds(SasukeSounds.kusanagiHit);
            slashSoundEvent = Content.CreateAndAddNetworkSounds(MangekyouSounds.finisherSlash);
            genjutsuSoundEvent = Content.CreateAndAddNetworkSounds(MangekyouSounds.genjutsu);
            // Uses the same literal event name as MangekyouSounds.blind.
            blindSoundEvent = Content.CreateAndAddNetworkSounds("Play_item_use_tonic_debuff");
            slamSoundEvent = Content.CreateAndAddNetworkSounds(MangekyouSounds.diveLand);

            // Effects and skills must exist before the initializer below, because it copies
            // auraPrefab and the skill defs by value; building them later would leave those
            // definition fields null.
            CreateEffects();
            CreateSkills();
            AddStates();

            // At 5 per second a full 100-point gauge lasts 20 seconds, and entering at the
            // 25-point minimum leaves 5 seconds.
            definition = new FormDefinition
            {
                bodyName = bodyName,
                formBuff = formBuff,
                gaugeBuff = gaugeBuff,
                gaugeMax = 100f,
                enterThreshold = 25f,
                drainPerSecond = 5f,
                key = key,
                primary = kusanagi,
                secondary = genjutsu,
                utility = execution,
                special = stare,
                modelScale = 1.0f,
                cameraPosition = Vector3.zero,
                auraPrefab = auraPrefab,
                auraChild = "Chest",
                nameToken = "QUANENIA_SASUKEMANGEKYOU_MANGEKYOU_NAME",
                descriptionToken = "QUANENIA_SASUKEMANGEKYOU_MANGEKYOU_DESCRIPTION",
                icon = icon,
                color = red,
                enterState = () => new MangekyouAwaken(),
                exitState = () => new MangekyouRevert(),
                onServerEnter = OnServerEnter,
                onServerExit = OnServerExit,
                onServerLeftover = OnServerLeftover,
            };
            FormController.Register(definition);
            FormMastery.Init();
        }

        public static void AddHooks()
        {
            // These two hooks, together with OnPerfectDodge, are the only sources of gauge in this
            // file.
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
            FormHud.Init();
            FormMastery.AddHooks();
            // DamageMeter, FullIgnite and HitStop share one predicate, which matches any body that
            // has some form definition, not only this one.
            DamageMeter.Init("Sasuke (Taka)", body => FormController.DefinitionOf(body) != null);
            // Labels Amaterasu burn ticks so the meter can report them apart from direct hits;
            // every other hit gets a null tag.
            DamageMeter.tag = info => AmaterasuBurn.IsTick(info) ? "Amaterasu burn" : null;
            DamageMeter.stageNote = AmaterasuStats.Report;
            FullIgnite.Init(body => FormController.DefinitionOf(body) != null);
            HitStop.Init(body => FormController.DefinitionOf(body) != null);
            BlindOverlay.Init();
            DodgeFlash.Init();
        }

        /// <summary>
        /// Null-safe: returns false for a missing body, or before Init has created the buff.
        /// </summary>
        public static bool IsTransformed(CharacterBody body) => body && formBuff && body.HasBuff(formBuff);
        public static bool IsBlind(CharacterBody body) => body && blindBuff && body.HasBuff(blindBuff);

        /// <summary>
        /// Unlike IsTransformed, this identifies him by his registered definition whether or not he
        /// is transformed.
        /// </summary>
        static bool IsHim(CharacterBody body) => body && definition != null && FormController.DefinitionOf(body) == definition;

        // Entering the form makes the precognition dodge ready again.
        static void OnServerEnter(CharacterBody body)
        {
            // Clearing the cooldown means the first qualifying hit after entering can be rejected
            // by TryPrecognition.
            body.ClearTimedBuffs(precognitionCooldownBuff);
        }

        // A Mangekyou form that runs its gauge dry blinds him.
        static void OnServerExit(CharacterBody body)
        {
            // A value at or below 0.01 counts as empty to absorb float drift; reverting with gauge
            // to spare skips the blind.
            FormGauge gauge = FormGauge.Of(body);
            if (gauge && gauge.value <= 0.01f && body.healthComponent && body.healthComponent.alive)
            {
                // For these 6 seconds, OnPerfectDodge, OnServerDamageDealt and OnCharacterDeath
                // add no gauge.
                body.AddTimedBuff(blindBuff, 6f);
                EffectManager.SimpleSoundEffect(blindSoundEvent.index, body.corePosition, true);
            }
            // Runs on every exit, whether or not he was blinded.
            AmaterasuFlames.Trim(body.gameObject);
        }

        // Gauge left over feeds the Amaterasu burns he still has going.
        static void OnServerLeftover(CharacterBody body, float left)
        {
            // Scans every body, and each unextinguished burn he owns gains the leftover
            // one-for-one, so 12 gauge left adds 12 intensity to each of his burns.
            foreach (CharacterBody target in CharacterBody.readOnlyInstancesList)
            {
                AmaterasuBurn burn = target ? target.GetComponent<AmaterasuBurn>() : null;
                if (burn && !burn.extinguished && burn.attacker == body.gameObject)
                    burn.intensity += left * 1f;
            }
        }

        // Attack and move speed while transformed.
        static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Each multiplier gets +0.15 additively; with no other bonuses, move and attack speed
            // become 1.15 times base.
            if (!IsTransformed(sender)) return;
            args.moveSpeedMultAdd += 0.15f;
            args.attackSpeedMultAdd += 0.15f;
        }

        // Awakening sends out a wave: enemies in range get the sharingan mark and a short stun.
        public static void ServerAwakenWave(CharacterBody body)
        {
            if (!NetworkServer.active || !body) return;
            // A body without a team component is treated as Player, so enmity is judged against
            // the player team.
            TeamIndex team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
            Vector3 center = body.corePosition;
            float waveRadius = 25f;
            foreach (CharacterBody target in CharacterBody.readOnlyInstancesList)
            {
                if (!target || target == body || !target.healthComponent || !target.healthComponent.alive || !target.teamComponent
                    || !TeamManager.IsTeamEnemy(team, target.teamComponent.teamIndex))
                    continue;
                // Compares squared distances to skip the square root: 25 m becomes 625.
                if ((target.corePosition - center).sqrMagnitude > waveRadius * waveRadius) continue;
                target.AddTimedBuff(SasukeBuffs.sharinganMarkBuff, 6f);
                SetStateOnHurt stateOnHurt = target.GetComponent<SetStateOnHurt>();
                // Targets that cannot be stunned still receive the 6-second mark, but nothing
                // replaces the stun.
                if (stateOnHurt && stateOnHurt.canBeStunned)
                    stateOnHurt.SetStun(0.6f);
            }
            if (waveEffect)
                EffectManager.SpawnEffect(waveEffect, new EffectData { origin = body.footPosition, scale = waveRadius }, true);
        }

        // The genjutsu brands its target: extra damage from his hits, the sharingan mark, and a stun,
        // or a heavy slow on targets that cannot be stunned.
        public static void ServerGenjutsu(CharacterBody caster, CharacterBody victim)
        {
            // Dead or missing victims get nothing, including no burst effect.
            if (!NetworkServer.active || !victim || !victim.healthComponent || !victim.healthComponent.alive) return;
            victim.AddTimedBuff(genjutsuBuff, 3f);
            victim.AddTimedBuff(SasukeBuffs.sharinganMarkBuff, 6f);
            SetStateOnHurt stateOnHurt = victim.GetComponent<SetStateOnHurt>();
            if (stateOnHurt && stateOnHurt.canBeStunned)
                stateOnHurt.SetStun(3f);
            else
                victim.AddTimedBuff(RoR2Content.Buffs.Slow60, 3f);
            if (genjutsuBurstEffect)
                EffectManager.SpawnEffect(genjutsuBurstEffect, new EffectData { origin = victim.corePosition, scale = Mathf.Max(1f, victim.radius) }, true);
        }

        // Genjutsu targets take more from his hits; a marked target struck by an igniting primary burns with Amaterasu instead.
        public static void OnHisHit(HealthComponent victim, DamageInfo damageInfo, CharacterBody attacker)
        {
            // A 100-damage hit on a genjutsu target becomes 130, applied before the ignite check
            // below.
            if (victim.body && genjutsuBuff && victim.body.HasBuff(genjutsuBuff))
                damageInfo.damage *= 1.3f;
            // Both bits are required: an ignite flag alone, or a primary hit without it, leaves
            // the damage type untouched.
            if ((damageInfo.damageType.damageType & DamageType.IgniteOnHit) != 0 && (damageInfo.damageType.damageSource & DamageSource.Primary) != 0)
            {
                // The ignite is stripped from every such hit, so unmarked targets do not burn at
                // all; only marked ones are passed to AmaterasuFlames.Ignite, with the hit's crit
                // flag.
                damageInfo.damageType.damageType &= ~DamageType.IgniteOnHit;
                if (victim.body && victim.body.HasBuff(SasukeBuffs.sharinganMarkBuff))
                    AmaterasuFlames.Ignite(attacker.gameObject, victim, damageInfo.crit, false, true);
            }
        }

        // While transformed he reads an incoming hit and rejects it, then has to wait before the next one.
        public static bool TryPrecognition(HealthComponent health, DamageInfo damageInfo)
        {
            // A null health component gives a null body, which IsTransformed rejects before
            // anything touches the body.
            CharacterBody body = health ? health.body : null;
            if (!IsTransformed(body) || body.HasBuff(precognitionCooldownBuff) || damageInfo.rejected || damageInfo.damage <= 0f)
                return false;
            // Already invincible: the hit is left alone and the cooldown is not spent.
            if (body.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
                return false;
            // Damage-over-time ticks and hits flagged to bypass one-shot protection always go
            // through.
            if ((damageInfo.damageType.damageType & (DamageType.BypassOneShotProtection | DamageType.DoT)) != 0)
                return false;
            // Hits with no attacker and hits from himself are never dodged.
            if (!damageInfo.attacker || damageInfo.attacker == body.gameObject)
                return false;
            // A rejection starts a 3-second cooldown, a 0.3-second dodge marker, a 2-second
            // counter window and 0.2 seconds of invincibility; that invincibility makes the check
            // above refuse follow-up hits in the same burst.
            damageInfo.rejected = true;
            body.AddTimedBuff(precognitionCooldownBuff, 3f);
            body.AddTimedBuff(precognitionDodgeBuff, 0.3f);
            body.AddTimedBuff(SasukeBuffs.counterBuff, 2f);
            body.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.2f);
            return true;
        }

        // A perfect dodge feeds the gauge, but only while he is neither transformed nor blind.
        public static void OnPerfectDodge(CharacterBody body)
        {
            // At 10 per dodge, three perfect dodges cover the 25-point entry threshold.
            if (!IsTransformed(body) && !IsBlind(body)) FormGauge.Add(body, 10f);
        }

        static void OnServerDamageDealt(DamageReport report)
        {
            if (!NetworkServer.active || report is null || report.damageInfo is null) return;
            CharacterBody body = report.attackerBody;
            // Gauge from damage only builds outside the form and outside blindness; hits on
            // himself do not count.
            if (!IsHim(body) || body == report.victimBody || IsTransformed(body) || IsBlind(body)) return;
            if ((report.damageInfo.damageType.damageType & DamageType.DoT) != 0) return;
            // Scaled by proc coefficient: a 1.0 hit adds 0.5, so fifty such hits reach the
            // threshold, and a 0.5 hit adds 0.25.
            FormGauge.Add(body, 0.5f * report.damageInfo.procCoefficient);
        }

        // Kills feed the gauge: bosses most, elites less, everything else a little.
        static void OnCharacterDeath(DamageReport report)
        {
            // Unlike the damage and dodge paths, there is no transformed check here, so kills also
            // add gauge while he is in the form.
            if (!NetworkServer.active || report is null || !IsHim(report.attackerBody) || IsBlind(report.attackerBody)) return;
            CharacterBody victim = report.victimBody;
            // A champion or boss gives 25, enough for the threshold in one kill; an elite gives
            // 10; anything else, including a missing victim, gives 3.
            float gauge = victim && (victim.isChampion || victim.isBoss) ? 25f
                : victim && victim.isElite ? 10f
                : 3f;
            FormGauge.Add(report.attackerBody, gauge);
        }

        static void CreateSkills()
        {
            string t = "QUANENIA_SASUKEMANGEKYOU_";
            // Runs on the Weapon state machine, as genjutsu and stare do.
            kusanagi = Skills.CreateSkillDef<SlotSteppedSkillDef>(new SkillDefInfo("SasukeMangekyouAwakenedKusanagi", t + "MANGEKYOU_PRIMARY_NAME", t + "MANGEKYOU_PRIMARY_DESCRIPTION",
                bundle.LoadAsset<Sprite>("texSasukeAwakenedPrimaryIcon"), new SerializableEntityStateType(typeof(MangekyouPrimary)), "Weapon", true));
            kusanagi.stepCount = 5;
            kusanagi.stepGraceDuration = 0.6f;

            genjutsu = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SasukeMangekyouGenjutsu",
                skillNameToken = t + "MANGEKYOU_SECONDARY_NAME",
                skillDescriptionToken = t + "MANGEKYOU_SECONDARY_DESCRIPTION",
                skillIcon = bundle.LoadAsset<Sprite>("texSasukeGenjutsuIcon"),
                activationState = new SerializableEntityStateType(typeof(GenjutsuGaze)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = 6f,
                baseMaxStock = 1,
                isCombatSkill = true,
                mustKeyPress = true,
                cancelSprintingOnActivation = false
            });

            // Two charges that return one at a time every 4 seconds; it runs on the Body state
            // machine, so it does not take the Weapon machine the other three share.
            execution = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SasukeMangekyouExecution",
                skillNameToken = t + "MANGEKYOU_UTILITY_NAME",
                skillDescriptionToken = t + "MANGEKYOU_UTILITY_DESCRIPTION",
                skillIcon = bundle.LoadAsset<Sprite>("texSasukeExecutionIcon"),
                activationState = new SerializableEntityStateType(typeof(ShunshinExecution)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = 4f,
                baseMaxStock = 2,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                isCombatSkill = true,
                mustKeyPress = true,
                cancelSprintingOnActivation = false
            });

            stare = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SasukeMangekyouStare",
                skillNameToken = t + "MANGEKYOU_SPECIAL_NAME",
                skillDescriptionToken = t + "MANGEKYOU_SPECIAL_DESCRIPTION",
                skillIcon = bundle.LoadAsset<Sprite>("texSasukeStareIcon"),
                activationState = new SerializableEntityStateType(typeof(AmaterasuStare)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = 8f,
                baseMaxStock = 1,
                isCombatSkill = true,
                mustKeyPress = true,
                cancelSprintingOnActivation = false
            });
        }

        static void AddStates()
        {
            // Registers every state type the skills and the form's enter and exit factories
            // create, along with the awakened attack states.
            Content.AddEntityState(typeof(MangekyouAwaken));
            Content.AddEntityState(typeof(MangekyouRevert));
            Content.AddEntityState(typeof(MangekyouPrimary));
            Content.AddEntityState(typeof(AwakenedBlow));
            Content.AddEntityState(typeof(AwakenedAirSlash));
            Content.AddEntityState(typeof(AwakenedDive));
            Content.AddEntityState(typeof(GenjutsuGaze));
            Content.AddEntityState(typeof(GenjutsuApply));
            Content.AddEntityState(typeof(ShunshinExecution));
            Content.AddEntityState(typeof(AmaterasuStare));
        }

        static void CreateEffects()
        {
            waveEffect = LoadScaledEffect("SasukeGenjutsuWave", 1.2f);
            genjutsuBurstEffect = LoadScaledEffect("SasukeGenjutsuBurst", 1f);
            // The fade times here, 0.3 to 0.4 seconds, are the values passed to LightFade for each
            // effect.
            LightFade.AddTo(genjutsuBurstEffect, 0.4f);
            slashMarkEffect = LoadScaledEffect("SasukeSlashMark", 1f);
            LightFade.AddTo(slashMarkEffect, 0.3f);
            darkHitEffect = LoadEffect("SasukeDarkHit", 1f);
            executionFlashEffect = LoadEffect("SasukeExecutionFlash", 1f);
            LightFade.AddTo(executionFlashEffect, 0.35f);

            auraPrefab = LoadPrefab("SasukeMangekyouAura");

            // If the mark prefab is missing, LoadPrefab logs it, genjutsuMarkPrefab stays null and
            // no temporary visual is registered.
            GameObject mark = LoadPrefab("SasukeGenjutsuMark");
            if (mark)
            {
                genjutsuMarkPrefab = SasukeAssets.BodyVisual(mark);
                // Shows the mark on any body that carries genjutsuBuff, tied to the same buff that
                // ServerGenjutsu applies for 3 seconds.
                TempVisualEffectAPI.AddTemporaryVisualEffect(
                    genjutsuMarkPrefab,
                    body => body && genjutsuBuff && body.HasBuff(genjutsuBuff),
                    true);
            }
        }

        /// <summary>
        /// Logs a missing asset and still returns null, so every caller checks the result before
        /// using it.
        /// </summary>
        static GameObject LoadPrefab(string name)
        {
            GameObject prefab = bundle.LoadAsset<GameObject>(name);
            if (!prefab) Log.ErrorAssetBundle(name, bundle.name);
            return prefab;
        }

        static GameObject LoadEffect(string name, float lifetime)
        {
            GameObject effect = Asset.LoadEffect(bundle, name);
            if (effect)
            {
                // Sets the lifetime in seconds and opts the effect out of pooling.
                effect.GetComponent<DestroyOnTimer>().duration = lifetime;
                effect.GetComponent<VFXAttributes>().DoNotPool = true;
            }
            return effect;
        }

        static GameObject LoadScaledEffect(string name, float lifetime)
        {
            GameObject effect = LoadEffect(name, lifetime);
            // applyScale lets the EffectData.scale passed by ServerAwakenWave and ServerGenjutsu
            // resize the spawned effect.
            if (effect)
                effect.GetComponent<EffectComponent>().applyScale = true;
            return effect;
        }
    }

    /// <summary>
    /// The properties are evaluated on each read, so they always return what StormVoice.Sfx gives
    /// at that moment; the two constants are fixed event names.
    /// </summary>
    public static class MangekyouSounds
    {
        public const string awakenHumStop = "Stop_item_use_crit_loop";
        public const string blind = "Play_item_use_tonic_debuff";

        public static string awaken => StormVoice.Sfx(SasukeSfx.Awaken, "Play_item_use_crit_start");
        public static string revert => StormVoice.Sfx(SasukeSfx.Revert, "Play_item_use_crit_end");
        public static string genjutsu => StormVoice.Sfx(SasukeSfx.Genjutsu, "Play_item_proc_deathMark");
        public static string executionBlink => StormVoice.Sfx(SasukeSfx.Shunshin, "Play_imp_attack_blink");
        public static string executionCut => StormVoice.Sfx(SasukeSfx.ExecutionCut, "Play_merc_shift_slice");
        public static string heavySwing => StormVoice.Sfx(SasukeSfx.HeavySwing, "Play_merc_m1_hard_swing");
        public static string finisherSlash => StormVoice.Sfx(SasukeSfx.FinisherSlash, "Play_merc_shift_slice");
        public static string diveLand => StormVoice.Sfx(SasukeSfx.DiveLand, "Play_parent_attack1_slam");
    }
}
