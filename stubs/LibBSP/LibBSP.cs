// Stand-in for LibBSP (BSP file library): the vector helper src calls (LibBSP can't be had here).
using UnityEngine;

namespace LibBSP
{
    public static partial class Vector3Extensions
    {
        public static float MagnitudeSquared(this Vector3 v) => v.x * v.x + v.y * v.y + v.z * v.z;
    }
}
