// Stand-in for Unity's UnityEngine.ParticleSystem (the Unity engine can't be had here). No particles are simulated; settings are stored.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        readonly Dictionary<string, object> settings = new Dictionary<string, object>();
        bool playing = true;
        float startTime;

        internal T Get<T>(string key, T fallback) => settings.TryGetValue(key, out var v) ? (T)v : fallback;
        internal void Set(string key, object value) => settings[key] = value;

        public partial struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public partial struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public partial struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public bool applyShapeToPosition { get; set; }
        }

        public partial struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.Get("main.duration", 5f); set => ps.Set("main.duration", value); }
            public bool loop { get => ps.Get("main.loop", true); set => ps.Set("main.loop", value); }
            public MinMaxGradient startColor { get => ps.Get("main.startColor", new MinMaxGradient(Color.white)); set => ps.Set("main.startColor", value); }
            public MinMaxCurve startLifetime { get => ps.Get("main.startLifetime", new MinMaxCurve(5f)); set => ps.Set("main.startLifetime", value); }
        }

        public partial struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve rateOverTime { get => ps.Get("emission.rateOverTime", new MinMaxCurve(10f)); set => ps.Set("emission.rateOverTime", value); }
            public MinMaxCurve rateOverDistance { get => ps.Get("emission.rateOverDistance", new MinMaxCurve(0f)); set => ps.Set("emission.rateOverDistance", value); }
            public float rateOverTimeMultiplier { get => ps.Get("emission.rateOverTimeMultiplier", 1f); set => ps.Set("emission.rateOverTimeMultiplier", value); }
        }

        public partial struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public float radius { get => ps.Get("shape.radius", 1f); set => ps.Set("shape.radius", value); }
        }

        public partial struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal VelocityOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve x { get => ps.Get("velocity.x", new MinMaxCurve(0f)); set => ps.Set("velocity.x", value); }
            public MinMaxCurve y { get => ps.Get("velocity.y", new MinMaxCurve(0f)); set => ps.Set("velocity.y", value); }
            public MinMaxCurve z { get => ps.Get("velocity.z", new MinMaxCurve(0f)); set => ps.Set("velocity.z", value); }
        }

        public partial struct NoiseModule
        {
            readonly ParticleSystem ps;
            internal NoiseModule(ParticleSystem ps) { this.ps = ps; }
            public float strengthMultiplier { get => ps.Get("noise.strengthMultiplier", 1f); set => ps.Set("noise.strengthMultiplier", value); }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public NoiseModule noise => new NoiseModule(this);

        /// <summary>Playing from Play until Stop; a non-looping system stops after duration + start lifetime.</summary>
        public bool isPlaying
        {
            get
            {
                // Here a non-looping system stops at a fixed time: duration plus the start
                // lifetime's constant, counted from Play. With the defaults that is 5 + 5 = 10
                // seconds. Unity keeps isPlaying true until its last live particle dies.
                if (playing && !main.loop && Time.time - startTime >= main.duration + main.startLifetime.constant)
                {
                    playing = false;
                }
                return playing;
            }
        }

        public void Play()
        {
            startTime = Time.time;
            playing = true;
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
            {
                if (p != this) { p.startTime = startTime; p.playing = true; }
            }
        }

        public void Stop()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p.playing = false;
            playing = false;
        }

        /// <summary>
        /// Emit spawns nothing here and ignores both arguments, while Unity emits count particles
        /// using emitParams.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) { }
    }
}
