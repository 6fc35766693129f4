// Stand-in for the game (RoR2): the run (difficulty, time, stage count), the stage, scenes, the application's events and small helpers (fade, teleport).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard, Eclipse1, Eclipse2, Eclipse3, Eclipse4, Eclipse5, Eclipse6, Eclipse7, Eclipse8, Count }

    public class DifficultyDef
    {
        public readonly float scalingValue;
        public readonly string nameToken;
        public bool countsAsHardMode;
        public DifficultyDef(float scalingValue, string nameToken, bool countsAsHardMode) { this.scalingValue = scalingValue; this.nameToken = nameToken; this.countsAsHardMode = countsAsHardMode; }
    }

    public static class DifficultyCatalog
    {
        /// <summary>
        /// Each call builds a new def, so changes made to a returned def are not kept, unlike the
        /// game's catalog, which hands out its registered defs.
        /// </summary>
        public static DifficultyDef GetDifficultyDef(DifficultyIndex i) => i == DifficultyIndex.Easy ? new DifficultyDef(1f, "DIFFICULTY_EASY_NAME", false)
            : i == DifficultyIndex.Normal ? new DifficultyDef(2f, "DIFFICULTY_NORMAL_NAME", false)
            : i >= DifficultyIndex.Hard && i < DifficultyIndex.Count ? new DifficultyDef(3f, i == DifficultyIndex.Hard ? "DIFFICULTY_HARD_NAME" : "ECLIPSE_" + (i - DifficultyIndex.Hard) + "_NAME", true) : null;
    }

    public class SceneDef : ScriptableObject
    {
    }

    public static class SceneCatalog
    {
        public static SceneDef mostRecentSceneDef { get; internal set; }
    }

    public class Run : NetworkBehaviour
    {
        public static Run instance { get; private set; }
        public static event Action<Run> onRunStartGlobal, onRunDestroyGlobal;
        public static event Action<Run, RunReport> onClientGameOverGlobal;
        public bool isGameOverServer { get; private set; }
        // Ends the run with the given ending (a win or a loss) and tells every listener.
        public void BeginGameOver(GameEndingDef gameEndingDef)
        {
            if (isGameOverServer) return;
            isGameOverServer = true;
            onClientGameOverGlobal?.Invoke(this, new RunReport { gameEnding = gameEndingDef, runStopwatchValue = stopwatch });
        }
        public DifficultyIndex selectedDifficulty = DifficultyIndex.Normal;
        public int stageClearCount;
        public float difficultyCoefficient { get; private set; } = 1f;
        public float compensatedDifficultyCoefficient => difficultyCoefficient;
        public bool isRunStopwatchPaused;
        float stopwatch;
        public int participatingPlayerCount => Math.Max(1, PlayerCharacterMasterController.instances.Count);
        public int livingPlayerCount => PlayerCharacterMasterController.instances.Count(p => p && p.master && p.master.GetBody() && p.master.GetBody().healthComponent && p.master.GetBody().healthComponent.alive);
        public DifficultyDef selectedDifficultyDef => DifficultyCatalog.GetDifficultyDef(selectedDifficulty);

        void Awake() => instance = this;
        void Start() => onRunStartGlobal?.Invoke(this);
        void FixedUpdate()
        {
            if (!isRunStopwatchPaused) stopwatch += Time.fixedDeltaTime;
            // The game's scaling: 1 + 0.0506 * difficulty scaling per minute, times 1.15^stages.
            float scaling = selectedDifficultyDef != null ? selectedDifficultyDef.scalingValue : 2f;
            float player = 1f + 0.3f * (participatingPlayerCount - 1);
            float timeFactor = 0.0506f * scaling * Mathf.Pow(participatingPlayerCount, 0.2f);
            difficultyCoefficient = (player + timeFactor * (stopwatch / 60f)) * Mathf.Pow(1.15f, stageClearCount);
        }
        public void AdvanceStage() => stageClearCount++;
        void OnDestroy() { onRunDestroyGlobal?.Invoke(this); if (instance == this) instance = null; }
    }

    public class GameEndingDef : ScriptableObject
    {
        public bool isWin;
    }

    public class RunReport
    {
        public GameEndingDef gameEnding;
        public float runStopwatchValue;
    }

    public class Stage : NetworkBehaviour
    {
        public static Stage instance { get; private set; }
        public static event Action<Stage> onServerStageBegin, onStageStartGlobal, onServerStageComplete;
        public SceneDef sceneDef;
        public float entryTime { get; private set; }
        void Awake() => instance = this;
        void Start()
        {
            entryTime = Time.time;
            if (sceneDef) SceneCatalog.mostRecentSceneDef = sceneDef;
            onStageStartGlobal?.Invoke(this);
            if (NetworkServer.active) onServerStageBegin?.Invoke(this);
        }
        public void CompleteServer() { onServerStageComplete?.Invoke(this); if (Run.instance) Run.instance.AdvanceStage(); }
        void OnDestroy() { if (instance == this) instance = null; }
    }

    public static class RoR2Application
    {
        static Action load, update, fixedUpdate, lateUpdate;
        public static event Action onLoad { add => load += value; remove => load -= value; }
        public static event Action onFixedUpdate { add { fixedUpdate += value; Runner.Ensure(); } remove => fixedUpdate -= value; }
        public static bool loadFinished { get; private set; }
        // Host entry point: the game calls this when its loading ends.
        public static void FinishLoad() { loadFinished = true; Runner.Ensure(); load?.Invoke(); }
        // Raises the application's frame events from the engine's frame step.
        class Runner : MonoBehaviour
        {
            static Runner current;
            internal static void Ensure() { if (!current) { current = new GameObject("RoR2Application").AddComponent<Runner>(); UnityEngine.Object.DontDestroyOnLoad(current.gameObject); } }
            void Update() => update?.Invoke();
            void FixedUpdate() => fixedUpdate?.Invoke();
            void LateUpdate() => lateUpdate?.Invoke();
        }
    }

    public static class FadeToBlackManager
    {
        /// <summary>
        /// Raising fadeCount darkens nothing in this stub; in the game the screen fades to black
        /// while the count is above zero.
        /// </summary>
        public static int fadeCount;
        static float alpha;
    }

    public static class TeleportHelper
    {
        /// <summary>
        /// The forceOutOfVehicle argument is ignored here; the game's helper uses it to take the
        /// body out of a vehicle seat before moving it.
        /// </summary>
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition, bool forceOutOfVehicle = false)
        {
            if (!body) return;
            var m = body.characterMotor;
            if (m && m.Motor) m.Motor.SetPosition(targetFootPosition); else body.transform.position = targetFootPosition;
            if (m) m.velocity = Vector3.zero;
        }
    }
}
