// The example: plays the host around the real plug-in and prints what happened.
using System;
using System.Linq;
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Items;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;
using Console = System.Console;
using Object = UnityEngine.Object;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Host.Load();
            PrintRegistered();
            PlaySkills();
            PlayVoiceItemsAndUnlocks();
            PlayForms();
            PlayBonds();
            PlayGiftAndValley();
            PlayBoss();
            Console.WriteLine(Engine.errors.Count == 0 ? "\nno engine errors" : $"\n{Engine.errors.Count} engine errors:\n" + string.Join("\n", Engine.errors.Take(5)));
            return Engine.errors.Count == 0 ? 0 : 1;
        }

        static void PrintRegistered()
        {
            Console.WriteLine("== content registered by the plug-in ==");
            var pack = ContentManager.allLoadedContentPacks.First(p => p.bodyPrefabs.Any(b => b.name == Host.SasukeBody));
            var survivor = pack.survivorDefs.First();
            Console.WriteLine($"survivor: {survivor.cachedName} body {survivor.bodyPrefab.name} display {(survivor.displayPrefab ? survivor.displayPrefab.name : "none")}"
                + $" — {Language.GetString(survivor.displayNameToken)}");
            Console.WriteLine("bodies: " + string.Join(", ", pack.bodyPrefabs.Select(b => b.name)));
            Console.WriteLine("masters: " + string.Join(", ", pack.masterPrefabs.Select(b => b.name)));
            var body = BodyCatalog.FindBodyPrefab(Host.SasukeBody);
            var passive = body.GetComponent<SkillLocator>().passiveSkill;
            Console.WriteLine($"passive: {Language.GetString(passive.skillNameToken)}");
            foreach (var skill in body.GetComponents<GenericSkill>())
            {
                Console.WriteLine($"slot {skill.skillFamily.name}:");
                foreach (var v in skill.skillFamily.variants)
                    Console.WriteLine($"  {v.skillDef.skillName} ({Language.GetString(v.skillDef.skillNameToken)}) -> {v.skillDef.activationState.stateType?.Name} on {v.skillDef.activationStateMachineName}"
                        + (v.unlockableDef ? $", locked by {v.unlockableDef.cachedName}" : ""));
            }
            var skins = body.GetComponentInChildren<ModelSkinController>()?.skins ?? new SkinDef[0];
            Console.WriteLine("skins: " + string.Join(", ", skins.Select(s => Language.GetString(s.nameToken) + (s.unlockableDef ? $" ({s.unlockableDef.cachedName})" : ""))));
            Console.WriteLine($"buffs ({pack.buffDefs.Count()}): " + string.Join(", ", pack.buffDefs.Select(b => b.name)));
            Console.WriteLine("items: " + string.Join(", ", pack.itemDefs.Select(i => $"{i.name} ({Language.GetString(i.nameToken)}, {i.tier})")));
            Console.WriteLine($"effects: {pack.effectDefs.Count()}, network sounds: {pack.networkSoundEventDefs.Count()}, states: {pack.entityStateTypes.Count()}, skills: {pack.skillDefs.Count()}");
            Console.WriteLine("unlockables: " + string.Join(", ", pack.unlockableDefs.Select(u => u.cachedName)));
            Console.WriteLine("achievements: " + string.Join(", ", AchievementManager.allAchievementDefs.Select(a => a.identifier)));
            Console.WriteLine("console commands: " + string.Join(", ", RoR2.Console.allCommands.Select(c => c.commandName).Where(n => n.StartsWith("tkboss"))));
            foreach (var lang in new[] { "es-419", "es-ES" })
                Console.WriteLine($"name in {lang}: {Language.GetString("QUANENIA_SASUKEMANGEKYOU_PRIMARY_KUSANAGI_NAME", lang)}");
        }

        static void PlaySkills()
        {
            Console.WriteLine("\n== a stage: Sasuke and an enemy ==");
            Host.StartStage();
            var sasuke = Host.SpawnSasuke(Vector3.zero);
            sasuke.SetBodyStateToPreferredInitialState();   // the game's first entry of a player without a pod
            Host.Run(0.1f);
            Console.WriteLine($"spawned {sasuke.name} (team {sasuke.teamComponent.teamIndex}, {sasuke.healthComponent.health:0} hp), Body machine: {Host.StateOf(sasuke, "Body")}");
            Host.Run(3.5f);
            Console.WriteLine($"after the intro: {Host.StateOf(sasuke, "Body")}");
            string[] names = { "", "primary", "secondary", "utility", "special" };
            for (int i = 1; i <= 4; i++)
            {
                var enemy = Host.SpawnEnemy(new Vector3(0f, 0f, 3f));
                Host.Run(0.1f);
                Host.Aim(sasuke, enemy);
                float before = enemy.healthComponent.health;
                Host.Button(sasuke, i, true); Host.Run(Host.Frame);
                string weapon = Host.StateOf(sasuke, "Weapon"), bodyState = Host.StateOf(sasuke, "Body");
                Host.Press(sasuke, i, 0.4f, 1.5f);
                Console.WriteLine($"{names[i]} ({sasuke.skillLocator.GetSkill((SkillSlot)(i - 1)).skillDef.skillName}): Body {bodyState}, Weapon {weapon}; enemy {before:0} -> {(enemy ? enemy.healthComponent.health : 0):0} hp");
                if (enemy) Object.Destroy(enemy.gameObject);
                sasuke.characterMotor.Motor.SetPosition(Vector3.zero);
                Host.Run(2f);
            }
        }

        static void PlayVoiceItemsAndUnlocks()
        {
            Console.WriteLine("\n== voice, items, achievements ==");
            var run = Host.StartStage();
            var sasuke = Host.SpawnSasuke(Vector3.zero);
            var enemy = Host.SpawnEnemy(new Vector3(0f, 0f, 3f));
            Host.Run(0.5f);
            AkSoundEngine.posted.Clear();
            sasuke.healthComponent.TakeDamage(new DamageInfo { attacker = enemy.gameObject, damage = 0.3f * sasuke.healthComponent.fullCombinedHealth, position = sasuke.corePosition });
            Host.Run(0.1f);
            Console.WriteLine("a heavy hit, he says: " + string.Join(", ", AkSoundEngine.posted.Where(p => p.gameObject == sasuke.gameObject).Select(p => p.eventName)));
            var display = Object.Instantiate(SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.FindBodyPrefab(Host.SasukeBody)).displayPrefab);
            Host.Run(0.5f);
            Console.WriteLine("in the lobby: " + string.Join(", ", AkSoundEngine.posted.Where(p => p.gameObject == display).Select(p => p.eventName)));

            sasuke.inventory.GiveItem(TakaItems.flame);
            float before = enemy.healthComponent.health;
            enemy.healthComponent.TakeDamage(new DamageInfo { attacker = sasuke.gameObject, damage = 1f, procCoefficient = 5f, position = enemy.corePosition });
            Host.Run(1f);
            Console.WriteLine($"with {Language.GetString(TakaItems.flame.nameToken)}: the foe burns {enemy.HasBuff(AmaterasuFlameItem.burningBuff)}, {before:0} -> {enemy.healthComponent.health:0} hp in 1 s");
            Console.WriteLine("boss drop table: " + string.Join(", ", TakaItems.dropTable.pickupEntries.Select(e => e.pickupDef.name)) + "; Susanoo's: " + string.Join(", ", TakaItems.susanooDropTable.pickupEntries.Select(e => e.pickupDef.name)));

            run.selectedDifficulty = DifficultyIndex.Hard;
            run.BeginGameOver(new GameEndingDef { isWin = true });
            Host.Run(0.1f);
            var profile = LocalUserManager.GetFirstLocalUser().userProfile;
            Console.WriteLine("a Monsoon win as him earns: " + string.Join(", ", profile.achievementsList) + " -> unlocks " + string.Join(", ", profile.unlockables));
        }

        static void PlayForms()
        {
            Console.WriteLine("\n== the forms ==");
            foreach (var (name, choice, mastery) in new[] { ("Mangekyou", 0, 0), ("Susanoo", 1, 0), ("Susanoo at mastery 20 (Ems)", 1, 20) })
            {
                Host.StartStage();
                var sasuke = Host.SpawnSasuke(Vector3.zero, (4, choice));
                Host.Run(3f);
                FormMastery.AddLevels(sasuke, mastery - FormMastery.Level(sasuke));
                FormGauge.Add(sasuke, 30f);
                Host.FormKey();
                Host.Run(0.2f);
                string entered = Host.StateOf(sasuke, "Body");
                Host.Run(1.5f);
                string slots = string.Join(", ", sasuke.skillLocator.allSkills.Take(4).Select(k => k.skillDef.skillName));
                float gauge = FormGauge.Of(sasuke).value;
                Host.FormKey();
                Host.Run(0.2f);
                string left = Host.StateOf(sasuke, "Body");
                Host.Run(3f);
                Console.WriteLine($"{name}: key with 30 gauge -> {entered}; skills {slots}; gauge after 1.7 s {gauge:0.0}; key again -> {left}, gauge {FormGauge.Of(sasuke).value:0}, in form {FormController.Shown(sasuke)}");
            }
        }

        static void PlayBonds()
        {
            Console.WriteLine("\n== bond parts: two of him and a foe ==");
            foreach (var combo in new[] { "EntonRasenShuriken", "HawkCrossCut", "TeamSevenFuma", "BlackKunai", "Eclipse", "KagutsuchiBlade", "MirrorAmaterasu", "UnquenchedFlames" })
            {
                Host.StartStage();
                var a = Host.SpawnSasuke(Vector3.zero);
                var b = Host.SpawnSasuke(new Vector3(2f, 0f, 0f));
                var foe = Host.SpawnEnemy(new Vector3(0f, 0f, 8f));
                Host.Run(3f);
                var part = Kizuna.Start(combo, a, b);
                Host.Run(0.1f);
                string during = Host.StateOf(a, "Body");
                Host.Run(4.5f);
                Console.WriteLine($"{combo}: {(part != null ? during : "not started")} -> {Host.StateOf(a, "Body")}; " + (foe && foe.healthComponent.alive ? $"foe at {foe.healthComponent.health:0} hp" : "the foe is killed"));
            }
        }

        static void PlayGiftAndValley()
        {
            Console.WriteLine("\n== the gift and the valley ==");
            Host.StartStage();
            var sasuke = Host.SpawnSasuke(Vector3.zero);
            var ally = Host.SpawnEnemy(new Vector3(3f, 0f, 0f));
            ally.teamComponent.teamIndex = ally.master.teamIndex = TeamIndex.Player;
            var foe = Host.SpawnEnemy(new Vector3(3f, 0f, 4f));
            Host.Run(0.5f);
            int from = Host.log.Count;
            var hit = new DamageInfo { attacker = foe.gameObject, damage = ally.healthComponent.fullCombinedHealth, position = ally.corePosition };
            ally.healthComponent.TakeDamage(hit);
            float before = foe.healthComponent.health;
            Host.Run(2.2f);
            Console.WriteLine($"a near-fatal hit on an ally: rejected {hit.rejected}, ally {ally.healthComponent.health:0} hp; the sweep: foe {before:0} -> {(foe ? foe.healthComponent.health : 0):0} hp"
                + string.Concat(Host.log.Skip(from).Take(1).Select(l => "\n    " + l)));

            var valley = KizunaValley.Play("Sage", new Vector3(0f, 0f, 50f));
            var actor = valley.actors[0];
            AkSoundEngine.posted.Clear();
            Host.Run(3.6f);
            Console.WriteLine($"the valley: {actor.model.name} gathers {actor.jutsu.name}; after the clash the scene is gone {!valley}, sounds: "
                + string.Join(", ", AkSoundEngine.posted.Select(p => p.eventName)));
        }

        static void PlayBoss()
        {
            Console.WriteLine("\n== the rival boss and its console commands ==");
            Host.StartStage();
            var sasuke = Host.SpawnSasuke(new Vector3(0f, 0f, -20f));
            var boss = KizunaRivals.Spawn("Sage", Vector3.zero).GetBody();
            var rival = boss.GetComponent<KizunaRivalBoss>();
            Host.Run(0.1f);
            Console.WriteLine($"spawned {boss.name}: {Host.StateOf(boss, "Body")}, {boss.healthComponent.health:0} hp");
            Host.Run(3.5f);
            Console.WriteLine($"after the entrance: {Host.StateOf(boss, "Body")}");
            foreach (var cmd in new[] { "tkboss_read", "tkboss_ribs 0.03", "tkboss_pattern sweep", "tkboss_ribs", "tkboss_ribs 0.03", "tkboss_branch susanoo", "tkboss_hurt 2" })
            {
                if (cmd == "tkboss_pattern sweep" || cmd == "tkboss_branch susanoo") Host.Run(7f);
                int from = Host.log.Count;
                RoR2.Console.instance.SubmitCmd(LocalUserManager.GetFirstLocalUser().currentNetworkUser, cmd);
                Host.Run(0.1f);
                Console.WriteLine($"> {cmd}: {Host.StateOf(boss, "Body")}, {boss.healthComponent.health:0} hp, phase {rival.phase}/{rival.phaseCount}"
                    + string.Concat(Host.log.Skip(from).Take(2).Select(l => "\n    " + l)));
            }
            Host.Run(6f);
            Console.WriteLine($"phase {rival.phase}, Susanoo stage {SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss.TakaBossSusanoo.Stage(boss)}: {Language.GetString(boss.subtitleNameToken)}, {boss.healthComponent.health:0} hp");
        }
    }
}
