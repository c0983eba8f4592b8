using UnityEngine;
using Drawing;
using System.Collections.Generic;

/// <summary>
/// Runs in edit mode too, so Start checks Application.isPlaying before projecting.
/// </summary>
[ExecuteInEditMode]
public class UT_MeshDecalProjector : MonoBehaviourGizmos
{
    public float decalSize = 1.0f;               // World-space size of the decal
    public float decalDepth = 0.1f;              // Depth of the decal volume (how far “into” the surface we will look)
    public float offset = 0.1f;                    // Offset to move decals away from overlapping geometry
    public Material decalMaterial;           // Material for the decal
    public LayerMask affectedLayers;         // Layers to check for geometry
    public bool projectOnStart;              // project a single decal at the start

    private GameObject decal;                // The GameObject holding the decal mesh

    private void Start()
    {
        // projectie at start
        if (projectOnStart && Application.isPlaying)
        {
            // Raycast forward to find geometry
            RaycastHit hit;

            // The ray uses the default mask and reaches 100 units. affectedLayers is tested later,
            // so a hit on an excluded layer gives a decal object with no mesh.
            if (Physics.Raycast(transform.position, transform.forward, out hit, 100.0f))
            {
                // Get the item
                Vector3 position = hit.point;
                Vector3 normal = hit.normal;
                GameObject targetObject = hit.collider.gameObject;

                Debug.Log(hit.collider.name);
                // Project the newly generted
                ProjectDecal(position, normal, targetObject);
            }
        }
    }

    /// <summary>
    /// Every child of this object is treated as an earlier decal and destroyed, so nothing else
    /// should be parented here. DestroyImmediate is used because Destroy is not allowed in edit
    /// mode.
    /// </summary>
    public void ProjectDecal(Vector3 position, Vector3 normal, GameObject targetObject)
    {
        // Destroy the prior decals if any
        for (int i = 0; i < transform.childCount; i++)
            DestroyImmediate(transform.GetChild(i).gameObject);

        // Create a new decal object
        decal = new GameObject("MeshDecal");
        decal.transform.parent = transform;
        decal.transform.position = position;
        // Local +Z points into the surface, so local x and y run along it and z measures depth.
        decal.transform.rotation = Quaternion.LookRotation(-normal); // Align decal with the surface normal
        decal.transform.localScale = Vector3.one;

        // Add mesh filter and renderer
        MeshFilter meshFilter = decal.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = decal.AddComponent<MeshRenderer>();
        meshRenderer.material = decalMaterial;

        // Generate the decal mesh by analyzing nearby geometry
        Mesh decalMesh = GenerateDecalMesh(decal.transform, targetObject);
        // With no mesh the decal GameObject still exists, holding an empty MeshFilter.
        if (decalMesh != null)
        {
            meshFilter.mesh = decalMesh;
        }
    }

    private Mesh GenerateDecalMesh(Transform decalTransform, GameObject targetObject)
    {
        // Define a volume for the decal
        Vector3 decalVolumeSize = new Vector3(decalSize * 0.5f, decalSize * 0.5f, decalDepth * 0.5f);
        // For example, decalSize 1 and decalDepth 0.1 give half extents (0.5, 0.5, 0.05) and a 1 x
        // 1 x 0.1 box.
        Bounds decalBounds = new Bounds(decalTransform.position, decalVolumeSize * 2);

        // Use the target's renderer
        Renderer[] renderers = { targetObject.GetComponent<Renderer>() };

        List<Vector3> vertices = new List<Vector3>();
        List<Vector3> normals = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> triangles = new List<int>();

        foreach (Renderer renderer in renderers)
        {
            if (renderer == null)
            {
                continue;
            }

            // Layer test: an object on layer 8 needs bit 1 << 8 = 256 set in affectedLayers.
            if (renderer.bounds.Intersects(decalBounds) && (affectedLayers.value & (1 << renderer.gameObject.layer)) != 0)
            {
                MeshFilter meshFilter = renderer.GetComponent<MeshFilter>();
                if (meshFilter == null)
                {
                    continue;
                }

                Mesh sourceMesh = meshFilter.sharedMesh;
                if (sourceMesh == null)
                {
                    continue;
                }

                // Transform mesh data to world space, then to decal local space
                Matrix4x4 localToDecalLocal = decalTransform.worldToLocalMatrix * meshFilter.transform.localToWorldMatrix;

                Vector3[] sourceVertices = sourceMesh.vertices;
                Vector3[] sourceNormals = sourceMesh.normals;
                int[] sourceTriangles = sourceMesh.triangles;

                // Keep triangles that touch the decal's bounds
                for (int i = 0; i < sourceTriangles.Length; i += 3)
                {
                    // Generate the vertices to work with
                    Vector3[] triangleVertices = new Vector3[3];
                    Vector3[] triangleNormals = new Vector3[3];

                    // Cast each vertex
                    for (int j = 0; j < 3; j++)
                    {
                        int index = sourceTriangles[i + j];

                        // Original data in local space
                        Vector3 v = sourceVertices[index];
                        Vector3 n = sourceNormals[index];

                        // Offset + transform to decal space
                        v = localToDecalLocal.MultiplyPoint(v + n * offset);
                        n = localToDecalLocal.MultiplyVector(n);

                        // Store the vertices into a temporary list
                        triangleVertices[j] = v;
                        triangleNormals[j] = n;
                    }

                    // Keep if at least one vertex is inside
                    if (ClipTriangleToBounds(triangleVertices, decalVolumeSize))
                    {
                        // Vertices are never shared; each kept triangle adds three new ones.
                        int startVertex = vertices.Count;
                        vertices.AddRange(triangleVertices);
                        normals.AddRange(triangleNormals);

                        // Generate UV coordinates
                        for (int j = 0; j < 3; j++)
                        {
                            // For example, with decalSize 1, x = -0.5 maps to u = 0 and x = 0.5
                            // maps to u = 1. Vertices outside the box get UVs beyond 0..1.
                            Vector2 uv = new Vector2(triangleVertices[j].x / decalSize + 0.5f, triangleVertices[j].y / decalSize + 0.5f);
                            uvs.Add(uv);
                        }

                        triangles.Add(startVertex);
                        triangles.Add(startVertex + 1);
                        triangles.Add(startVertex + 2);
                    }
                }
            }
        }

        // Return null if no geometry was found
        if (vertices.Count == 0)
            return null;

        // Create the final mesh
        Mesh mesh = new Mesh
        {
            vertices = vertices.ToArray(),
            normals = normals.ToArray(),
            uv = uvs.ToArray(),
            triangles = triangles.ToArray()
        };

        return mesh;
    }

    // Checks whether any vertex of a triangle lies within +/- halfSize
    private bool ClipTriangleToBounds(Vector3[] triangle, Vector3 halfSize)
    {
        foreach (var v in triangle)
        {
            if (Mathf.Abs(v.x) <= halfSize.x &&
                Mathf.Abs(v.y) <= halfSize.y &&
                Mathf.Abs(v.z) <= halfSize.z)
            {
                return true;
            }
        }
        return false;
    }

    public override void DrawGizmos()
    {
        // The preview is drawn only for projectors set to project on start.
        if (projectOnStart && Drawing.GizmoContext.InSelection(this))
        {
            // Draw a line from the decal transform to indicate the decal direction
            Drawing.Draw.DashedLine(transform.position, transform.position + transform.forward, 0.1f, 0.1f, Color.yellow);

            // Draw the decal size
            Drawing.Draw.WireBox(transform.position, decalSize, Color.yellow);
        }
    }
}
