// Stand-in for Unity's UnityEngine.Physics, LayerMask, RaycastHit, QueryTriggerInteraction (the Unity engine can't be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public partial struct RaycastHit
    {
        internal Vector3 m_Point, m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;

        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
        public float distance => m_Distance;
        public Collider collider => m_Collider;
        /// <summary>
        /// This always gives the hit collider's own transform, whereas Unity's RaycastHit.transform
        /// gives the Rigidbody's transform when the collider has one attached.
        /// </summary>
        public Transform transform => m_Collider == null ? null : m_Collider.transform;
        public Rigidbody rigidbody => m_Collider == null ? null : m_Collider.attachedRigidbody;
    }

    [Serializable]
    public partial struct LayerMask
    {
        [SerializeField]
        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int v) => new LayerMask { m_Mask = v };

        // Builtin layers plus the ones the game names (stable indices).
        static readonly string[] names = MakeNames();

        /// <summary>
        /// Layer names come from this fixed table rather than from the project's layer settings as
        /// in Unity, and "OS" is layer 13.
        /// </summary>
        static string[] MakeNames()
        {
            string[] n = new string[32];
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            n[8] = "Player"; n[9] = "Interactable"; n[10] = "Interactable No Collide"; n[11] = "Inventory"; n[12] = "CreaturePassthrough";
            n[13] = "OS";
            return n;
        }

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";
        public static int NameToLayer(string name) => name == null ? -1 : Array.IndexOf(names, name);

        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0)
                {
                    m |= 1 << l;
                }
            }
            return m;
        }
    }

    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;
        /// <summary>
        /// No query here reads this flag, whereas in Unity it decides whether raycasts hit the back
        /// faces of mesh colliders.
        /// </summary>
        public static bool queriesHitBackfaces;

        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly int[] ignoreLayers = new int[32];

        internal static void Register(Collider c)
        {
            colliders.Add(c);
            Hook();
        }

        internal static void Register(Rigidbody r)
        {
            bodies.Add(r);
            Hook();
        }

        static void Hook()
        {
            StubHost.AfterFixedUpdate -= Simulate;
            StubHost.AfterFixedUpdate += Simulate;
            StubHost.Resetting -= Clear;
            StubHost.Resetting += Clear;
        }

        static void Clear()
        {
            triggerPairs.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
            queriesHitTriggers = true;
            queriesHitBackfaces = false;
        }

        public static void IgnoreLayerCollision(int a, int b, bool ignore = true)
        {
            if (ignore)
            {
                ignoreLayers[a] |= 1 << b;
                ignoreLayers[b] |= 1 << a;
            }
            else
            {
                ignoreLayers[a] &= ~(1 << b);
                ignoreLayers[b] &= ~(1 << a);
            }
        }

        public static bool GetIgnoreLayerCollision(int a, int b) => (ignoreLayers[a] & (1 << b)) != 0;

        // Live, enabled, active colliders (destroyed ones are pruned).
        internal static List<Collider> Live()
        {
            colliders.RemoveAll(c => c == null);
            List<Collider> r = new List<Collider>();
            foreach (Collider c in colliders)
            {
                if (c.enabled && !(c.gameObject is null) && c.gameObject.activeInHierarchy)
                {
                    r.Add(c);
                }
            }
            return r;
        }

        static IEnumerable<Collider> Query(int mask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider c in Live())
            {
                if ((mask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger))
                {
                    yield return c;
                }
            }
        }

        internal static Bounds RotatedBox(Vector3 center, Vector3 half, Quaternion rot)
        {
            Vector3 r = rot * Vector3.right, u = rot * Vector3.up, f = rot * Vector3.forward;
            Vector3 e = new Vector3(
                Math.Abs(r.x) * half.x + Math.Abs(u.x) * half.y + Math.Abs(f.x) * half.z,
                Math.Abs(r.y) * half.x + Math.Abs(u.y) * half.y + Math.Abs(f.y) * half.z,
                Math.Abs(r.z) * half.x + Math.Abs(u.z) * half.y + Math.Abs(f.z) * half.z);
            return new Bounds(center, e * 2f);
        }

        // Slab test of o + d*t against [mn, mx]. False when missed or when o starts inside.
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 mn, Vector3 mx, out float t, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            t = 0f;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < mn[i] || o[i] > mx[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
                float near = Math.Min(t1, t2);
                if (near > tmin)
                {
                    tmin = near;
                    axis = i;
                }
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            if (axis < 0 || tmax < tmin || tmin < 0f)
            {
                return false;
            }
            t = tmin;
            normal[axis] = d[axis] > 0f ? -1f : 1f;
            return true;
        }

        // Ray (radius 0) or sphere sweep against one collider's bounds.
        internal static bool RayHit(Collider c, Vector3 origin, Vector3 dir, float maxDistance, float radius, ref RaycastHit hit)
        {
            float len = dir.magnitude;
            if (len < 1e-9f)
            {
                return false;
            }
            dir /= len;
            Bounds b = c.bounds;
            Vector3 pad = Vector3.one * radius;
            // A sphere sweep is a ray against the AABB grown by radius on every side, so near box
            // corners it reports hits that Unity's exact sweep of the shape would miss.
            if (!RayBox(origin, dir, b.min - pad, b.max + pad, out float t, out Vector3 n) || t > maxDistance)
            {
                return false;
            }
            Vector3 at = origin + dir * t;
            hit.m_Point = radius > 0f ? b.ClosestPoint(at) : at;
            hit.m_Normal = n;
            hit.m_Distance = t;
            hit.m_Collider = c;
            return true;
        }

        static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 dir, float maxDistance, int mask, QueryTriggerInteraction q)
        {
            List<RaycastHit> r = new List<RaycastHit>();
            foreach (Collider c in Query(mask, q))
            {
                RaycastHit h = default(RaycastHit);
                if (RayHit(c, origin, dir, maxDistance, radius, ref h))
                {
                    r.Add(h);
                }
            }
            r.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return r;
        }

        static bool First(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            First(Cast(origin, 0f, direction, maxDistance, layerMask, q), out hitInfo);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, 0f, direction, maxDistance, layerMask, q).Count > 0;

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, q);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, (end - start).magnitude, layerMask, q);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            First(Cast(origin, radius, direction, maxDistance, layerMask, q), out hitInfo);

        static Collider[] Overlap(Func<Bounds, bool> test, int mask, QueryTriggerInteraction q)
        {
            List<Collider> r = new List<Collider>();
            foreach (Collider c in Query(mask, q))
            {
                if (test(c.bounds))
                {
                    r.Add(c);
                }
            }
            return r.ToArray();
        }

        // Squared distance from segment a-b to a box (convex in t, so a ternary search finds it).
        static float SegmentSqrDistance(Bounds b, Vector3 a, Vector3 e)
        {
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (b.SqrDistance(Vector3.LerpUnclamped(a, e, m1)) <= b.SqrDistance(Vector3.LerpUnclamped(a, e, m2)))
                {
                    hi = m2;
                }
                else
                {
                    lo = m1;
                }
            }
            return b.SqrDistance(Vector3.LerpUnclamped(a, e, (lo + hi) * 0.5f));
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Overlap(b => b.SqrDistance(position) <= radius * radius, layerMask, q);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default(Quaternion), int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            Bounds box = RotatedBox(center, halfExtents, orientation.w == 0f && orientation.x == 0f && orientation.y == 0f && orientation.z == 0f ? Quaternion.identity : orientation);
            return Overlap(b => b.Intersects(box), layerMask, q);
        }

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Overlap(b => SegmentSqrDistance(b, point0, point1) <= radius * radius, layerMask, q);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            OverlapSphere(position, radius, layerMask, q).Length > 0;

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            OverlapCapsule(start, end, radius, layerMask, q).Length > 0;

    }
}
