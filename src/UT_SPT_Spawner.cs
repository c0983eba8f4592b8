/*
 * Spawns objects picked from a SpawnTable at this object's position, by default once on Start.
 * Spawn rolls how many to create, asks the table for a weighted entry and that entry for a prefab,
 * then places it at a random offset with optional random rotation. It parents the object to the
 * current level and can grow it in from 10% scale. TryGetSpawnPosition is a separate query that
 * measures a prefab's mesh bounds and searches for a collider-free spot near the spawner.
 */
using System.Collections;
using System.Collections.Generic;
using Drawing;
using UnityEngine;

public class UT_SPT_Spawner : Drawing.MonoBehaviourGizmos
{
    [Header("Table and Spawning Settings")]
    public SpawnTable spawnTable;  // Reference to the spawn table
    public bool spawnOnStart = true;
    public bool scaleUp = true;
    public bool forceSpawnIfNoSpaceFound = false;
    public float searchRadius = 5f;  // Radius where the script will look for a free space
    public int maxAttempts = 10;  // Maximum number of attempts to find a free space
    /// <summary>
    /// Both bounds are inclusive; with a minimum of 0, a spawner may create nothing.
    /// </summary>
    [Range(0,5)] public int minSpawnAmount = 1;
    [Range(0,5)] public int maxSpawnAmount = 1;
    public bool setParentToCurrentLevel = true;
    /// <summary>
    /// Radius of the sphere the spawn point is jittered within; 0 spawns exactly at the spawner.
    /// </summary>
    public float randomOffset;
    [Header("Placement Options")]
    public bool placeBottomAtSpawner = false;

    [Header("Debug Options")]
    public bool debugDraw = false;
    public bool randomRotation = false;

    private void Start()
    {
        if (spawnOnStart) {
            Spawn();
        }
    }

    public void Spawn() {
        if (spawnTable == null) {
            Debug.LogWarning("No spawn table assigned to spawner.");
            return;
        }

        // The int Random.Range excludes its maximum, hence the +1: min 1 and max 3 yield 1, 2 or
        // 3.
        int amount = Random.Range(minSpawnAmount, maxSpawnAmount+1);
        for(int i = 0; i < amount; i++) {
            Vector3 offset = Random.insideUnitSphere * randomOffset;

            SpawnTable.SpawnTableAsset spawnTableAsset = spawnTable.GetRandomSpawnObject();
            if(spawnTableAsset == null || spawnTableAsset.prefabs == null) {
                Debug.LogWarning("No valid object chosen or prefab missing in the table.");
                // A missing entry ends the whole call, so the remaining iterations are skipped
                // too.
                return;
            }

            Quaternion rotation = Quaternion.identity;
            if(randomRotation) {
                // Tilts up to 20 degrees on X and Z and turns up to 180 degrees about Y, on top of
                // the spawner's own rotation.
                rotation = Quaternion.Euler(Random.value * 20f, Random.value * 180f, Random.value * 20f)*gameObject.transform.rotation;
            }


            // Instantiate the chosen object at the spawn position
            GameObject spawnedObject = Instantiate(spawnTableAsset.GetRandomPrefab(), gameObject.transform.position + offset, rotation);
            // Parenting happens only once the world loader is initialized; otherwise the object
            // stays at the scene root.
            if(setParentToCurrentLevel && WorldLoader.initialized) { spawnedObject.transform.parent = WorldLoader.instance.GetCurrentLevel().level.transform; }

            if(scaleUp) { StartCoroutine(SpawnScale(spawnedObject.transform)); }
        }
    }

    /// <summary>
    /// Returns true with spawnPos set to a free position, trying the spawner position first and
    /// then up to maxAttempts random points within searchRadius. dryRun skips all overlap tests and
    /// returns the adjusted spawner position.
    /// </summary>
    public bool TryGetSpawnPosition(GameObject prefab, out Vector3 spawnPos, out Bounds spawnBounds, bool dryRun = false)
    {
        MeshFilter[] meshFilters;
        spawnPos = transform.position;
        spawnBounds = new Bounds();
        if (prefab == null)
        {
            return false;
        }
        
        
        
        // Retrieve the MeshFilter component
        meshFilters = prefab.GetComponentsInChildren<MeshFilter>();
        if (meshFilters == null || meshFilters.Length == 0)
        {
            // A prefab without meshes is treated as a zero-size box at the spawner, so only
            // colliders touching that point count as overlap.
            Draw.Cross(transform.position, 0.5f, Color.yellow);
            spawnBounds = new Bounds(transform.position, Vector3.zero);
            spawnPos = AdjustForBottom(transform.position, spawnBounds.extents);
            if (dryRun) { return true; }
            if(!IsOverlapping(spawnPos, spawnBounds.extents))
            {
                return true;
            }
            return false;
        }
        
        // Each mesh's bounds are in that mesh's own local space and are merged as they are,
        // without the child transforms.
        spawnBounds = meshFilters[0].sharedMesh.bounds;
        for (int i = 1; i < meshFilters.Length; i++){
            spawnBounds.Encapsulate(meshFilters[i].sharedMesh.bounds);
        }

        Draw.WireBox(transform.position, spawnBounds.extents, Color.yellow);
        // Calculate required vertical space
        Vector3 halfExtents = spawnBounds.extents;
        spawnBounds.size = Vector3.Scale(spawnBounds.size, prefab.transform.localScale);
        Vector3 centerPosition = transform.position;

        if (dryRun) {
            spawnPos = AdjustForBottom(centerPosition, halfExtents);
            return true;
        }
        
        // **Step 1: Try Directly at the Spawner Position**
        Vector3 firstAttemptPosition = AdjustForBottom(centerPosition, halfExtents);
        if (!IsOverlapping(firstAttemptPosition, halfExtents))
        {
            spawnPos = firstAttemptPosition;
            return true;
        }

        // **Step 2: Try Multiple Random Points Nearby**
        for (int i = 0; i < maxAttempts; i++)
        {
            // Random points can fall anywhere in the sphere, but AdjustForBottom may then replace
            // their height.
            Vector3 randomDirection = Random.insideUnitSphere * searchRadius;
            Vector3 randomPosition = centerPosition + randomDirection;

            // Adjust Y just like in the first step
            randomPosition = AdjustForBottom(randomPosition, halfExtents);

            // **Check if this new position is free**
            if (!IsOverlapping(randomPosition, halfExtents))
            {
                spawnPos = randomPosition;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Remembers the prefab's scale, shrinks the object to 10%, then each frame closes a
    /// 5*deltaTime share of the remaining gap. At 60 fps that is about 8% per frame, an easing that
    /// slows near the target. It stops within 0.01 and snaps to the exact scale.
    /// </summary>
    private IEnumerator SpawnScale(Transform targetObject) {
        Vector3 scaleTarget = targetObject.localScale;
        targetObject.localScale = scaleTarget*0.1f;

        while(Vector3.Distance(targetObject.localScale, scaleTarget) > 0.01f) {
            targetObject.localScale = Vector3.Lerp(targetObject.localScale, scaleTarget, Time.deltaTime*5);
            yield return null;
        }
        targetObject.localScale = scaleTarget;
    }

    /// <summary>
    /// With placeBottomAtSpawner, the box centre is raised half its height above the spawner so its
    /// bottom rests at spawner height. For example, a spawner at y 10 and a height of 2 put the
    /// centre at 11. X and Z are kept.
    /// </summary>
    private Vector3 AdjustForBottom(Vector3 candidatePos, Vector3 halfExtents)
    {
        if(placeBottomAtSpawner) {
            candidatePos.y = transform.position.y + halfExtents.y;
        }
        return candidatePos;
    }

    
    private bool IsOverlapping(Vector3 position, Vector3 halfExtents)
    {
        // Uses an axis-aligned box, so any collider it touches counts, whatever the prefab's
        // rotation.
        return Physics.OverlapBox(position, halfExtents, Quaternion.identity).Length > 0;
    }

    public override void DrawGizmos() {
        // Gizmos draw only when debugDraw is on and a table is assigned.
        if(!debugDraw || spawnTable == null) return;

        // Draw gizmo cube of object size at spawn location
        DrawDebugCube();
    }

    private void DrawDebugCube() {
        
    }
}
