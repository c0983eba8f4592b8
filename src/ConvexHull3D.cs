using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a triangle mesh of the convex hull of a point set using QuickHull.
/// </summary>
public static class ConvexHull3D
{
    // This just lets us quickly rebuild without recalculating everything
    static Vector3[] lastUsedPoints;

    /// <summary>
    /// Returns null for null input or fewer than four points. The count is taken before duplicates
    /// are removed. The starting tetrahedron needs four distinct points that are not all on one
    /// plane.
    /// </summary>
    public static Mesh GenerateConvexHullMesh(List<Vector3> points)
    {
        // At least 4 points needed for a 3d convex hull
        if (points == null || points.Count < 4)
            return null;

        // Remove duplicate verts just in case they creep in
        HashSet<Vector3> uniquePoints = new HashSet<Vector3>(points);
        // HashSet order is unspecified. From here on, every point index refers to cleanedPoints,
        // not to the input list.
        Vector3[] cleanedPoints = new Vector3[uniquePoints.Count];
        uniquePoints.CopyTo(cleanedPoints);
        // Must be set before FacesToMesh runs, because that reads the points from here and not
        // from an argument.
        lastUsedPoints = cleanedPoints;

        // Build exact convex hull surface with QuickHull3D in a Mesh
        Mesh convexHull = FacesToMesh(QuickHull(cleanedPoints));
        return convexHull;
    }

    // QuickHull algorithm for accurate convex hull
    private static List<Face> QuickHull(Vector3[] points)
    {
        // Find the two most-distant points on the x-axis
        int minXPoint = 0, maxXPoint = 0;
        // On ties the first index is kept.
        for (int i = 1; i < points.Length; i++)
        {
            if (points[i].x < points[minXPoint].x) minXPoint = i;
            if (points[i].x > points[maxXPoint].x) maxXPoint = i;
        }

        int pointA = minXPoint, pointB = maxXPoint;
        float maxDistance = -1f;
        int pointC = -1;

        // Find the point most distant from the line AB
        for (int i = 0; i < points.Length; i++)
        {
            if (i != pointA && i != pointB)
            {
                // The cross product's magnitude is |AB| × the point's distance from line AB. |AB|
                // is the same for every point, so comparing magnitudes picks the farthest point
                // without dividing.
                float distance = Vector3.Cross(points[pointB] - points[pointA], points[i] - points[pointA]).magnitude;
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    pointC = i;
                }
            }
        }

        // Find the point most distant from the triangle ABC
        float maxDistance2 = -1f;
        int pointD = -1;

        // Not normalized. The dot product below is the distance from the plane times
        // |planeNormal|, which is enough for comparing.
        Vector3 planeNormal = Vector3.Cross(points[pointB] - points[pointA], points[pointC] - points[pointA]);
        for (int i = 0; i < points.Length; i++)
        {
            if (i != pointA && i != pointB && i != pointC)
            {
                float distance = Mathf.Abs(Vector3.Dot(points[i] - points[pointA], planeNormal));
                if (distance > maxDistance2)
                {
                    maxDistance2 = distance;
                    pointD = i;
                }
            }
        }

        List<Face> initialPyramid = new List<Face>();

        // Make sure D is behind the triangle plane, so every face of the pyramid faces outward
        if (Vector3.Dot(planeNormal, points[pointD] - points[pointA]) > 0)
        {
            var t = pointB; // swap pointB and pointC
            pointB = pointC;
            pointC = t;

            // Need to re-calculate plane normal too
            planeNormal = Vector3.Cross(points[pointB] - points[pointA], points[pointC] - points[pointA]);
        }

        Face f0 = new Face(pointA, pointB, pointC, points);
        Face f1 = new Face(pointA, pointC, pointD, points);
        Face f2 = new Face(pointA, pointD, pointB, points);
        Face f3 = new Face(pointB, pointD, pointC, points);
        initialPyramid.Add(f0);
        initialPyramid.Add(f1);
        initialPyramid.Add(f2);
        initialPyramid.Add(f3);

        // Assign remaining points to faces
        for (int i = 0; i < points.Length; i++)
        {
            if (i != pointA && i != pointB && i != pointC && i != pointD)
            {
                int faceIndex = -1;
                // A point with no positive distance to any face gets no face and drops out of all
                // later steps.
                float maxDotSoFar = 0.0f;
                for (int f = 0; f < initialPyramid.Count; f++)
                {
                    // Note that normal is already normalized, so this isn't a true dot
                    float dot = Vector3.Dot(initialPyramid[f].normal, points[i] - points[initialPyramid[f].vertIndices[0]]);
                    if (dot > 0 && dot > maxDotSoFar)
                    {
                        maxDotSoFar = dot;
                        faceIndex = initialPyramid.IndexOf(initialPyramid[f]);
                    }
                }
                if (faceIndex >= 0)
                {
                    initialPyramid[faceIndex].outside.Add(i);
                }
            }
        }

        // Now iterate over the faces and continue adding points
        bool finalHull = false;
        // Each pass expands one face that has outside points, then restarts the scan, because
        // UpdateHullWithPoint changes the face list. It stops once no face has outside points.
        while (finalHull != true)
        {
            finalHull = true;
            for (int i = 0; i < initialPyramid.Count; i++)
            {
                Face face = initialPyramid[i];

                if (face.outside.Count > 0) // There are points assigned to this face
                {
                    int furthestPoint = GetFurthestPoint(face, points);
                    UpdateHullWithPoint(ref initialPyramid, face, furthestPoint, points);
                    finalHull = false;
                    break;
                }
            }
        }

        return initialPyramid;
    }

    // For a given face, find the point that is furthest "outside" (aka most aligned to the faces normal)
    private static int GetFurthestPoint(Face face, Vector3[] points)
    {
        // outside must not be empty. The caller checks Count > 0 first.
        int furthestPointIndex = face.outside[0]; // Get first point outside of face
        float furthestDist = Vector3.Dot(face.normal, points[furthestPointIndex] - points[face.vertIndices[0]]);

        // Check for more points being further away, change if there is one
        foreach (int i in face.outside)
        {
            // normal is unit length, so this is the signed distance from the face plane.
            float distance = Vector3.Dot(face.normal, points[i] - points[face.vertIndices[0]]);
            if (distance > furthestDist)
            {
                furthestDist = distance;
                furthestPointIndex = i;
            }
        }
        return furthestPointIndex;
    }

    // Need to create new faces out of any face which can see this point,
    // Then re-assign any points no longer covered by a face
    private static void UpdateHullWithPoint(ref List<Face> faces, Face face, int pointIndex, Vector3[] points)
    {
        List<Face> visibleFaces = new List<Face>();

        // Find every face that this point can "See"
        foreach (Face currentFace in faces)
        {
            // Strictly above: a point lying on a face plane does not see that face.
            if (currentFace.PointAboveFace(points[pointIndex], points[currentFace.vertIndices[0]]))
            {
                visibleFaces.Add(currentFace);
            }
        }

        // Find horizon edges, edges which have one vertex which can "See" the point, and one vertex which cannot,
        // This can be found by posting only edges which do not already have an opposite dual (An edge with reverse indexes)
        HashSet<(int, int)> edges = new HashSet<(int, int)>();

        foreach (Face visibleFace in visibleFaces)
        {
            for (int i = 0; i < 3; i++)
            {
                int a = visibleFace.vertIndices[i];
                int b = visibleFace.vertIndices[(i + 1) % 3];

                // Kept as the face winds, so an edge shared by two visible faces appears as (a,b)
                // and (b,a).
                edges.Add((a, b));
            }
        }

        // Remove edges which have a dual
        HashSet<(int, int)> visibleToInvisibleEdges = new HashSet<(int, int)>();

        List<(int, int)> edgesToRemove = new List<(int, int)>();
        Dictionary<(int, int), int> edgeUsageCounter = new Dictionary<(int, int), int>();

        foreach ((int, int) edge in edges)
        {
            if (!edgeUsageCounter.ContainsKey(edge))
                edgeUsageCounter[edge] = 0;

            edgeUsageCounter[edge] += edges.Contains((edge.Item2, edge.Item1)) ? 2 : 1;
        }

        foreach (var kvp in edgeUsageCounter)
        {
            if (kvp.Value > 1)
                edgesToRemove.Add(kvp.Key); // If the count is > 1, that means there are more than one of the same edge value, aka duplicates, so we remove them
        }

        foreach ((int, int) edge in edgesToRemove)
        {
            edges.Remove(edge); // Remove shared edges
        }

        // Also remove visible faces
        foreach (Face visibleFace in visibleFaces)
        {
            // Faces are removed by reference.
            faces.Remove(visibleFace);
        }

        // Now create new faces
        List<Face> newFaces = new List<Face>();
        foreach ((int, int) edge in edges)
        {
            int a = edge.Item1;
            int b = edge.Item2;

            // New faces keep the removed face's winding along the horizon edge, so they face outward.
            Face newFace = new Face(a, b, pointIndex, points);
            newFaces.Add(newFace);
        }

        // Add new faces to our faces list
        faces.AddRange(newFaces);

        // Re-assign points that were outside visible faces
        List<int> outsidePoints = new List<int>();
        foreach (Face visibleFace in visibleFaces)
        {
            outsidePoints.AddRange(visibleFace.outside);
        }
        HashSet<int> pointsToReassign = new HashSet<int>(outsidePoints);
        // The new apex is now on the hull, so it is not reassigned.
        pointsToReassign.Remove(pointIndex); // Remove the used point since no longer outside a face

        foreach (int p in pointsToReassign)
        {
            // Only the new faces are candidates. A point with no positive distance to any of them
            // is treated as inside and dropped.
            float maxDot = 0f;
            Face associatedFace = null;

            foreach (Face newFace in newFaces)
            {
                float dot = Vector3.Dot(newFace.normal, points[p] - points[newFace.vertIndices[0]]);
                if (dot > 0 && dot > maxDot)
                {
                    maxDot = dot;
                    associatedFace = newFace;
                }
            }

            if (associatedFace != null)
            {
                associatedFace.outside.Add(p);
            }
        }
    }

    /// <summary>
    /// Reads point positions from lastUsedPoints, so it is only valid after GenerateConvexHullMesh
    /// has stored the cleaned array.
    /// </summary>
    private static Mesh FacesToMesh(List<Face> faces)
    {
        HashSet<int> uniqueVerts = new HashSet<int>();
        foreach (Face f in faces)
        {
            uniqueVerts.Add(f.vertIndices[0]);
            uniqueVerts.Add(f.vertIndices[1]);
            uniqueVerts.Add(f.vertIndices[2]);
        }

        return BuildMeshFromFaces(faces, lastUsedPoints);
    }

    // Doesn't include unused points
    static Mesh BuildMeshFromFaces(List<Face> faces, Vector3[] points)
    {
        HashSet<int> uniqueVertIndices = new HashSet<int>();

        foreach (Face f in faces)
        {
            uniqueVertIndices.Add(f.vertIndices[0]);
            uniqueVertIndices.Add(f.vertIndices[1]);
            uniqueVertIndices.Add(f.vertIndices[2]);
        }

        Dictionary<int, int> oldToNewIndex = new Dictionary<int, int>();
        List<Vector3> newVerts = new List<Vector3>();

        // New vertex order follows HashSet order. Triangles are remapped through oldToNewIndex, so
        // the shape does not depend on it.
        foreach (int idx in uniqueVertIndices)
        {
            oldToNewIndex[idx] = newVerts.Count;
            newVerts.Add(points[idx]);
        }

        List<int> newTriangles = new List<int>();
        foreach (Face f in faces)
        {
            newTriangles.Add(oldToNewIndex[f.vertIndices[0]]);
            newTriangles.Add(oldToNewIndex[f.vertIndices[1]]);
            newTriangles.Add(oldToNewIndex[f.vertIndices[2]]);
        }

        // The default 16-bit index format limits the mesh to 65535 vertices.
        Mesh hullMesh = new Mesh
        {
            vertices = newVerts.ToArray(),
            triangles = newTriangles.ToArray()
        };
        // Faces share vertices, so recalculated normals are averaged across neighbouring faces and
        // the hull shades smoothly rather than faceted.
        hullMesh.RecalculateNormals();
        hullMesh.RecalculateBounds();

        return hullMesh;
    }

    private static Mesh FacesToMesh(List<Face> faces, Vector3[] points)
    {
        List<Vector3> newVerts = new List<Vector3>();
        Dictionary<int, int> oldToNewIndex = new Dictionary<int, int>();

        foreach (Face face in faces)
        {
            foreach (int idx in face.vertIndices)
            {
                // Vertex order follows first appearance in the face list, so the same faces always
                // give the same layout.
                if (!oldToNewIndex.ContainsKey(idx))
                {
                    oldToNewIndex[idx] = newVerts.Count;
                    newVerts.Add(points[idx]);
                }
            }
        }

        List<int> newTriangles = new List<int>();
        foreach (Face face in faces)
        {
            newTriangles.Add(oldToNewIndex[face.vertIndices[0]]);
            newTriangles.Add(oldToNewIndex[face.vertIndices[1]]);
            newTriangles.Add(oldToNewIndex[face.vertIndices[2]]);
        }

        // Set the Mesh
        Mesh hullMesh = new Mesh
        {
            vertices = newVerts.ToArray(),
            triangles = newTriangles.ToArray(),
        };
        hullMesh.RecalculateNormals();
        hullMesh.RecalculateBounds();

        return hullMesh;
    }

    /// <summary>
    /// A triangle made of indices into the shared point array, with a unit normal from
    /// (v1−v0)×(v2−v0) and the points assigned to it.
    /// </summary>
    private class Face
    {
        public Vector3 normal;
        public int[] vertIndices;
        public List<int> outside;

        public Face(int v0, int v1, int v2, Vector3[] points)
        {
            vertIndices = new int[] { v0, v1, v2 };

            // For collinear vertices the cross product is zero and Normalize returns zero, so no
            // point ever counts as above such a face.
            normal = Vector3.Normalize(Vector3.Cross(points[v1] - points[v0], points[v2] - points[v0]));

            outside = new List<int>();
        }
        public bool PointAboveFace(Vector3 p, Vector3 refPoint)
        {
            // Strict > 0: points lying on the plane are not above it.
            return Vector3.Dot(p - refPoint, normal) > 0f;
        }
    }
}
