/*
 * Static setup and helpers for the Susanoo branch. Init creates four hidden buffs, adds the
 * subtitle tokens in English and two Spanish locales, and hooks stat recalculation. Stage reads
 * the stage back from two of those buffs, SetStage writes them on the server, and marking stats
 * dirty makes Stats apply the matching modifiers. Setup adds the branch, armor and look components
 * to the body prefab and appends a sniper weak point at the chest. forcedBranch is set by the
 * console command and read when TakaBossBranch draws the branch.
 */
using KizunaMod;
using R2API;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // the rival's Susanoo branch: hidden buffs mark his Susanoo stage (the armed Susanoo or the
    // Eternal Mangekyō one), change his stats and name his subtitles; a sniper weak point is
    // added on his chest, and a dev command can force the branch.
    public static class TakaBossSusanoo
    {
        private const string TOKEN = "QUANENIA_SASUKEMANGEKYOU_BOSS_";

        public static readonly Color violet = new Color(0.62f, 0.32f, 1f);

        /// <summary>
        /// susBuff and emsBuff carry the stage; brokenBuff and shieldBuff are read here only
        /// through Broken and Shielding.
        /// </summary>
        public static BuffDef susBuff, emsBuff, brokenBuff, shieldBuff;
        // dev override (tkboss_branch): "susanoo", "mangekyou", or null for a coin flip
        internal static string forcedBranch;

        public static void Init()
        {
            // hidden: they mark state and are not shown on the HUD
            susBuff = Hidden("SasukeMangekyouBossSusanoo", violet);
            emsBuff = Hidden("SasukeMangekyouBossEms", violet);
            brokenBuff = Hidden("SasukeMangekyouBossRibcageBroken", new Color(0.4f, 0.2f, 0.6f));
            shieldBuff = Hidden("SasukeMangekyouBossShield", violet);
            AddTokens();
            // Each Init call adds Stats to the event again, so calling it twice would apply the
            // modifiers twice.
            RecalculateStatsAPI.GetStatCoefficients += Stats;
        }

        // in Susanoo: less health, more armor and damage, slower
        private static void Stats(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Only bodies TakaBoss.IsBoss accepts are changed; stage 0 matches no case and leaves
            // all stats untouched.
            if (!TakaBoss.IsBoss(sender)) return;
            switch (Stage(sender))
            {
                // Health is multiplied while the other stats are added: a 1000 health total
                // becomes 600 in stage 1 and 800 in stage 2.
                case 1: args.healthTotalMult *= 0.6f; args.armorAdd += 10f; args.damageMultAdd += 0.15f; args.moveSpeedMultAdd += -0.31f; break;
                case 2: args.healthTotalMult *= 0.8f; args.armorAdd += 20f; args.damageMultAdd += 0.25f; args.moveSpeedMultAdd += -0.38f; break;
            }
        }

        internal static string SusSubtitle => "QUANENIA_SASUKEMANGEKYOU_BOSS_SUSANOO_SUBTITLE";
        internal static string EmsSubtitle => "QUANENIA_SASUKEMANGEKYOU_BOSS_EMS_SUBTITLE";

        private static void AddTokens()
        {
            Modules.Language.Add("QUANENIA_SASUKEMANGEKYOU_BOSS_SUSANOO_SUBTITLE", "Armed Susanoo");
            Modules.Language.Add("QUANENIA_SASUKEMANGEKYOU_BOSS_EMS_SUBTITLE", "Eternal Mangekyo Susanoo");
            // The English calls pass no language, and both Spanish locales get the same two
            // strings.
            foreach (string lang in new[] { "es-419", "es-ES" })
            {
                Modules.Language.Add("QUANENIA_SASUKEMANGEKYOU_BOSS_SUSANOO_SUBTITLE", "Susanoo armado", lang);
                Modules.Language.Add("QUANENIA_SASUKEMANGEKYOU_BOSS_EMS_SUBTITLE", "Susanoo del Mangekyō Eterno", lang);
            }
        }

        private static BuffDef Hidden(string name, Color color)
        {
            BuffDef def = Modules.Content.CreateAndAddBuff(name, null, color, false, false);
            def.isHidden = true;
            return def;
        }

        // the branch, armor and look components, the shared Susanoo armor and look, and a
        // sniper weak point on his chest
        public static void Setup(GameObject bodyPrefab)
        {
            bodyPrefab.AddComponent<TakaBossBranch>();
            bodyPrefab.AddComponent<TakaBossArmor>();
            bodyPrefab.AddComponent<TakaBossSusanooLook>();
            // SusanooArmor and SusanooLook are added only if missing, so a prefab that already has
            // them keeps a single copy.
            if (!bodyPrefab.GetComponent<SusanooArmor>()) bodyPrefab.AddComponent<SusanooArmor>();
            ModelLocator locator = bodyPrefab.GetComponent<ModelLocator>();
            Transform model = locator ? locator.modelTransform : null;
            // Without a model there is no look and no weak point.
            if (!model) return;
            if (!model.GetComponent<SusanooLook>()) model.gameObject.AddComponent<SusanooLook>();
            AddWeakPoint(bodyPrefab, model);
        }

        private static void AddWeakPoint(GameObject bodyPrefab, Transform model)
        {
            ChildLocator children = model.GetComponent<ChildLocator>();
            Transform chest = children ? children.FindChild("Chest") : null;
            HurtBoxGroup group = model.GetComponent<HurtBoxGroup>();
            HealthComponent health = bodyPrefab.GetComponent<HealthComponent>();
            // It bails out with a warning if the chest, hurtbox group or health component is
            // missing, leaving the group as it was.
            if (!chest || !group || !health) { Log.Warning("the Taka rival: no chest or hurtbox group for Sasuke's weak point"); return; }
            GameObject point = new GameObject("SasukeWeakPoint") { layer = LayerIndex.entityPrecise.intVal };
            point.transform.SetParent(chest, false);
            SphereCollider shape = point.AddComponent<SphereCollider>();
            shape.radius = 0.75f;
            shape.enabled = false;
            HurtBox box = point.AddComponent<HurtBox>();
            // tied to the body's health and the model's hurtbox group
            box.healthComponent = health;
            box.hurtBoxGroup = group;
            box.isBullseye = false;
            box.isSniperTarget = true;
            box.damageModifier = HurtBox.DamageModifier.SniperTarget;
            // The group's array is grown by one: a group of 3 boxes becomes 4, with the new box at
            // index 3. indexInGroup is set to that same 3 so they agree.
            HurtBox[] boxes = group.hurtBoxes ?? new HurtBox[0];
            HurtBox[] extended = new HurtBox[boxes.Length + 1];
            boxes.CopyTo(extended, 0);
            extended[boxes.Length] = box;
            box.indexInGroup = (short)boxes.Length;
            group.hurtBoxes = extended;
        }

        public static int Stage(CharacterBody body)
        {
            if (!body) return 0;
            // EMS is checked first, so if both buffs are ever present the stage reads 2.
            if (emsBuff && body.HasBuff(emsBuff)) return 2;
            if (susBuff && body.HasBuff(susBuff)) return 1;
            return 0;
        }

        public static bool Broken(CharacterBody body) => body && brokenBuff && body.HasBuff(brokenBuff);

        public static bool Shielding(CharacterBody body) => body && shieldBuff && body.HasBuff(shieldBuff);

        /// <summary>
        /// Moves him to Susanoo stage 0 (off), 1 (armed Susanoo) or 2 (EMS), clearing the other.
        /// Server side; clients see it through the buffs.
        /// </summary>
        public static void SetStage(CharacterBody body, int stage)
        {
            if (!NetworkServer.active || !body) return;
            // Any stage other than 1 or 2, such as 0, removes both buffs.
            Set(body, susBuff, stage == 1);
            Set(body, emsBuff, stage == 2);
            body.MarkAllStatsDirty();
        }

        internal static void Set(CharacterBody body, BuffDef buff, bool on)
        {
            if (!buff || !body) return;
            // Adds only when missing and removes only when present, so repeated calls keep a
            // single stack.
            if (on && !body.HasBuff(buff)) body.AddBuff(buff);
            else if (!on && body.HasBuff(buff)) body.RemoveBuff(buff);
        }

        [ConCommand(commandName = "tkboss_branch", flags = ConVarFlags.ExecuteOnServer, helpText = "Taka boss dev: tkboss_branch <mangekyou|susanoo|random> = the rival's next second phase (as his first bar empties: the Mangekyō or the Susanoo branch)")]
        private static void CCBranch(ConCommandArgs args)
        {
            // The word is lowercased, and "random", no argument or any unknown word all clear
            // forcedBranch to null, which means a coin flip.
            string pick = args.Count > 0 ? args[0].ToLowerInvariant() : "random";
            forcedBranch = pick == "mangekyou" || pick == "susanoo" ? pick : null;
            Debug.Log($"[SasukeMangekyou] the rival's next branch: {forcedBranch ?? "random"}");
        }
    }
}
