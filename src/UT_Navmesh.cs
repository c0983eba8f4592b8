using Pathfinding;
using UnityEngine;
/// <summary>
/// Requires a MeshCollider on this object. Its shared mesh becomes a navmesh graph placed at this
/// transform's position and rotation.
/// </summary>
public class UT_Navmesh : MonoBehaviour
{
    private NavMeshGraph navmesh = new NavMeshGraph();
    private MeshCollider meshCollider;

    private void Awake()
    {
    }

    private void Initialize()
    {
        if (meshCollider == null)
        {
            meshCollider = GetComponent<MeshCollider>();
        }

        // Load the custom navmesh
        navmesh.recalculateNormals = false;
        navmesh.sourceMesh = meshCollider.sharedMesh;
        navmesh.offset = transform.position;
        navmesh.rotation = transform.rotation.eulerAngles;
    }

    /// <summary>
    /// Every enable adds the graph and rescans all graphs, and every disable does the same after
    /// removal. AstarPath.active must already exist when this is enabled.
    /// </summary>
    private void OnEnable()
    {
        Initialize();
        // Add the navmesh to the Astar graph
        AstarPath.active.data.AddGraph(navmesh);

        // Refresh the graph
        AstarPath.active.Scan();
    }
    private void OnDisable()
    {
        // Remove the navmesh from the active graphs
        if (AstarPath.active != null && AstarPath.active.data != null)
        {
            AstarPath.active.data.RemoveGraph(navmesh);

            // Refresh the graph
            AstarPath.active.Scan();
        }
    }
}
