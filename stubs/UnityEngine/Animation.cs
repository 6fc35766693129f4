// Stand-in for Unity animation (UnityEngine, UnityEngine.Animations): Animator keeps parameters, layers and the state each layer plays; controllers list their layers, states and clips; nothing is animated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimatorControllerParameter
    {
        public string name;
        public float defaultFloat; public int defaultInt; public bool defaultBool;
        public int nameHash => Animator.StringToHash(name);
    }

    /// <summary>
    /// In this stub an event carries no data, unlike Unity's AnimationEvent, which holds a time, a
    /// function name and parameters.
    /// </summary>
    public class AnimationEvent
    {
    }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        List<AnimationEvent> evts = new List<AnimationEvent>();
        internal override void AfterClone() => evts = new List<AnimationEvent>(evts);
    }

    /// <summary>A controller lists its layers (each with its states), parameters and clips; a blank placeholder has only the base layer and nothing else.</summary>
    public class RuntimeAnimatorController : Object
    {
        public class Layer { public string name; public readonly Dictionary<int, string> states = new Dictionary<int, string>(); }
        public readonly List<Layer> layers = new List<Layer> { new Layer { name = "Base Layer" } };
        public readonly List<AnimatorControllerParameter> parameterList = new List<AnimatorControllerParameter>();
        public readonly List<AnimationClip> clips = new List<AnimationClip>();
        public virtual AnimationClip[] animationClips => clips.ToArray();
        internal float LengthOf(string state) => clips.FirstOrDefault(c => c.name == state)?.length ?? 1f;
    }




    public partial class Animator : Behaviour
    {
        class Playing { public int hash; public string name; public float start, fade; }
        Dictionary<int, object> values = new Dictionary<int, object>();
        Dictionary<int, float> weights = new Dictionary<int, float>();
        Dictionary<int, Playing> playing = new Dictionary<int, Playing>();
        internal override void AfterClone() { values = new Dictionary<int, object>(values); weights = new Dictionary<int, float>(weights); playing = new Dictionary<int, Playing>(playing); }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        public AnimatorControllerParameter[] parameters => runtimeAnimatorController ? runtimeAnimatorController.parameterList.ToArray() : new AnimatorControllerParameter[0];

        T Get<T>(int id, T def) => values.TryGetValue(id, out var v) && v is T t ? t : DefaultOf(id, def);
        T DefaultOf<T>(int id, T def)
        {
            var p = parameters.FirstOrDefault(x => x.nameHash == id);
            if (p == null) return def;
            object d = typeof(T) == typeof(float) ? p.defaultFloat : typeof(T) == typeof(int) ? p.defaultInt : (object)p.defaultBool;
            return (T)d;
        }
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => values[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => Get(id, 0f);

        List<RuntimeAnimatorController.Layer> Layers => runtimeAnimatorController ? runtimeAnimatorController.layers : null;
        public int GetLayerIndex(string layerName) => Layers?.FindIndex(l => l.name == layerName) ?? -1;
        public bool HasState(int layerIndex, int stateID) => Layers != null && layerIndex >= 0 && layerIndex < Layers.Count && Layers[layerIndex].states.ContainsKey(stateID);

        string NameOf(int layer, int hash)
        {
            if (Layers == null) return null;
            if (layer >= 0 && layer < Layers.Count && Layers[layer].states.TryGetValue(hash, out var n)) return n;
            foreach (var l in Layers) if (l.states.TryGetValue(hash, out n)) return n;
            return null;
        }
        int LayerOf(int layer, int hash) { if (layer >= 0 || Layers == null) return Math.Max(0, layer); int i = Layers.FindIndex(l => l.states.ContainsKey(hash)); return Math.Max(0, i); }
        void Start(int hash, string name, int layer, float fade, float normalizedTime)
        {
            layer = LayerOf(layer, hash);
            name = name ?? NameOf(layer, hash);
            float len = runtimeAnimatorController && name != null ? runtimeAnimatorController.LengthOf(name) : 1f;
            float offset = float.IsNegativeInfinity(normalizedTime) || normalizedTime < 0f ? 0f : normalizedTime * len / Mathf.Max(speed, 1e-4f);
            playing[layer] = new Playing { hash = hash, name = name, start = Time.time - offset, fade = fade };
        }
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Start(StringToHash(stateName), stateName, layer, 0f, normalizedTime);
        /// <summary>
        /// The fixedTimeOffset argument is ignored here, so the state always starts from its
        /// beginning; Unity starts the destination state that many seconds in.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Start(StringToHash(stateName), stateName, layer, fixedTransitionDuration, 0f);

        /// <summary>
        /// This stub advances nothing, unlike Unity's Animator.Update, which evaluates the
        /// animation forward by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }


}

namespace UnityEngine.Animations
{
    // Nothing of this namespace is called: it stands so that `using UnityEngine.Animations;` resolves.
    public struct ConstraintSource { }
}
