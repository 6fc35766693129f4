/*
 * Sets up the Susanoo form and its server-side rules. Init loads buffs, network sounds, tinted
 * effects, skills and entity states. It then fills a FormDefinition whose callbacks FormController
 * runs on enter, exit, leftover gauge and visual changes. AddChoice builds the two form variants
 * and the unlockable and writes the choice back into both definitions; it uses the bundle stored
 * by Init, so Init must run first. AddHooks subscribes the damage, death and stat handlers. Hits
 * and kills on targets burning with his Amaterasu fill the shared gauge, and the stat hook grants
 * armour in form and slows while broken.
 */
namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    using System.Linq;
    using EntityStates;
    using RoR2;
    using RoR2.Skills;
    using SasukeMangekyouMod.Forms;
    using SasukeMangekyouMod.Modules;
    using SasukeMangekyouMod.Modules.Characters;
    using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
    using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
    using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
    using R2API;
    using RoR2.Networking;
    using UnityEngine;
    using UnityEngine.Networking;

    /// <summary>
    /// Susanoo: the armoured form. Registers its buffs, sounds, effects and skills, builds the
    /// form definition, and hooks the events that feed its gauge and adjust its stats.
    /// </summary>
    public static class SusanooContent
    {
        /// <summary>Susanoo's violet, used for the buff and the form's colour.</summary>
        public static readonly Color violet = new Color(0.62f, 0.32f, 1.0f);

        /// <summary>The body copy's parts, top to bottom.</summary>
        public static readonly string[] SusanooRenderers =
        {
            "SusanooBody", "SusanooEyes", "SusanooFire", "SusanooFlames", "SusanooArrow", "SusanooSword", "SusanooSwordFire",
        };

        /// <summary>The form's definition, registered with the form controller.</summary>
        public static FormDefinition definition;

        /// <summary>On for as long as the form is.</summary>
        public static BuffDef formBuff;

        /// <summary>The slowing debuff left behind when the form ends with an empty gauge.</summary>
        public static BuffDef brokenBuff;

        /// <summary>
        /// Made in Init. The arrow landings play arrowHitSoundEvent, and the break in OnServerExit
        /// plays breakSoundEvent.
        /// </summary>
        public static SasukeMangekyouMod.Modules.NetworkSounds hitSoundEvent;
        public static SasukeMangekyouMod.Modules.NetworkSounds arrowHitSoundEvent;
        public static SasukeMangekyouMod.Modules.NetworkSounds breakSoundEvent;

        /// <summary>
        /// Tinted clones made in CreateEffects; each is null when the effect it copies was not
        /// loaded.
        /// </summary>
        public static GameObject burstEffect;
        public static GameObject impactEffect;
        public static GameObject catchEffect;

        /// <summary>
        /// Made in CreateSkills and placed in the definition's four skill slots.
        /// </summary>
        public static SteppedSkillDef sword;
        public static SkillDef arrow;
        public static SkillDef hand;
        public static SkillDef volley;
        /// <summary>
        /// The two form variants, made in AddChoice.
        /// </summary>
        public static SkillDef mangekyouChoice;
        public static SkillDef choice;

        /// <summary>
        /// Set by SusanooUnlock.Init, which AddChoice calls.
        /// </summary>
        public static UnlockableDef unlockable;

        /// <summary>
        /// Kept from Init for Icon and AddChoice.
        /// </summary>
        private static AssetBundle bundle;

        /// <summary>Run once, from the character's own Init.</summary>
        public static void Init(AssetBundle assetBundle, string bodyName)
        {
            bundle = assetBundle;

            formBuff = Content.CreateAndAddBuff("SasukeSusanooArmed", Icon("texSusanooTransformIcon", "texSasukeMangekyouTransformIcon"), violet, false, false);
            // Hidden from the buff display; IsTransformed and the stat hook still read it.
            formBuff.isHidden = true;
            brokenBuff = Content.CreateAndAddBuff("SasukeSusanooBroken", Icon("texSusanooBrokenBuffIcon", "texSusanooTransformIcon"), new Color(0.5f, 0.4f, 0.65f), false, false);

            hitSoundEvent = Content.CreateAndAddNetworkSounds(SusanooSounds.hit);
            arrowHitSoundEvent = Content.CreateAndAddNetworkSounds(SusanooSounds.arrowHit);
            breakSoundEvent = Content.CreateAndAddNetworkSounds(SusanooSounds.shatter);

            // CreateEffects copies MangekyouContent and SasukeAssets effects, so those must
            // already be loaded.
            CreateEffects();
            // The arrow's look, before its skill def is made.
            SusanooArrowVisuals.Init(assetBundle);
            CreateSkills();
            AddStates();

            // choice is still null here if AddChoice has not run yet, and AddChoice fills it in
            // afterwards.
            definition = new FormDefinition
            {
                bodyName = bodyName,
                choice = choice,

                formBuff = formBuff,
                gaugeBuff = MangekyouContent.gaugeBuff,

                gaugeMax = 100f,
                enterThreshold = 25f,
                drainPerSecond = 5f,

                power = 1.63f,
                phasePower = new[] { 1.63f, 1.19f },

                key = MangekyouContent.key,

                primary = sword,
                secondary = arrow,
                utility = hand,
                special = volley,

                animatorParameter = "Susanoo",

                modelScale = 1.0f,

                cameraPosition = new Vector3(0f, 1.4f, -18f),
                cameraPivotOffset = 4.4f,

                auraPrefab = null,

                nameToken  = "QUANENIA_SASUKEMANGEKYOU_SUSANOO_NAME",
                descriptionToken = "QUANENIA_SASUKEMANGEKYOU_SUSANOO_DESCRIPTION",
                icon = Icon("texSusanooTransformIcon", "texSasukeMangekyouTransformIcon"),
                color = violet,

                enterState = () => new SusanooRise(),
                exitState = () => new SusanooFade(),

                onServerEnter = OnServerEnter,
                onServerExit = OnServerExit,
                onServerLeftover = OnServerLeftover,
                onVisuals = OnVisuals,
            };

            FormController.Register(definition);
        }

        /// <summary>
        /// Adds the form picker to the body: Mangekyou and Susanoo as two variants.
        /// </summary>
        public static void AddChoice(GameObject bodyPrefab)
        {
            string localKey = "QUANENIA_SASUKEMANGEKYOU_";

            mangekyouChoice = FormChoice.Variant(
                "SasukeMangekyouFormMangekyou",
                localKey + "MANGEKYOU_NAME",
                localKey + "MANGEKYOU_DESCRIPTION",
                bundle.LoadAsset<Sprite>("texSasukeMangekyouTransformIcon"));
            choice = FormChoice.Variant(
                "SasukeMangekyouFormSusanoo",
                localKey + "SUSANOO_NAME",
                localKey + "SUSANOO_DESCRIPTION",
                Icon("texSusanooTransformIcon", "texSasukeMangekyouTransformIcon"));

            // Must run before FormChoice.Add, which reads the unlockable it creates. The null
            // beside mangekyouChoice gives that variant no unlockable.
            SusanooUnlock.Init(choice.icon);
            FormChoice.Add(bodyPrefab, new[] { mangekyouChoice, choice }, new UnlockableDef[] { null, unlockable });

            // The checks let AddChoice run before or after the Inits, and Susanoo's Init copies
            // choice when it builds its definition.
            if (MangekyouContent.definition != null)
            {
                MangekyouContent.definition.choice = mangekyouChoice;
            }

            if (definition != null)
            {
                definition.choice = choice;
            }
        }

        public static void AddHooks()
        {
            // Meant to be called once, since each call adds the handlers again.
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            // Runs on each stat recalculation, which is why entering and exiting mark stats dirty.
            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
        }

        public static bool IsTransformed(CharacterBody body)
        {
            // False before Init has created formBuff.
            return body && formBuff && body.HasBuff(formBuff);
        }

        public static bool IsHim(CharacterBody body)
        {
            // Compares the body's registered definition with this one, so it is false for other
            // survivors and before Init.
            return body && definition != null && FormController.DefinitionOf(body) == definition;
        }

        /// <summary>
        /// Whether the victim is burning with Amaterasu lit by this attacker.
        /// </summary>
        public static bool BurningWithHis(GameObject attacker, CharacterBody victim)
        {
            AmaterasuBurn burn = victim ? victim.GetComponent<AmaterasuBurn>() : null;
            // Only a burn lit by this exact attacker object counts.
            return burn && burn.attacker == attacker;
        }

        /// <summary>
        /// Sets a target burning unless it already burns; if the normal ignite does not take, burns it
        /// for the given seconds instead.
        /// </summary>
        public static void Blaze(GameObject attacker, HealthComponent victim, bool crit, float seconds)
        {
            // Only the server ignites, and only living victims that have a body.
            if (!NetworkServer.active || !attacker || !victim || !victim.alive || !victim.body)
            {
                return;
            }

            // An existing burn from any attacker is left as it is and not restarted.
            if (victim.body.GetComponent<AmaterasuBurn>())
            {
                return;
            }

            // IgniteFor is used only when Ignite reports failure; from the arrows' burst it burns
            // for 6s.
            if (!AmaterasuFlames.Ignite(attacker, victim, crit, false, false))
            {
                AmaterasuFlames.IgniteFor(attacker, victim, seconds);
            }
        }

        private static void OnServerEnter(CharacterBody body)
        {
            // Entering clears any leftover break debuff.
            body.ClearTimedBuffs(brokenBuff);

            // Recalculated so the stat hook drops the slow of the cleared debuff.
            body.MarkAllStatsDirty();
        }

        /// <summary>
        /// Dropping the form with nothing left of the gauge is the break: a 6s debuff, a 20s guard lock,
        /// the shatter sound and a burst.
        /// </summary>
        private static void OnServerExit(CharacterBody body)
        {
            // Recalculated on every exit, broken or not, so the form's armour and slow go away.
            body.MarkAllStatsDirty();

            FormGauge gauge = FormGauge.Of(body);
            // 0.01 counts a gauge drained to almost nothing as empty, and a dead body gets no
            // break.
            if (gauge && gauge.value <= 0.01f && body.healthComponent && body.healthComponent.alive)
            {
                body.AddTimedBuff(brokenBuff, 6f);
                SusanooGuard.Lock(body.gameObject, 20f);
                EffectManager.SimpleSoundEffect(breakSoundEvent.index, body.corePosition, true);

                if (burstEffect)
                {
                    EffectManager.SpawnEffect(burstEffect, new EffectData
                    {
                        origin = body.corePosition,
                        scale = 4f,
                    }, true);
                }
            }
        }

        private static void OnServerLeftover(CharacterBody body, float left)
        {
            // Scales the leftover by 45: 10 left gives a recharge of 450.
            SusanooGuard.Recharge(body.gameObject, left * 45f);
        }

        /// <summary>
        /// Shows or hides the statue and its armour, and says the closing line when the form ends.
        /// </summary>
        private static void OnVisuals(CharacterBody body, Transform model, bool on)
        {
            // Stage 1 picks the larger armour and the Ems closing line; any other stage gets the
            // Susanoo ones.
            int stage = EmsContent.Stage(body);

            SusanooLook look = model ? model.GetComponent<SusanooLook>() : null;
            if (look)
            {
                look.Show(on, stage);
            }

            SusanooArmor armor = body ? body.GetComponent<SusanooArmor>() : null;
            if (armor)
            {
                // SetScale comes first. When turning on, Set then resizes with this stage's scale;
                // when already on, Set returns early and SetScale has already resized.
                armor.SetScale(stage == 1 ? 1.9f : 1.6f);
                armor.Set(on);
            }

            // Only when the form ends while alive, so dying in the form says nothing.
            if (!on && body && body.healthComponent && body.healthComponent.alive)
            {
                Modules.StormVoice.Say(body.gameObject, stage == 1 ? SasukeVoiceLines.EmsEnd : SasukeVoiceLines.SusanooEnd, 0.8f, true);
            }

        }

        /// <summary>
        /// In the form: armour and a slight slow. Broken: a heavier slow.
        /// </summary>
        private static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (!sender)
            {
                return;
            }

            if (IsTransformed(sender))
            {
                args.moveSpeedReductionMultAdd += 0.15f;
                args.armorAdd += 60.0f;
            }

            // Checked apart from the form, so both slows add up if both buffs are present.
            if (brokenBuff && sender.HasBuff(brokenBuff))
            {
                args.moveSpeedReductionMultAdd += 0.30f;
            }
        }

        /// <summary>
        /// Outside the form, his direct hits on targets burning with his fire charge the gauge by
        /// their proc coefficient. Damage over time and burn ticks do not count.
        /// </summary>
        private static void OnServerDamageDealt(DamageReport report)
        {
            if (!NetworkServer.active || report == null || report.damageInfo == null || !report.victimBody)
            {
                return;
            }

            CharacterBody attacker = report.attackerBody;
            // Hits on himself and hits made while transformed charge nothing.
            if (!IsHim(attacker) || attacker == report.victimBody || IsTransformed(attacker))
            {
                return;
            }

            DamageInfo info = report.damageInfo;
            // Zero-proc hits are skipped as well, besides the damage-over-time and burn-tick
            // cases.
            if ((info.damageType.damageType & DamageType.DoT) != 0 || info.procCoefficient <= 0f || AmaterasuBurn.IsTick(info))
            {
                return;
            }

            if (BurningWithHis(attacker.gameObject, report.victimBody))
            {
                // For example, a hit with proc coefficient 0.5 adds 0.5 to the gauge.
                FormGauge.Add(attacker, 1f * info.procCoefficient);
            }
        }

        /// <summary>
        /// A kill on a target burning with his fire charges the gauge: 25 for champions and bosses,
        /// 10 for elites, 3 otherwise.
        /// </summary>
        private static void OnCharacterDeath(DamageReport report)
        {
            if (!NetworkServer.active || report == null || !report.victimBody)
            {
                return;
            }

            CharacterBody attacker = report.attackerBody;
            // Unlike the damage hook, kills made while transformed still charge.
            if (!IsHim(attacker) || !BurningWithHis(attacker.gameObject, report.victimBody))
            {
                return;
            }

            CharacterBody victim = report.victimBody;
            // Champion or boss wins over elite: an elite boss gives 25, not 10.
            float charge = victim.isChampion || victim.isBoss ? 25f : victim.isElite ? 10f : 3f;
            FormGauge.Add(attacker, charge);
        }

        private static Sprite Icon(string name, string fallback)
        {
            // A missing sprite falls back to the second name; the result is null only if both are
            // missing.
            Sprite sprite = bundle.LoadAsset<Sprite>(name);
            return sprite ? sprite : bundle.LoadAsset<Sprite>(fallback);
        }

        /// <summary>
        /// The form's four skills: a stepped sword combo, the bow, the grab and the volley.
        /// </summary>
        private static void CreateSkills()
        {
            string s = "QUANENIA_SASUKEMANGEKYOU_";

            sword = Skills.CreateSkillDef<SlotSteppedSkillDef>(new SkillDefInfo(
                "SasukeSusanooSword",
                s + "SUSANOO_PRIMARY_NAME",
                s + "SUSANOO_PRIMARY_DESCRIPTION",
                Icon("texSusanooSwordIcon", "texSasukeAwakenedPrimaryIcon"),
                new SerializableEntityStateType(typeof(SusanooPrimary)),
                "Weapon",
                true));

            // Four swings, with a 0.7s grace to continue the combo before it restarts at the first
            // step.
            sword.stepCount = 4;
            sword.stepGraceDuration = 0.7f;

            // With stockToConsume 0, activating needs one stock ready but does not spend it by
            // itself. mustKeyPress false lets a held key start it again.
            arrow = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SasukeSusanooArrow",
                skillNameToken = s + "SUSANOO_SECONDARY_NAME",
                skillDescriptionToken = s + "SUSANOO_SECONDARY_DESCRIPTION",
                skillIcon = Icon("texSusanooArrowIcon", "texSasukeGenjutsuIcon"),
                activationState = new SerializableEntityStateType(typeof(SusanooArrowDraw)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = 5f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 0,
                isCombatSkill = true,
                mustKeyPress = false,
                cancelSprintingOnActivation = true,
            });

            // Runs on the Body state machine, unlike the other three, which run on Weapon.
            hand = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SasukeSusanooHand",
                skillNameToken = s + "SUSANOO_UTILITY_NAME",
                skillDescriptionToken = s + "SUSANOO_UTILITY_DESCRIPTION",
                skillIcon = Icon("texSusanooHandIcon", "texSasukeExecutionIcon"),
                activationState = new SerializableEntityStateType(typeof(SusanooHandGrab)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = 6f,
                baseMaxStock = 1,
                isCombatSkill = true,
                mustKeyPress = true,
                cancelSprintingOnActivation = true,
            });

            volley = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SasukeSusanooVolley",
                skillNameToken = s + "SUSANOO_SPECIAL_NAME",
                skillDescriptionToken = s + "SUSANOO_SPECIAL_DESCRIPTION",
                skillIcon = Icon("texSusanooVolleyIcon", "texSasukeStareIcon"),
                activationState = new SerializableEntityStateType(typeof(SusanooVolley)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = 8f,
                baseMaxStock = 1,
                isCombatSkill = true,
                mustKeyPress = true,
                cancelSprintingOnActivation = true,
            });
        }

        private static void AddStates()
        {
            Content.AddEntityState(typeof(SusanooRise));
            Content.AddEntityState(typeof(SusanooFade));
            Content.AddEntityState(typeof(SusanooPrimary));
            // Includes SusanooBlow and SusanooArrowShoot, which no skill def here starts, so they
            // are registered too.
            Content.AddEntityState(typeof(SusanooBlow));
            Content.AddEntityState(typeof(SusanooArrowDraw));
            Content.AddEntityState(typeof(SusanooArrowShoot));
            Content.AddEntityState(typeof(SusanooHandGrab));
            Content.AddEntityState(typeof(SusanooVolley));
        }

        private static void CreateEffects()
        {
            // The effects' purple, brighter than the buff's violet.
            Color violet = new Color(0.85f, 0.28f, 1f);

            // Mangekyou's own wave, tinted, for the rise.
            burstEffect = Tinted(MangekyouContent.waveEffect, "SasukeSusanooBurst", violet, 1f);
            // Null whenever its source effect is missing, like the other two.
            impactEffect = Tinted(SasukeAssets.hitSparkEffect, "SasukeSusanooImpact", violet, 1f);
            catchEffect = Tinted(MangekyouContent.genjutsuBurstEffect, "SasukeSusanooCatch", violet, 1f);

            // Each clone needs its own effect def to be spawnable.
            foreach (GameObject prefab in new[] { burstEffect, impactEffect, catchEffect })
            {
                if (prefab)
                {
                    // Skipped for a null clone, so a missing source leaves that effect without a
                    // def.
                    Content.CreateAndAddEffectDef(prefab);
                }
            }
        }

        /// <summary>
        /// A recoloured, unpooled clone of a VFX prefab: particles, lights and material colours are
        /// turned to the given colour, keeping their alpha.
        /// </summary>
        public static GameObject Tinted(GameObject prefab, string name, Color color, float alpha)
        {
            if (!prefab)
            {
                return null;
            }

            // false: the clone is not registered for networking.
            GameObject clone = PrefabAPI.InstantiateClone(prefab, name, false);
            VFXAttributes attributes = clone.GetComponent<VFXAttributes>();
            if (attributes)
            {
                // Unpooled, so each spawn is a new instance of the recoloured clone.
                attributes.DoNotPool = true;
            }

            foreach (ParticleSystem system in clone.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = system.main;
                Color start = main.startColor.color;
                // Keeps the original start alpha, times alpha; with alpha 1 only the colour
                // changes.
                main.startColor = new Color(color.r, color.g, color.b, start.a * alpha);

                // Gradients carry their own reds: recolour them without touching the fade.
                ParticleSystem.ColorOverLifetimeModule colourOverLifetime = system.colorOverLifetime;
                if (colourOverLifetime.enabled)
                {
                    Gradient recoloured = new Gradient();
                    Gradient gradient = colourOverLifetime.color.gradient;
                    // White colour keys let the new start colour show through unchanged. Without a
                    // gradient, a fade from opaque to clear is used.
                    recoloured.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) }, gradient != null ? gradient.alphaKeys : new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
                    colourOverLifetime.color = recoloured;
                }
            }

            foreach (Light light in clone.GetComponentsInChildren<Light>(true))
            {
                light.color = color;
            }

            // Materials last: the clone shares the original's asset, so instancing has to happen here.
            foreach (Renderer renderer in clone.GetComponentsInChildren<Renderer>(true))
            {
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    Material material = materials[i];
                    if (!material)
                    {
                        continue;
                    }

                    // The copy is renamed with a Violet suffix and replaces the entry in the array
                    // written back below.
                    Material instance = new Material(material);
                    instance.name = material.name + "Violet";
                    material = instance;

                    foreach (string property in new[] { "_TintColor", "_Color", "_EmissionColor" })
                    {
                        if (!material.HasProperty(property))
                        {
                            continue;
                        }

                        Color original = material.GetColor(property);
                        // Scales by the brightest channel to keep brightness: (0.4, 0.2, 0.1, 0.7)
                        // tinted with (0.85, 0.28, 1) becomes (0.34, 0.112, 0.4, 0.7).
                        float peak = Mathf.Max(original.r, Mathf.Max(original.g, original.b));
                        material.SetColor(property, new Color(color.r * peak, color.g * peak, color.b * peak, original.a));
                    }

                    materials[i] = material;
                }

                // sharedMaterials returns a copy of the array, so the edited array has to be
                // assigned back.
                renderer.sharedMaterials = materials;
            }

            return clone;
        }
    }
}
