// Stand-in for Unity particles (UnityEngine): ParticleSystem with its modules (settings stored on the system), play/stop state and emitted counts; nothing is simulated or drawn.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Module settings live on each system in per-module dictionaries keyed by property name, and a
    /// clone copies these dictionaries and resets its play state. Play, Stop and Emit only change
    /// flags and a counter, so no particle ever exists or moves.
    /// </summary>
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
        void Begin() { playing = emitting = true; paused = false; playStart = Time.time; }

        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play(bool withChildren) { foreach (var p in Systems(withChildren)) { p.started = true; p.Begin(); } }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in Systems(withChildren))
            {
                p.started = true; p.emitting = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) { p.playing = false; p.count = 0; }
                else if (p.playing) { p.playing = false; }
            }
        }
        /// <summary>
        /// Emit only adds to a counter and ignores a negative count, while Unity spawns real
        /// particles.
        /// </summary>
        public void Emit(int count) => this.count += Math.Max(0, count);
        /// <summary>
        /// The emit parameters are ignored here, whereas Unity applies their position and other
        /// overrides to the emitted particles.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => Emit(count);

        public MainModule main => new MainModule { d = M("main") };
        public EmissionModule emission => new EmissionModule { d = M("emission") };
        public ShapeModule shape => new ShapeModule { d = M("shape") };
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule { d = M("col") };

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constant, constantMin, constantMax, curveMultiplier;
            public MinMaxCurve(float constant) : this() { this.constant = constant; constantMax = constant; curveMultiplier = 1f; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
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
            public Color color, colorMax;
            public Gradient gradient, gradientMax;
            public MinMaxGradient(Color color) : this() { this.color = color; colorMax = color; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; gradientMax = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct MainModule
        {
            internal Data d;
            public MinMaxCurve startSize { get => d.G<MinMaxCurve>(1f); set => d.S(value); }
            public float startSizeMultiplier { get => startSize.Scale; set => startSize = startSize.Scaled(value); }
            public MinMaxGradient startColor { get => d.G<MinMaxGradient>(Color.white); set => d.S(value); }
        }
        public struct EmissionModule
        {
            internal Data d;
            public bool enabled { get => d.G(true); set => d.S(value); }
            public MinMaxCurve rateOverTime { get => d.G<MinMaxCurve>(10f); set => d.S(value); }
            public float rateOverTimeMultiplier { get => rateOverTime.Scale; set => rateOverTime = rateOverTime.Scaled(value); }
        }
        public struct ShapeModule
        {
            internal Data d;
            public bool enabled { get => d.G(true); set => d.S(value); }
            public ParticleSystemShapeType shapeType { get => d.G(ParticleSystemShapeType.Cone); set => d.S(value); }
            public MeshRenderer meshRenderer { get => d.G<MeshRenderer>(null); set => d.S(value); }
            public SkinnedMeshRenderer skinnedMeshRenderer { get => d.G<SkinnedMeshRenderer>(null); set => d.S(value); }
        }
        public struct ColorOverLifetimeModule
        {
            internal Data d;
            public bool enabled { get => d.G(false); set => d.S(value); }
            public MinMaxGradient color { get => d.G<MinMaxGradient>(Color.white); set => d.S(value); }
        }
        public struct EmitParams
        {
            Vector3 pos; Color32 col;
            bool hasPos;
            public Vector3 position { get => pos; set { pos = value; hasPos = true; } }
            public bool applyShapeToPosition { get; set; }
        }
    }
}
