// Stand-in for the A* Pathfinding Project (AstarPath, Pathfinding.*): every path is the straight line between its two points (A* Pathfinding can't be had here).
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

// The scene's pathfinding object; graphs are kept but not built.
public partial class AstarPath : MonoBehaviour
{
    public static AstarPath active;
    public AstarData data = new AstarData();
    readonly Queue<Action> workItems = new Queue<Action>();

    void Awake()
    {
        active = this;
    }

    void OnDestroy()
    {
        if (active == this)
        {
            active = null;
        }
    }

    void Update() => FlushWorkItems();

    /// <summary>
    /// Builds nothing in this stub; in the A* Pathfinding Project, Scan computes the nodes of every
    /// graph.
    /// </summary>
    public void Scan()
    {
    }

    public void Scan(NavGraph graph)
    {
    }

    public void AddWorkItem(Action item) => workItems.Enqueue(item);

    public void FlushWorkItems()
    {
        while (workItems.Count > 0)
        {
            workItems.Dequeue()();
        }
    }
}

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    // A position in millimetres, as graph nodes keep it.
    public partial struct Int3 : IEquatable<Int3>
    {
        public int x, y, z;

        public Int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static explicit operator Int3(Vector3 v) =>
            new Int3(Mathf.RoundToInt(v.x * 1000f), Mathf.RoundToInt(v.y * 1000f), Mathf.RoundToInt(v.z * 1000f));

        public static explicit operator Vector3(Int3 i) => new Vector3(i.x / 1000f, i.y / 1000f, i.z / 1000f);

        public static bool operator ==(Int3 a, Int3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Int3 a, Int3 b) => !(a == b);
        public bool Equals(Int3 o) => this == o;
        public override bool Equals(object o) => o is Int3 i && this == i;
        public override int GetHashCode() => x * 73856093 ^ y * 19349663 ^ z * 83492791;
    }

    public partial class GraphNode
    {
        public Int3 position;
    }

    public partial class PointNode : GraphNode
    {
    }

    public partial struct PathfindingTag
    {
        public uint value;

        public static implicit operator PathfindingTag(uint v) => new PathfindingTag { value = v };
        public static implicit operator uint(PathfindingTag t) => t.value;
    }

    public partial class Path
    {
        public List<GraphNode> path = new List<GraphNode>();
        public List<Vector3> vectorPath = new List<Vector3>();
        public bool error;
    }

    public partial class ABPath : Path
    {
        public Vector3 startPoint;
        public Vector3 endPoint;

        // Fills in the straight path from start to end.
        internal void Build()
        {
            foreach (Vector3 p in new[] { startPoint, endPoint })
            {
                // These nodes belong to no graph; the library's path lists the graph nodes its
                // search crossed.
                path.Add(new GraphNode { position = (Int3)p });
                vectorPath.Add(p);
            }
        }
    }

    public abstract partial class NavGraph
    {
        public string name;
    }

    public partial class PointGraph : NavGraph
    {
        public LayerMask mask;
        public float maxDistance;
        public Transform root;
        readonly List<PointNode> nodes = new List<PointNode>();
        public int nodeCount => nodes.Count;

        public PointNode AddNode(Int3 position)
        {
            var n = new PointNode { position = position };
            nodes.Add(n);
            return n;
        }

        /// <summary>
        /// Links nothing in this stub; the library's PointGraph.ConnectNodes works out the
        /// connections between the nodes.
        /// </summary>
        public void ConnectNodes()
        {
        }
    }

    public partial class NavMeshGraph : NavGraph
    {
        public bool recalculateNormals = true;
        public Mesh sourceMesh;
        public Vector3 offset;
        public Vector3 rotation;
    }

    public partial class AstarData
    {
        readonly List<NavGraph> graphList = new List<NavGraph>();
        /// <summary>
        /// A new array on each read here, so writes into it are lost; the library's graphs is the
        /// array AstarData holds.
        /// </summary>
        public NavGraph[] graphs => graphList.ToArray();

        public NavGraph AddGraph(Type type)
        {
            var g = (NavGraph)Activator.CreateInstance(type);
            graphList.Add(g);
            return g;
        }

        public void AddGraph(NavGraph graph) => graphList.Add(graph);

        public bool RemoveGraph(NavGraph graph) => graphList.Remove(graph);
    }

    // Answers a path request on the next frame; a new request cancels the pending one.
    public partial class Seeker : MonoBehaviour
    {
        // Bit mask of the node tags paths may cross (kept; straight paths cross no tagged nodes).
        public int traversableTags = -1;
        ABPath pending;
        OnPathDelegate callback;
        int requestFrame;

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            if (pending != null)
            {
                pending.error = true;
            }
            pending = new ABPath { startPoint = start, endPoint = end };
            this.callback = callback;
            requestFrame = Time.frameCount;
            return pending;
        }

        void Update()
        {
            if (pending == null || Time.frameCount <= requestFrame)
            {
                return;
            }
            ABPath p = pending;
            OnPathDelegate cb = callback;
            pending = null;
            callback = null;
            p.Build();
            cb?.Invoke(p);
        }
    }

    // An off-mesh link from this object to `end`. The straight paths here never pass through link nodes.
    public partial class NodeLink2 : MonoBehaviour
    {
        public Transform end;

        public Transform StartTransform => transform;
        public Transform EndTransform => end;

        /// <summary>
        /// Always null in this stub; the library returns the link the node belongs to.
        /// </summary>
        public static NodeLink2 GetNodeLink(GraphNode node) => null;
    }
}
