// Stand-in for Unity's UnityEngine.AnimationCurve and Keyframe (the Unity engine can't be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public partial struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public partial class AnimationCurve
    {
        [SerializeField]
        List<Keyframe> k = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return k.ToArray(); }
            set
            {
                k = new List<Keyframe>(value ?? new Keyframe[0]);
                k.Sort((p, q) => p.time.CompareTo(q.time));
            }
        }

        public int length => k.Count;

        public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
        {
            float s = t1 != t0 ? (v1 - v0) / (t1 - t0) : 0f;
            return new AnimationCurve(new Keyframe(t0, v0, 0f, s), new Keyframe(t1, v1, s, 0f));
        }

        // Cubic Hermite between neighbouring keys using their out/in tangents.
        public float Evaluate(float t)
        {
            int n = k.Count;
            if (n == 0)
            {
                return 0f;
            }
            float a = k[0].time, b = k[n - 1].time;
            // Times outside the keys always clamp to the end values here, whereas Unity follows
            // the curve's preWrapMode and postWrapMode and clamps only under the default mode.
            if (n == 1 || t <= a)
            {
                return k[0].value;
            }
            if (t >= b)
            {
                return k[n - 1].value;
            }
            int i = 0;
            while (k[i + 1].time < t)
            {
                i++;
            }
            Keyframe k0 = k[i], k1 = k[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k1.value;
            }
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float s = (t - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f, h10 = s3 - 2f * s2 + s, h01 = -2f * s3 + 3f * s2, h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }
    }
}
