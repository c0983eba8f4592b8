// Stand-in for Unity's Rigidbody, CharacterController, Collision, ContactPoint, ControllerColliderHit, joints and their enums (the Unity engine can't be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3
    }

    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    public partial struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal, m_Impulse;
        internal Collider m_Other;

        public Vector3 point => m_Point;
        public Vector3 impulse => m_Impulse;
        public Vector3 normal => m_Normal;
        public Collider otherCollider => m_Other;
    }

    // What a receiver is told about the other side of a contact.
    public partial class Collision
    {
        internal Collider m_Collider;
        internal ContactPoint[] m_Contacts;
        internal Vector3 m_Impulse;

        public Collider collider => m_Collider;
        /// <summary>
        /// Both properties come from the hit collider here. Unity instead returns the gameObject
        /// and transform of the hit collider's rigidbody when it has one.
        /// </summary>
        public GameObject gameObject => m_Collider == null ? null : m_Collider.gameObject;
        public Transform transform => m_Collider == null ? null : m_Collider.transform;
        public ContactPoint[] contacts => m_Contacts;
        public int contactCount => m_Contacts.Length;
        public Vector3 impulse => m_Impulse;
        public ContactPoint GetContact(int index) => m_Contacts[index];
    }

    public partial class ControllerColliderHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point, m_Normal;

        public Collider collider => m_Collider;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
    }

    public partial class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float drag;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        public bool freezeRotation;
        public CollisionDetectionMode collisionDetectionMode;
        internal HashSet<Collider> touching = new HashSet<Collider>();

        public Rigidbody() { Physics.Register(this); }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        // Forces change velocity at once, scaled by the fixed step where Unity would integrate them.
        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            velocity += Scaled(f, mode);
        }

        public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            // Torque is scaled by mass as a force is, whereas Unity divides it by the body's
            // inertia tensor. The cap of 7 is Unity's default maxAngularVelocity, which this stub
            // has no way to change.
            angularVelocity = Vector3.ClampMagnitude(angularVelocity + Scaled(t, mode), 7f);
        }

        public void AddForceAtPosition(Vector3 f, Vector3 p, ForceMode mode = ForceMode.Force)
        {
            AddForce(f, mode);
            AddTorque(Vector3.Cross(p - transform.position, f), mode);
        }

        Vector3 Scaled(Vector3 f, ForceMode mode)
        {
            float dt = Time.fixedDeltaTime, m = Math.Max(mass, 1e-7f);
            switch (mode)
            {
                case ForceMode.Force: return f * (dt / m);
                case ForceMode.Acceleration: return f * dt;
                case ForceMode.Impulse: return f / m;
                default: return f;
            }
        }
    }

    public partial class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public float stepOffset = 0.3f;
        public bool detectCollisions = true;
        Vector3 vel;
        bool grounded;
        CollisionFlags flags;

        public Vector3 velocity => vel;
        public bool isGrounded => grounded;

        internal override Bounds WorldBounds() => Capsule(center, radius, height, 1);

        // Moves horizontally (sliding along what blocks it, stepping onto low tops), then vertically.
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || go is null || !go.activeInHierarchy)
            {
                return CollisionFlags.None;
            }
            Vector3 start = transform.position;
            flags = CollisionFlags.None;
            List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
            Vector3 rest = new Vector3(motion.x, 0f, motion.z);
            for (int i = 0; i < 3 && rest.sqrMagnitude > 1e-12f; i++)
            {
                Vector3 done = Sweep(rest, hits, motion, out Collider block, out Vector3 n);
                if (block == null)
                {
                    break;
                }
                rest -= done;
                float rise = block.bounds.max.y - bounds.min.y;
                if (rise > 0f && rise <= stepOffset && motion.y <= 0f)
                {
                    Vector3 up = Sweep(Vector3.up * (rise + 0.001f), null, motion, out Collider roof, out _);
                    if (roof == null)
                    {
                        continue;
                    }
                    transform.position -= up;
                }
                n.y = 0f;
                rest -= n * Vector3.Dot(rest, n);
            }
            if (motion.y != 0f)
            {
                Sweep(new Vector3(0f, motion.y, 0f), hits, motion, out _, out _);
            }
            grounded = (flags & CollisionFlags.Below) != 0;
            float dt = Time.deltaTime;
            vel = dt > 0f ? (transform.position - start) / dt : Vector3.zero;
            foreach (ControllerColliderHit h in hits)
            {
                StubHost.SendMessageTo(go, "OnControllerColliderHit", h);
            }
            return flags;
        }

        // Moves the transform along d up to the first solid bounds in the way; returns the move made.
        Vector3 Sweep(Vector3 d, List<ControllerColliderHit> hits, Vector3 motion, out Collider block, out Vector3 bestN)
        {
            const float skin = 0.001f;
            block = null;
            Bounds me = bounds;
            float best = 1f;
            bestN = Vector3.zero;
            foreach (Collider c in Physics.Live())
            {
                if (c == this || !Physics.Solid(c) || Physics.Same(this, c) || Physics.GetIgnoreLayerCollision(go.layer, c.gameObject.layer))
                {
                    continue;
                }
                Bounds b = c.bounds;
                // The controller collides as its axis-aligned bounds against each collider's
                // bounds, not as Unity's capsule against the real shapes. So a slope or a rounded
                // collider blocks it as its bounding box would.
                if (Physics.RayBox(me.center, d, b.min - me.extents, b.max + me.extents, out float t, out Vector3 n) && t < best)
                {
                    best = t;
                    bestN = n;
                    block = c;
                }
            }
            float len = d.magnitude;
            float move = block == null ? 1f : Math.Max(0f, best - skin / len);
            Vector3 moved = d * move;
            transform.position += moved;
            if (block != null)
            {
                flags |= bestN.y > 0.5f ? CollisionFlags.Below : bestN.y < -0.5f ? CollisionFlags.Above : CollisionFlags.Sides;
                if (hits != null)
                {
                    Bounds now = bounds;
                    hits.Add(new ControllerColliderHit
                    {
                        m_Collider = block, m_Normal = bestN,
                        m_Point = block.bounds.ClosestPoint(now.center - bestN * Vector3.Dot(now.extents, new Vector3(Math.Abs(bestN.x), Math.Abs(bestN.y), Math.Abs(bestN.z))))
                    });
                }
            }
            return moved;
        }
    }

    // Inert: keeps what is set.
    public partial class Joint : Component
    {
        public Rigidbody connectedBody;
    }

    public partial class SpringJoint : Joint
    {
        public float minDistance;
        public float maxDistance;
    }

    public static partial class Physics
    {
        static readonly Dictionary<long, KeyValuePair<Collider, Collider>> triggerPairs = new Dictionary<long, KeyValuePair<Collider, Collider>>();

        static long Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
        }

        static void Send(Collider c, string msg, object arg)
        {
            GameObject g = c.gameObject;
            if (g == null)
            {
                return;
            }
            StubHost.SendMessageTo(g, msg, arg);
            Rigidbody rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != g)
            {
                StubHost.SendMessageTo(rb.gameObject, msg, arg);
            }
        }

        static bool Moves(Collider c) => c is CharacterController || c.attachedRigidbody != null;

        // Parts of one body (same rigidbody, or a controller and its children) don't touch each other.
        internal static bool Same(Collider a, Collider b)
        {
            Rigidbody ra = a.attachedRigidbody;
            if (ra != null && ra == b.attachedRigidbody)
            {
                return true;
            }
            return (a is CharacterController && b.transform.IsChildOf(a.transform)) || (b is CharacterController && a.transform.IsChildOf(b.transform));
        }

        // Fixed step: integrate bodies, then trigger enter/stay/exit by bounds overlap.
        internal static void Simulate()
        {
            bodies.RemoveAll(r => r == null);
            foreach (Rigidbody rb in bodies.ToArray())
            {
                if (rb != null && rb.gameObject.activeInHierarchy)
                {
                    Integrate(rb);
                }
            }
            List<Collider> live = Live();
            int count = live.Count;
            Bounds[] bs = new Bounds[count];
            bool[] moves = new bool[count];
            for (int i = 0; i < count; i++)
            {
                bs[i] = live[i].bounds;
                moves[i] = Moves(live[i]);
            }
            Dictionary<long, KeyValuePair<Collider, Collider>> now = new Dictionary<long, KeyValuePair<Collider, Collider>>();
            for (int i = 0; i < count; i++)
            {
                if (!live[i].isTrigger)
                {
                    continue;
                }
                for (int j = 0; j < count; j++)
                {
                    Collider a = live[i], b = live[j];
                    // Trigger overlap is tested between axis-aligned bounds, so pairs can report
                    // contact where Unity, which tests the real shapes, would not.
                    if (i != j && (moves[i] || moves[j]) && (!b.isTrigger || i < j) && bs[i].Intersects(bs[j]) && !Same(a, b))
                    {
                        now[Key(a, b)] = new KeyValuePair<Collider, Collider>(a, b);
                    }
                }
            }
            foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> p in now)
            {
                string msg = triggerPairs.ContainsKey(p.Key) ? "OnTriggerStay" : "OnTriggerEnter";
                Send(p.Value.Key, msg, p.Value.Value);
                Send(p.Value.Value, msg, p.Value.Key);
            }
            foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> p in triggerPairs)
            {
                Collider a = p.Value.Key, b = p.Value.Value;
                if (!now.ContainsKey(p.Key) && a != null && b != null && live.Contains(a) && live.Contains(b))
                {
                    Send(a, "OnTriggerExit", b);
                    Send(b, "OnTriggerExit", a);
                }
            }
            triggerPairs.Clear();
            foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> p in now)
            {
                triggerPairs[p.Key] = p.Value;
            }
        }

        // Gravity, drag, constraints, then a swept move of the body's solid bounds per axis; what stops it is a contact.
        static void Integrate(Rigidbody rb)
        {
            float dt = Time.fixedDeltaTime;
            Transform t = rb.transform;
            List<Collider> own = new List<Collider>();
            Bounds box = new Bounds();
            foreach (Collider c in rb.GetComponentsInChildren<Collider>())
            {
                if (c.enabled && !c.isTrigger && c.attachedRigidbody == rb)
                {
                    if (own.Count == 0)
                    {
                        box = c.bounds;
                    }
                    box.Encapsulate(c.bounds);
                    own.Add(c);
                }
            }
            Dictionary<Collider, Vector3> hits = new Dictionary<Collider, Vector3>();
            Dictionary<Collider, Vector3> rels = new Dictionary<Collider, Vector3>();
            if (!rb.isKinematic)
            {
                if (rb.useGravity)
                {
                    rb.velocity += gravity * dt;
                }
                rb.velocity *= Mathf.Clamp01(1f - rb.drag * dt);
                // Angular drag is fixed at 0.05, which is Unity's default angularDrag; this stub
                // has no field to change it.
                rb.angularVelocity *= Mathf.Clamp01(1f - 0.05f * dt);
                Vector3 v;
                Vector3 w = rb.angularVelocity;
                if (!rb.freezeRotation && w.sqrMagnitude > 1e-12f)
                {
                    t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * t.rotation;
                }
                Vector3 d = rb.velocity * dt;
                if (own.Count == 0)
                {
                    t.position += d;
                }
                // Resolution only stops the body's encapsulated bounding box along each axis in
                // turn and zeroes that velocity component. Unlike Unity's solver, nothing bounces,
                // no friction acts, and the other body is never pushed.
                for (int axis = 0; axis < 3 && own.Count > 0; axis++)
                {
                    Vector3 step = Vector3.zero;
                    step[axis] = d[axis];
                    if (step[axis] == 0f)
                    {
                        continue;
                    }
                    float best = 1f;
                    Collider hit = null;
                    Vector3 n = Vector3.zero;
                    foreach (Collider c in Live())
                    {
                        if (!Solid(c) || own.Contains(c) || GetIgnoreLayerCollision(rb.gameObject.layer, c.gameObject.layer))
                        {
                            continue;
                        }
                        Bounds b = c.bounds;
                        if (RayBox(box.center, step, b.min - box.extents, b.max + box.extents, out float f, out Vector3 cn) && f < best)
                        {
                            best = f;
                            hit = c;
                            n = cn;
                        }
                    }
                    float move = hit == null ? 1f : Math.Max(0f, best - 0.001f / Math.Abs(step[axis]));
                    t.position += step * move;
                    box.center += step * move;
                    if (hit != null)
                    {
                        Rigidbody o = hit.attachedRigidbody;
                        rels[hit] = rb.velocity - (o != null ? o.velocity : Vector3.zero);
                        hits[hit] = n;
                        v = rb.velocity;
                        v[axis] = 0f;
                        rb.velocity = v;
                    }
                }
            }
            if (own.Count == 0)
            {
                rb.touching.Clear();
                return;
            }
            Bounds grown = box;
            grown.Expand(0.004f);
            HashSet<Collider> touching = new HashSet<Collider>(hits.Keys);
            foreach (Collider c in rb.touching)
            {
                if (c != null && !hits.ContainsKey(c) && Solid(c) && c.enabled && c.gameObject.activeInHierarchy && grown.Intersects(c.bounds))
                {
                    touching.Add(c);
                }
            }
            foreach (Collider c in touching)
            {
                hits.TryGetValue(c, out Vector3 n);
                rels.TryGetValue(c, out Vector3 rel);
                Contact(rb, own[0], c, box, n == Vector3.zero ? Vector3.up : n, rel, rb.touching.Contains(c) ? "OnCollisionStay" : "OnCollisionEnter");
            }
            foreach (Collider c in rb.touching)
            {
                if (c != null && !touching.Contains(c))
                {
                    Contact(rb, own[0], c, box, Vector3.up, Vector3.zero, "OnCollisionExit");
                }
            }
            rb.touching = touching;
        }

        // Blocks movement: enabled, not a trigger, and its body takes part in collisions.
        internal static bool Solid(Collider c)
        {
            if (c.isTrigger || (c is CharacterController cc && !cc.detectCollisions))
            {
                return false;
            }
            Rigidbody r = c.attachedRigidbody;
            return r == null || r.detectCollisions;
        }

        static void Contact(Rigidbody rb, Collider mine, Collider other, Bounds box, Vector3 n, Vector3 rel, string msg)
        {
            Vector3 p = other.bounds.ClosestPoint(box.center);
            // The reported impulse is the body's mass times the normal part of its relative
            // velocity at the hit, not the impulse a solver applied as in Unity. On exit it is
            // always zero.
            Vector3 imp = n * (Math.Abs(Vector3.Dot(rel, n)) * rb.mass);
            Collision toMe = new Collision
            {
                m_Collider = other, m_Impulse = imp,
                m_Contacts = new[] { new ContactPoint { m_Point = p, m_Normal = n, m_Impulse = imp, m_Other = other } }
            };
            Collision toOther = new Collision
            {
                m_Collider = mine, m_Impulse = -imp,
                m_Contacts = new[] { new ContactPoint { m_Point = p, m_Normal = -n, m_Impulse = -imp, m_Other = mine } }
            };
            StubHost.SendMessageTo(rb.gameObject, msg, toMe);
            if (other.gameObject != null)
            {
                StubHost.SendMessageTo(other.gameObject, msg, toOther);
            }
        }
    }
}
