using UnityEngine;

/// <summary>
/// Picks a uniformly distributed point on the mesh surface by choosing a triangle with probability
/// proportional to its area.
/// </summary>
public static class RandomMeshPointSampler
{
    public static Vector3 SamplePointLocal(Mesh mesh)
    {
        if (mesh == null)
        {
            Debug.LogError("Mesh is null");
            return Vector3.zero;
        }

        int[] triangles = mesh.triangles;
        Vector3[] vertices = mesh.vertices;
        // Entry k is the running area of triangles 0..k, so the array never decreases and its last
        // entry equals totalArea. Example: areas 1, 3, 2 give 1, 4, 6.
        float[] cumulativeAreas = new float[triangles.Length / 3];
        float totalArea = 0f;
        int cumAreaIndex = 0;
        // First, gather the area of each triangle
        for (int i = 0; i < triangles.Length; i += 3)
        {
            Vector3 v0 = vertices[triangles[i]];
            Vector3 v1 = vertices[triangles[i + 1]];
            Vector3 v2 = vertices[triangles[i + 2]];
            float triArea = Vector3.Cross(v1 - v0, v2 - v0).magnitude / 2f;
            totalArea += triArea;
            cumulativeAreas[cumAreaIndex] = totalArea;
            cumAreaIndex++;
        }

        // Pick a random point on the mesh by also accounting for the area of the triangles
        float areaPoint = Random.value * totalArea;
        // With no exact match, BinarySearch returns the complement of the first larger entry.
        // Complementing it gives the triangle whose running total first reaches areaPoint, so with
        // 1, 4, 6 a value of 2.5 selects triangle 1.
        int triangleIndex = System.Array.BinarySearch(cumulativeAreas, areaPoint);
        if (triangleIndex < 0)
            triangleIndex = ~triangleIndex;

        // Edgepoints of the random triangle
        int index0 = triangles[triangleIndex * 3];
        int index1 = triangles[triangleIndex * 3 + 1];
        int index2 = triangles[triangleIndex * 3 + 2];

        Vector3 p0 = vertices[index0];
        Vector3 p1 = vertices[index1];
        Vector3 p2 = vertices[index2];

        // Random usage of barycentric coordinates to get a random point inside the triangle
        float r1 = Random.value;
        float r2 = Random.value;

        // A pair summing past 1 would land outside the triangle. Mirroring it back keeps the point
        // inside and keeps the spread uniform.
        if (r1 + r2 > 1f)
        {
            r1 = 1f - r1;
            r2 = 1f - r2;
        }

        Vector3 randomPoint = p0 + r1 * (p1 - p0) + r2 * (p2 - p0);
        return randomPoint;
    }

    public static Vector3 SamplePointWorld(Mesh mesh, Transform meshTransform)
    {
        Vector3 point = SamplePointLocal(mesh);
        return meshTransform.TransformPoint(point);
    }
}
