// Stand-in for Unity.Mathematics (float3, quaternion, math) (the Unity package can't be had here).
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    [Serializable]
    public partial struct float3
    {
        public float x, y, z;

        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float3(float3 v) { x = v.x; y = v.y; z = v.z; }

        public static implicit operator float3(float v) => new float3(v, v, v);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public override string ToString() => "float3(" + x + "f, " + y + "f, " + z + "f)";
    }

    [Serializable]
    public partial struct float4
    {
        public float x, y, z, w;

        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    [Serializable]
    public partial struct quaternion
    {
        public float4 value;

        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);
        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
    }

    // Imported with "using static" by the game; none of its functions are called.
    public static partial class math
    {
    }
}
