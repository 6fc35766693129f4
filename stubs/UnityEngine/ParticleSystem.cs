// Stand-in for Unity particles (UnityEngine): ParticleSystem with its modules (settings stored on the system), play/stop state and emitted counts; nothing is simulated or drawn.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 8, Circle = 10, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }


    /// <summary>Each module is a view on settings kept by its system (as the engine's module structs are).</summary>
    public class ParticleSystem : Component
    {
        internal sealed class Data
        {
            public Dictionary<string, object> v = new Dictionary<string, object>();
            public T G<T>(T def, [CallerMemberName] string n = null) => v.TryGetValue(n, out var o) && o is T t ? t : def;
            public void S(object value, [CallerMemberName] string n = null) => v[n] = value;
            public Data Copy() => new Data { v = new Dictionary<string, object>(v) };
        }
        Dictionary<string, Data> modules = new Dictionary<string, Data>();
        Data M(string m) { if (!modules.TryGetValue(m, out var d)) modules[m] = d = new Data(); return d; }
        internal override void AfterClone()
        {
            var n = new Dictionary<string, Data>(); foreach (var kv in modules) n[kv.Key] = kv.Value.Copy(); modules = n;
            playing = false; emitting = false; count = 0; started = false;
        }

        bool playing, emitting, paused, started;
        float playStart;
        int count;
        bool AutoPlay() { if (!started) { started = true; if (main.playOnAwake && gameObject.inWorld) Begin(); } return true; }
        void Begin() { playing = emitting = true; paused = false; playStart = Time.time; }
        public float time { get => playing ? Time.time - playStart : 0f; set => playStart = Time.time - value; }

        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Systems(withChildren)) { p.started = true; p.Begin(); } }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in Systems(withChildren))
            {
                p.started = true; p.emitting = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) { p.playing = false; p.count = 0; }
                else if (p.playing) { p.playing = false; }
            }
        }
        public void Pause(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.paused = true; }
        public void Clear(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.count = 0; }
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true) { foreach (var p in Systems(withChildren)) { p.started = true; p.playing = true; p.playStart = Time.time - t; } }
        public void Emit(int count) => this.count += Math.Max(0, count);
        public void Emit(EmitParams emitParams, int count) => Emit(count);

        public MainModule main => new MainModule { d = M("main") };
        public EmissionModule emission => new EmissionModule { d = M("emission") };
        public ShapeModule shape => new ShapeModule { d = M("shape") };
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule { d = M("col") };

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constant, constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve, curveMin, curveMax;
            public MinMaxCurve(float constant) : this() { this.constant = constant; constantMax = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
            public float Evaluate(float time) => mode == ParticleSystemCurveMode.Constant ? constant : mode == ParticleSystemCurveMode.TwoConstants ? (constantMin + constantMax) * 0.5f : (curve?.Evaluate(time) ?? 0f) * curveMultiplier;
            public float Evaluate(float time, float lerp) => mode == ParticleSystemCurveMode.TwoConstants ? Mathf.Lerp(constantMin, constantMax, lerp) : Evaluate(time);
            internal float Scale => mode == ParticleSystemCurveMode.Constant ? constant : mode == ParticleSystemCurveMode.TwoConstants ? constantMax : curveMultiplier;
            internal MinMaxCurve Scaled(float m)
            {
                var c = this;
                switch (mode)
                {
                    case ParticleSystemCurveMode.Constant: c.constant = m; c.constantMax = m; break;
                    case ParticleSystemCurveMode.TwoConstants: if (constantMax != 0) { c.constantMin = constantMin * m / constantMax; } c.constantMax = m; break;
                    default: c.curveMultiplier = m; break;
                }
                return c;
            }
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color, colorMin, colorMax;
            public Gradient gradient, gradientMin, gradientMax;
            public MinMaxGradient(Color color) : this() { this.color = color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; gradientMax = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
            public Color Evaluate(float time) => mode == ParticleSystemGradientMode.Color ? color : gradient != null ? gradient.Evaluate(time) : Color.Lerp(colorMin, colorMax, 0.5f);
        }

        public struct MainModule
        {
            internal Data d;
            public float duration { get => d.G(5f); set => d.S(value); }
            public bool loop { get => d.G(true); set => d.S(value); }
            public bool playOnAwake { get => d.G(true); set => d.S(value); }
            public MinMaxCurve startSize { get => d.G<MinMaxCurve>(1f); set => d.S(value); }
            public float startSizeMultiplier { get => startSize.Scale; set => startSize = startSize.Scaled(value); }
            public MinMaxGradient startColor { get => d.G<MinMaxGradient>(Color.white); set => d.S(value); }
        }
        public struct Burst
        {
            public float time, repeatInterval, probability;
            public MinMaxCurve count;
            public int cycleCount;
            public Burst(float time, short count) : this() { this.time = time; this.count = count; cycleCount = 1; probability = 1f; }
            public Burst(float time, short min, short max) : this() { this.time = time; count = new MinMaxCurve(min, max); cycleCount = 1; probability = 1f; }
            public Burst(float time, MinMaxCurve count) : this() { this.time = time; this.count = count; cycleCount = 1; probability = 1f; }
        }
        public struct EmissionModule
        {
            internal Data d;
            public bool enabled { get => d.G(true); set => d.S(value); }
            public MinMaxCurve rateOverTime { get => d.G<MinMaxCurve>(10f); set => d.S(value); }
            public float rateOverTimeMultiplier { get => rateOverTime.Scale; set => rateOverTime = rateOverTime.Scaled(value); }
            Burst[] bursts { get => d.G(new Burst[0]); set => d.S(value); }
        }
        public struct ShapeModule
        {
            internal Data d;
            public bool enabled { get => d.G(true); set => d.S(value); }
            public ParticleSystemShapeType shapeType { get => d.G(ParticleSystemShapeType.Cone); set => d.S(value); }
            public float radius { get => d.G(1f); set => d.S(value); }
            public float angle { get => d.G(25f); set => d.S(value); }
            public float arc { get => d.G(360f); set => d.S(value); }
            public float length { get => d.G(5f); set => d.S(value); }
            public Vector3 position { get => d.G(Vector3.zero); set => d.S(value); }
            public Vector3 rotation { get => d.G(Vector3.zero); set => d.S(value); }
            public Vector3 scale { get => d.G(Vector3.one); set => d.S(value); }
            public Mesh mesh { get => d.G<Mesh>(null); set => d.S(value); }
            public MeshRenderer meshRenderer { get => d.G<MeshRenderer>(null); set => d.S(value); }
            public SkinnedMeshRenderer skinnedMeshRenderer { get => d.G<SkinnedMeshRenderer>(null); set => d.S(value); }
            public Texture2D texture { get => d.G<Texture2D>(null); set => d.S(value); }
        }
        public struct ColorOverLifetimeModule
        {
            internal Data d;
            public bool enabled { get => d.G(false); set => d.S(value); }
            public MinMaxGradient color { get => d.G<MinMaxGradient>(Color.white); set => d.S(value); }
        }
        public struct EmitParams
        {
            Vector3 pos, vel; float life, size; Color32 col;
            bool hasPos, hasVel, hasLife, hasSize, hasCol;
            public Vector3 position { get => pos; set { pos = value; hasPos = true; } }
            public Vector3 velocity { get => vel; set { vel = value; hasVel = true; } }
            public float startSize { get => size; set { size = value; hasSize = true; } }
            public Color32 startColor { get => col; set { col = value; hasCol = true; } }
            public float rotation { get; set; }
            public bool applyShapeToPosition { get; set; }
        }
    }
}
