// Stand-in for Unity's UnityEngine.Collider family (Box/Sphere/Capsule/Mesh) (the Unity engine can't be had here).
using System;

namespace UnityEngine
{
    // Every shape is reduced to its world axis-aligned bounds; queries and contacts use those.
    public partial class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Collider() { Physics.Register(this); }

        public Rigidbody attachedRigidbody => go is null ? null : GetComponentInParent<Rigidbody>();

        public Bounds bounds => go is null ? new Bounds() : WorldBounds();

        internal virtual Bounds WorldBounds() => Box(Vector3.zero, Vector3.one * 0.5f);

        // World AABB of a local box (centre, half size) under this transform.
        internal Bounds Box(Vector3 localCenter, Vector3 localHalf)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            return Physics.RotatedBox(t.TransformPoint(localCenter), new Vector3(Math.Abs(localHalf.x * s.x), Math.Abs(localHalf.y * s.y), Math.Abs(localHalf.z * s.z)), t.rotation);
        }

        // World AABB of a capsule along local axis dir (0 x, 1 y, 2 z).
        internal Bounds Capsule(Vector3 localCenter, float radius, float height, int dir)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            s = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            float r = radius * Math.Max(s[(dir + 1) % 3], s[(dir + 2) % 3]);
            Vector3 h = new Vector3(r, r, r);
            h[dir] = Math.Max(height * 0.5f * s[dir], r);
            return Physics.RotatedBox(t.TransformPoint(localCenter), h, t.rotation);
        }

        /// <summary>
        /// Returns the nearest point of the world AABB, so for a sphere, a capsule or a rotated box
        /// it can lie off the real surface, whereas Unity's ClosestPoint follows the collider's
        /// actual shape.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds WorldBounds() => Box(center, size * 0.5f);
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
        }
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override Bounds WorldBounds() => Capsule(center, radius, height, direction);
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        internal override Bounds WorldBounds()
        {
            if (sharedMesh == null)
            {
                return base.WorldBounds();
            }
            Bounds b = sharedMesh.bounds;
            return Box(b.center, b.extents);
        }
    }
}
