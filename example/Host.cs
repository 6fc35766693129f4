// The host's part: what the mod loader and the game do around the plug-in. The example and the tests drive it.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using RoR2;
using RoR2.ContentManagement;
using SasukeMangekyouMod;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    public static class Host
    {
        public const string SasukeBody = "QuaneniaSasukeMangekyouBody";
        public const float Frame = 1f / 60f;

        public static SasukeMangekyouPlugin plugin { get; private set; }
        public static CharacterMaster playerMaster { get; private set; }

        /// <summary>Creates the plug-in as the mod loader does and runs the game's content loading; once per process.</summary>
        public static SasukeMangekyouPlugin Load()
        {
            if (plugin) return plugin;
            BepInEx.Logging.ManualLogSource.LogEvent += (source, level, data) => log.Add($"[{level}] {data}");
            var manager = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(manager);
            plugin = manager.AddComponent<SasukeMangekyouPlugin>();
            ContentManager.LoadContent();
            RoR2Application.FinishLoad();
            return plugin;
        }

        /// <summary>Clears the world and starts a run and a stage.</summary>
        public static Run StartStage()
        {
            Load();
            Engine.Reset();
            UnityEngine.Random.InitState(1);
            var run = new GameObject("Run").AddComponent<Run>();
            new GameObject("Stage").AddComponent<Stage>();
            return run;
        }

        /// <summary>Spawns the survivor for the local player; variants pick a skill per slot (slot index, variant index).</summary>
        public static CharacterBody SpawnSasuke(Vector3 position, params (int slot, int variant)[] variants)
        {
            playerMaster = Object.Instantiate(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/PlayerMaster")).GetComponent<CharacterMaster>();
            playerMaster.bodyPrefab = BodyCatalog.FindBodyPrefab(SasukeBody);
            foreach (var (slot, variant) in variants)
                playerMaster.loadout.bodyLoadoutManager.SetSkillVariant(BodyCatalog.FindBodyIndex(SasukeBody), slot, (uint)variant);
            return playerMaster.SpawnBody(position, Quaternion.identity);
        }

        public static CharacterBody SpawnEnemy(Vector3 position, string bodyName = "CommandoBody")
        {
            var master = Object.Instantiate(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster")).GetComponent<CharacterMaster>();
            master.bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName) ?? LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/" + bodyName);
            master.teamIndex = TeamIndex.Monster;
            var body = master.SpawnBody(position, Quaternion.identity);
            var ai = master.GetComponent<RoR2.CharacterAI.BaseAI>();
            if (ai) ai.enabled = false;
            return body;
        }

        public static void Run(float seconds)
        {
            for (float t = 0; t < seconds; t += Frame) Engine.Step(Frame);
        }

        /// <summary>Holds a skill button (1..4) for the given time, then lets go and waits the rest.</summary>
        public static void Press(CharacterBody body, int skill, float hold = 0.1f, float after = 1f)
        {
            for (float t = 0; t < hold; t += Frame) { Button(body, skill, true); Engine.Step(Frame); }
            Button(body, skill, false);
            Run(after);
        }

        public static void Button(CharacterBody body, int skill, bool down)
        {
            var bank = body.inputBank;
            switch (skill)
            {
                case 1: bank.skill1.PushState(down); break;
                case 2: bank.skill2.PushState(down); break;
                case 3: bank.skill3.PushState(down); break;
                case 4: bank.skill4.PushState(down); break;
            }
        }

        /// <summary>Presses and lets go of the form key (the config's default, X).</summary>
        public static void FormKey()
        {
            Input.SetKey(KeyCode.X, true); Engine.Step(Frame);
            Input.SetKey(KeyCode.X, false); Engine.Step(Frame);
        }

        public static void Aim(CharacterBody body, CharacterBody target) =>
            body.inputBank.aimDirection = target.corePosition - body.inputBank.aimOrigin;

        public static string StateOf(CharacterBody body, string machine) =>
            EntityStateMachine.FindByCustomName(body.gameObject, machine)?.state?.GetType().Name;

        /// <summary>What the plug-in logged, as the mod loader's console shows it.</summary>
        public static readonly List<string> log = new List<string>();
    }
}
