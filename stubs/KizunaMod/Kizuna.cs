// Stand-in for the bond framework KizunaMod: registries, signals, partners, starting bond parts, helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;

namespace KizunaMod
{
    public static class Kizuna
    {
        public class Signal { public CharacterBody source, other; public Vector3 point; }
        class Character { public Func<CharacterBody, bool> shown; public GameObject chargeFx; }

        // Partners stand within this reach of each other.
        public const float reach = 60f;
        static readonly Dictionary<string, Character> characters = new Dictionary<string, Character>();
        static readonly Dictionary<(string combo, string body), Type> parts = new Dictionary<(string, string), Type>();
        static readonly Dictionary<string, Func<CharacterBody, bool>> checks = new Dictionary<string, Func<CharacterBody, bool>>();
        static readonly Dictionary<string, Func<CharacterBody, GameObject>> sources = new Dictionary<string, Func<CharacterBody, GameObject>>();
        static readonly Dictionary<string, Func<CharacterBody, IEnumerable<Vector3>>> places = new Dictionary<string, Func<CharacterBody, IEnumerable<Vector3>>>();
        static readonly Dictionary<string, GameObject> shared = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Action<Signal>> listeners = new Dictionary<string, Action<Signal>>();

        public static void RegisterCharacter(string body, Func<CharacterBody, bool> shown, GameObject chargeFx) => characters[body] = new Character { shown = shown, chargeFx = chargeFx };
        public static void RegisterPart<T>(string combo, string body) where T : KizunaPart => parts[(combo, body)] = typeof(T);
        public static void RegisterCheck(string key, Func<CharacterBody, bool> check) => checks[key] = check;
        public static void RegisterSource(string key, Func<CharacterBody, GameObject> source) => sources[key] = source;
        public static void RegisterPlaces(string key, Func<CharacterBody, IEnumerable<Vector3>> find) => places[key] = find;
        public static void Share(string key, GameObject prefab) => shared[key] = prefab;
        public static bool Check(string key, CharacterBody body) => body && checks.TryGetValue(key, out var check) && check(body);
        public static GameObject Source(string key, CharacterBody body) => body && sources.TryGetValue(key, out var source) ? source(body) : null;
        public static IEnumerable<Vector3> Places(string key, CharacterBody body) =>
            body && places.TryGetValue(key, out var find) ? find(body) ?? Enumerable.Empty<Vector3>() : Enumerable.Empty<Vector3>();

        public static void On(string key, Action<Signal> listener) => listeners[key] = listeners.TryGetValue(key, out var old) ? old + listener : listener;
        public static void Raise(string key, Signal signal) { if (listeners.TryGetValue(key, out var listener)) listener(signal); }

        // The body's name: its prefab's, without the clone suffix.
        public static string NameOf(CharacterBody body) => body ? body.name.Replace("(Clone)", "").Trim() : null;
        public static bool Is(CharacterBody body, string name) => body && NameOf(body) == name;
        static bool Alive(CharacterBody body) => body && body.healthComponent && body.healthComponent.alive;
        static TeamIndex Team(CharacterBody body) => body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;

        // Two living bond characters, within reach, of one team.
        public static bool ArePartners(CharacterBody a, CharacterBody b) =>
            Alive(a) && Alive(b) && a != b && characters.ContainsKey(NameOf(a)) && characters.ContainsKey(NameOf(b))
            && Team(a) == Team(b) && (a.corePosition - b.corePosition).sqrMagnitude <= reach * reach;
        public static IEnumerable<CharacterBody> Partners(CharacterBody body, string name) =>
            CharacterBody.readOnlyInstancesList.Where(other => Is(other, name) && ArePartners(body, other)).ToList();
        public static bool AnyPair(string a, string b) =>
            CharacterBody.readOnlyInstancesList.Any(body => Is(body, a) && Partners(body, b).Any());

        // A thread of the bond between two bodies, raised for whoever draws or counts it.
        public static void Thread(CharacterBody a, CharacterBody b)
        {
            if (a && b) Raise("Kizuna.Thread", new Signal { source = a, other = b, point = (a.corePosition + b.corePosition) * 0.5f });
        }

        public static Transform Anchor(GameObject body, string child)
        {
            var locator = body ? body.GetComponent<ModelLocator>() : null;
            var children = locator && locator.modelTransform ? locator.modelTransform.GetComponent<ChildLocator>() : null;
            return children ? children.FindChild(child) : null;
        }

        // The ground under a point, searched from up above it to down below it; the point itself when none.
        public static Vector3 Ground(Vector3 at, float up, float down) =>
            Physics.Raycast(at + Vector3.up * up, Vector3.down, out var hit, up + down, LayerIndex.world.mask) ? hit.point : at;

        // A direction flattened onto the ground; the (flattened) fallback when it has no length there.
        public static Vector3 Level(Vector3 direction, Vector3 fallback)
        {
            direction.y = 0;
            if (direction.sqrMagnitude > 1e-4f) return direction.normalized;
            fallback.y = 0;
            return fallback.sqrMagnitude > 1e-4f ? fallback.normalized : Vector3.forward;
        }

        public static void Later(float delay, Action action)
        {
            if (!runner) { var holder = new GameObject("Kizuna"); UnityEngine.Object.DontDestroyOnLoad(holder); runner = holder.AddComponent<Runner>(); }
            runner.pending.Add((Time.fixedTime + delay, action));
        }
        static Runner runner;
        class Runner : MonoBehaviour
        {
            public readonly List<(float at, Action action)> pending = new List<(float, Action)>();
            void FixedUpdate()
            {
                var due = pending.Where(p => Time.fixedTime >= p.at).ToList();
                pending.RemoveAll(due.Contains);
                foreach (var p in due) p.action();
            }
        }

        public static GameObject OwnBodyPrefab(string name) => BodyCatalog.FindBodyPrefab(name);

        // Starts the combo between a body and its partner: each of the two that has a part registered for the combo
        // runs it in its body machine, facing the foe nearest the body. Null when they are no partners or the body has no part.
        public static KizunaPart Start(string combo, CharacterBody body, CharacterBody partner)
        {
            if (!ArePartners(body, partner) || !parts.ContainsKey((combo, NameOf(body))) || KizunaCombos.Get(combo) == null) return null;
            var team = Team(body);
            var foe = CharacterBody.readOnlyInstancesList.Where(b => Alive(b) && TeamManager.IsTeamEnemy(team, Team(b)))
                .OrderBy(b => (b.corePosition - body.corePosition).sqrMagnitude).FirstOrDefault();
            var target = foe && (foe.corePosition - body.corePosition).sqrMagnitude <= reach * reach ? foe.footPosition
                : body.footPosition + Level(body.transform.forward, Vector3.forward) * 8f;
            var forward = Level(target - (body.footPosition + partner.footPosition) * 0.5f, body.transform.forward);
            Run(combo, partner, body, target, forward);
            return Run(combo, body, partner, target, forward);
        }

        static KizunaPart Run(string combo, CharacterBody body, CharacterBody partner, Vector3 target, Vector3 forward)
        {
            var machine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            if (!machine || !parts.TryGetValue((combo, NameOf(body)), out var type)) return null;
            var part = (KizunaPart)Activator.CreateInstance(type);
            part.comboName = combo;
            part.partner = partner;
            part.target = target;
            part.forward = forward;
            machine.SetNextState(part);
            if (characters.TryGetValue(NameOf(body), out var c) && c.chargeFx)
                EffectManager.SpawnEffect(c.chargeFx, new EffectData { origin = body.corePosition }, false);
            return part;
        }
    }
}
