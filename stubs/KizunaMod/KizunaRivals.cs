// Stand-in for KizunaMod's rivals: the rival registry and spawn, the phased rival boss, its arena and its cinematics.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace KizunaMod
{
    public static class KizunaRivals
    {
        static readonly Dictionary<string, (bool side, GameObject master)> rivals = new Dictionary<string, (bool, GameObject)>();
        static readonly List<(string body, bool side, Action<CharacterBody, int> addLevels)> masteries = new List<(string, bool, Action<CharacterBody, int>)>();

        public static void Register(string key, bool side, GameObject master) => rivals[key] = (side, master);

        // Spawns the rival registered under the key: its master, and its body at the point.
        public static CharacterMaster Spawn(string key, Vector3 position, TeamIndex team = TeamIndex.Monster)
        {
            if (!rivals.TryGetValue(key, out var rival) || !rival.master) return null;
            var go = UnityEngine.Object.Instantiate(rival.master);
            NetworkServer.Spawn(go);
            var master = go.GetComponent<CharacterMaster>();
            master.teamIndex = team;
            master.SpawnBody(position, Quaternion.identity);
            return master;
        }

        // A slain rival boss raises the mastery of each living player body registered here, one level per phase it had.
        public static void RegisterMastery(string body, bool side, Action<CharacterBody, int> addLevels)
        {
            if (masteries.Count == 0) GlobalEventManager.onCharacterDeathGlobal += OnDeath;
            masteries.Add((body, side, addLevels));
        }

        static void OnDeath(DamageReport report)
        {
            var rival = report.victimBody ? report.victimBody.GetComponent<KizunaRivalBoss>() : null;
            if (!rival) return;
            foreach (var (name, _, addLevels) in masteries)
                foreach (var body in CharacterBody.readOnlyInstancesList.ToList())
                    if (Kizuna.Is(body, name) && body.isPlayerControlled && KizunaKit.Alive(body)) addLevels(body, rival.phaseCount);
        }
    }

    // A boss fought in bars: a bar that is not the last leaves him at 1 health and starts the change into the next
    // phase (its transition state, which calls PhaseTwo when done; or PhaseTwo itself after longestChange).
    public class KizunaRivalBoss : MonoBehaviour, IOnIncomingDamageServerReceiver
    {
        public int phase = 1, phaseCount = 2;
        public bool changing;
        public SerializableEntityStateType transitionState, transitionStateThree;
        public string phaseTwoNameToken, phaseTwoSubtitleToken, phaseThreeSubtitleToken;
        public float phaseTwoHealth = 1f, longestChange = 10f, paceBoost = 1f;
        public float guard = -1f;
        public Color guardColor;
        public event Action<KizunaRivalBoss> onBeforeChange, onPhaseTwo, onPhaseThree;
        HealthComponent health;
        CharacterBody body;
        float changeStart;

        void Awake() { health = GetComponent<HealthComponent>(); body = GetComponent<CharacterBody>(); }

        public void OnIncomingDamageServer(DamageInfo damageInfo)
        {
            if (phase < phaseCount) damageInfo.damageType.damageType |= DamageType.NonLethal;
        }

        void FixedUpdate()
        {
            if (!NetworkServer.active || !health || !health.alive) return;
            if (!changing && phase < phaseCount && health.health <= 1f) Change();
            else if (changing && Time.fixedTime - changeStart >= longestChange) PhaseTwo();
        }

        void Change()
        {
            changing = true;
            changeStart = Time.fixedTime;
            onBeforeChange?.Invoke(this);
            var state = phase == 1 ? transitionState : transitionStateThree;
            var machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (state.stateType != null && machine) machine.SetNextState((EntityState)Activator.CreateInstance(state.stateType));
            else PhaseTwo();
        }

        // Ends the change: the next phase starts with its bar filled to phaseTwoHealth.
        public void PhaseTwo()
        {
            if (!changing) return;
            changing = false;
            phase++;
            if (health) health.Heal(Mathf.Max(0f, phaseTwoHealth * health.fullHealth - health.health), default(ProcChainMask));
            if (body && !string.IsNullOrEmpty(phaseTwoNameToken)) body.baseNameToken = phaseTwoNameToken;
            var subtitle = phase == 2 ? phaseTwoSubtitleToken : phaseThreeSubtitleToken;
            if (body && !string.IsNullOrEmpty(subtitle)) body.subtitleNameToken = subtitle;
            (phase == 2 ? onPhaseTwo : onPhaseThree)?.Invoke(this);
        }

        // The guard bar under his health bar: a share from 0 to 1, or hidden when below 0.
        public void SetGuard(float share, Color color) { guard = share; guardColor = color; }

        public void SetRewardTable(PickupDropTable table)
        {
            var rewards = GetComponent<DeathRewards>();
            if (rewards) rewards.bossDropTable = table;
        }
    }

    public class KizunaArena
    {
        public static KizunaArena current;
        public Vector3[] heads, plateaus;
        public Bounds[] grass;
        public Vector3 duel;

        public bool OnGrass(Vector3 at) => grass.Any(area => area.Contains(new Vector3(at.x, area.center.y, at.z)));
        // The duel's ground follows the fight.
        public void MoveDuel(Vector3 at) => duel = at;
    }

    public static class KizunaBossCinematic
    {
        public enum Kind { Entrance, Awaken }
        public static CharacterBody focus;
        public static Kind kind;
        public static float until;
        public static bool Playing => focus && Time.time < until;

        public static void Play(CharacterBody body, Kind kind, float duration) { focus = body; KizunaBossCinematic.kind = kind; until = Time.time + duration; }
        public static void Stop(CharacterBody body) { if (focus == body) focus = null; }
    }
}
