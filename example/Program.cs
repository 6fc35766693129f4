// The example: plays the host around the real plug-in and prints what happened.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using SasukeMangekyouMod.Forms;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;
using Console = System.Console;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Main loads the plug-in once, prints what it registered, then plays a stage; it returns 1
    /// when the engine logged any errors and prints only the first five of them.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Host.Load();
            PrintRegistered();
            PlaySkillsAndForm();
            Console.WriteLine(Engine.errors.Count == 0 ? "\nno engine errors" : $"\n{Engine.errors.Count} engine errors:\n" + string.Join("\n", Engine.errors.Take(5)));
            return Engine.errors.Count == 0 ? 0 : 1;
        }

        static void PrintRegistered()
        {
            Console.WriteLine("== content registered by the plug-in ==");
            // First throws if no loaded pack holds a body prefab with the survivor's name, so the
            // example stops here when that body was not registered.
            var pack = ContentManager.allLoadedContentPacks.First(p => p.bodyPrefabs.Any(b => b.name == Host.SasukeBody));
            // The pack's first survivor def is taken as this survivor's.
            var survivor = pack.survivorDefs.First();
            Console.WriteLine($"survivor: {survivor.cachedName} body {survivor.bodyPrefab.name} display {(survivor.displayPrefab ? survivor.displayPrefab.name : "none")}"
                + $" — {Language.GetString(survivor.displayNameToken)}");
            Console.WriteLine("bodies: " + string.Join(", ", pack.bodyPrefabs.Select(b => b.name)));
            Console.WriteLine("masters: " + string.Join(", ", pack.masterPrefabs.Select(b => b.name)));
            var body = BodyCatalog.FindBodyPrefab(Host.SasukeBody);
            var passive = body.GetComponent<SkillLocator>().passiveSkill;
            Console.WriteLine($"passive: {Language.GetString(passive.skillNameToken)}");
            // Each GenericSkill on the prefab is one loadout row, printed with every variant's
            // activation state, target machine and any unlockable.
            foreach (var skill in body.GetComponents<GenericSkill>())
            {
                Console.WriteLine($"slot {skill.skillFamily.name}:");
                foreach (var v in skill.skillFamily.variants)
                    Console.WriteLine($"  {v.skillDef.skillName} ({Language.GetString(v.skillDef.skillNameToken)}) -> {v.skillDef.activationState.stateType?.Name} on {v.skillDef.activationStateMachineName}"
                        + (v.unlockableDef ? $", locked by {v.unlockableDef.cachedName}" : ""));
            }
            // The skin controller is looked up on children, since it may sit on the model; with
            // none, the list prints empty.
            var skins = body.GetComponentInChildren<ModelSkinController>()?.skins ?? new SkinDef[0];
            Console.WriteLine("skins: " + string.Join(", ", skins.Select(s => Language.GetString(s.nameToken) + (s.unlockableDef ? $" ({s.unlockableDef.cachedName})" : ""))));
            Console.WriteLine($"buffs ({pack.buffDefs.Count()}): " + string.Join(", ", pack.buffDefs.Select(b => b.name)));
            Console.WriteLine("items: " + string.Join(", ", pack.itemDefs.Select(i => $"{i.name} ({Language.GetString(i.nameToken)}, {i.tier})")));
            Console.WriteLine($"effects: {pack.effectDefs.Count()}, network sounds: {pack.networkSoundEventDefs.Count()}, states: {pack.entityStateTypes.Count()}, skills: {pack.skillDefs.Count()}");
            Console.WriteLine("unlockables: " + string.Join(", ", pack.unlockableDefs.Select(u => u.cachedName)));
            Console.WriteLine("achievements: " + string.Join(", ", AchievementManager.allAchievementDefs.Select(a => a.identifier)));
            // Only commands whose names start with "tkboss" are listed.
            Console.WriteLine("console commands: " + string.Join(", ", RoR2.Console.allCommands.Select(c => c.commandName).Where(n => n.StartsWith("tkboss"))));
            // The primary skill's name token is looked up in two Spanish locales to show the
            // translations load.
            foreach (var lang in new[] { "es-419", "es-ES" })
                Console.WriteLine($"name in {lang}: {Language.GetString("QUANENIA_SASUKEMANGEKYOU_PRIMARY_KUSANAGI_NAME", lang)}");
        }

        static void PlaySkillsAndForm()
        {
            Console.WriteLine("\n== a stage: Sasuke and an enemy ==");
            Host.StartStage();
            var sasuke = Host.SpawnSasuke(Vector3.zero);
            sasuke.SetBodyStateToPreferredInitialState();   // the game's first entry of a player without a pod
            // A tenth of a second lets the spawn settle before the first print; the 3.5 s that
            // follow let the intro finish before any skill is pressed.
            Host.Run(0.1f);
            Console.WriteLine($"spawned {sasuke.name} (team {sasuke.teamComponent.teamIndex}, {sasuke.healthComponent.health:0} hp), Body machine: {Host.StateOf(sasuke, "Body")}");
            Host.Run(3.5f);
            Console.WriteLine($"after the intro: {Host.StateOf(sasuke, "Body")}");
            string[] names = { "primary", "secondary", "utility", "special" };
            for (int i = 1; i <= 4; i++)
            {
                // slot is the 1-based button number Host.Button takes, while i - 1 indexes both
                // the names array and SkillSlot.
                int slot = i;
                // The button stays down while frame < 24, that is 24 frames or 0.4 s at 1/60 s,
                // out of the 120 frames in the 2 s window.
                Play(sasuke, $"{names[i - 1]} ({sasuke.skillLocator.GetSkill((SkillSlot)(i - 1)).skillDef.skillName})", 2f, frame => Host.Button(sasuke, slot, frame < 24));
            }
            // Thirty is put in the gauge so the key can enter the form, provided that reaches the
            // definition's enterThreshold.
            FormGauge.Add(sasuke, 30f);
            // The key is down only on frame 0, so FormController sees exactly one press.
            Play(sasuke, "form key with 30 gauge", 1.5f, frame => Input.SetKey(KeyCode.X, frame == 0));
            PrintForm(sasuke);
            // A second press while the form buff is held takes the exit path.
            Play(sasuke, "form key again", 1f, frame => Input.SetKey(KeyCode.X, frame == 0));
            PrintForm(sasuke);
        }

        /// <summary>
        /// The first four entries of allSkills are printed, so form overrides show up as changed
        /// skill names.
        /// </summary>
        static void PrintForm(CharacterBody sasuke) =>
            Console.WriteLine($"    in the form: {FormController.Shown(sasuke)}, skills {string.Join(", ", sasuke.skillLocator.allSkills.Take(4).Select(k => k.skillDef.skillName))}, gauge {FormGauge.Of(sasuke).value:0.0}");

        /// <summary>Puts a fresh enemy 3 m before him, steps frames with the given input, and prints the states that ran and what the enemy got.</summary>
        static void Play(CharacterBody sasuke, string what, float seconds, Action<int> input)
        {
            // Each play gets a fresh enemy 3 m away; SpawnEnemy switches off its AI so it stays
            // where it was put.
            var enemy = Host.SpawnEnemy(new Vector3(0f, 0f, 3f));
            // The enemy gets a tenth of a second to spawn before he aims at it.
            Host.Run(0.1f);
            Host.Aim(sasuke, enemy);
            float before = enemy.healthComponent.health;
            var ran = new List<string>();
            var got = new List<string>();
            // Frames run until frame * 1/60 reaches the given seconds; for example 1.5 s gives 90
            // frames.
            for (int frame = 0; frame * Host.Frame < seconds; frame++)
            {
                // Input is applied before the step, so the step sees it in the same frame.
                input(frame);
                Engine.Step(Host.Frame);
                foreach (var machine in sasuke.GetComponents<EntityStateMachine>())
                    Note(ran, $"{machine.customName} {machine.state?.GetType().Name}");
                // A killed enemy compares false through Unity's object check, so its checks are
                // skipped from then on.
                if (!enemy) continue;
                // The entry is null unless the enemy's Body machine runs StunState, and Note
                // ignores null.
                Note(got, EntityStateMachine.FindByCustomName(enemy.gameObject, "Body")?.state is EntityStates.StunState ? "stunned" : null);
                foreach (var buff in BuffCatalog.buffDefs.Where(enemy.HasBuff)) Note(got, buff.name);
            }
            // A destroyed enemy is printed with 0 hp.
            Console.WriteLine($"{what}: ran {string.Join(", ", ran)}; enemy {before:0} -> {(enemy ? enemy.healthComponent.health : 0):0} hp"
                + (got.Count > 0 ? ", got " + string.Join(", ", got) : ""));
            if (enemy) Object.Destroy(enemy.gameObject);
            // Moving him back to the origin and waiting 2 s lets his states settle, so the next
            // enemy again spawns 3 m from him.
            sasuke.characterMotor.Motor.SetPosition(Vector3.zero);
            Host.Run(2f);
        }

        static void Note(List<string> list, string entry)
        {
            // Entries are kept once in first-seen order; null entries and resting states ending in
            // " Idle" or " SasukeMain" are dropped.
            if (entry != null && !entry.EndsWith(" Idle") && !entry.EndsWith(" SasukeMain") && !list.Contains(entry)) list.Add(entry);
        }
    }
}
