/*
 * Spawns a random number of prefabs at random points on this object's mesh, drawn from a spawn
 * table when one is set and otherwise from a plain list. An optional seed makes the results
 * repeatable. A target parent's active children can count against the amount, so respawning tops
 * the group up instead of adding a full batch.
 */
using System.Collections.Generic;
using UnityEngine;

public class UT_MeshFaceSpawner : Drawing.MonoBehaviourGizmos
{
    public int minSpawnAmount = 1, maxSpawnAmount = 5;
    public SpawnTable spawnTable;
    public List<GameObject> spawnObjects;
    public bool spawnOnStart;
    public Transform parentObject;
    public bool checkTargetParentForSpawnReduction;
    List<Vector3> testSamples;

    public bool useSeed;
    public int seed;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        if (spawnOnStart)
            Spawn();
    }
    public void Spawn()
    {
        if (useSeed)
            Random.InitState(seed++);
        // Integer Random.Range excludes its maximum, so the defaults give 1 to 4.
        int amount = Random.Range(minSpawnAmount, maxSpawnAmount);
        Transform p;
        if (parentObject != null)
        {
            if (checkTargetParentForSpawnReduction)
            {
                int targetChildren = parentObject.childCount;
                for (int i = targetChildren - 1; i >= 0; i--)
                {
                    Transform child = parentObject.GetChild(i);
                    if (!child.gameObject.activeSelf)
                    {
                        Destroy(child.gameObject);
                        targetChildren--;
                    }
                }
                // Inactive children are destroyed and only active ones count: an amount of 4 with
                // 3 active children leaves 1, and 5 active children give a negative value that is
                // clamped to 0 below.
                amount = Mathf.Min(amount, amount - targetChildren);
            }
            p = parentObject;
        }
        else
        {
            p = transform.parent;
        }
        if (useSeed)
            Random.InitState(seed++);
        amount = Mathf.Max(amount, 0);
        if (amount == 0)
            return;
        for (int i = 0; i < amount; i++)
        {
            if (spawnTable != null)
            {
                Instantiate(spawnTable.GetRandomSpawnObject().GetRandomPrefab(), RandomMeshPointSampler.SamplePointWorld(GetComponent<MeshFilter>().sharedMesh, transform), transform.rotation, p);
            }
            else
            {
                Instantiate(spawnObjects[Random.Range(0, spawnObjects.Count)], RandomMeshPointSampler.SamplePointWorld(GetComponent<MeshFilter>().sharedMesh, transform), transform.rotation, p);
            }
        }
    }
    public override void DrawGizmos()
    {
        if (testSamples == null)
            testSamples = new List<Vector3>();
        if (Drawing.GizmoContext.InSelection(this))
        {
            // The samples are cached and regenerated only when maxSpawnAmount changes, so the
            // preview points stay still between repaints.
            if (testSamples.Count != maxSpawnAmount)
            {
                testSamples.Clear();
                for (int i = 0; i < maxSpawnAmount; i++)
                {
                    testSamples.Add(RandomMeshPointSampler.SamplePointWorld(GetComponent<MeshFilter>().sharedMesh, transform));
                }
            }
            List<Vector3> samples = testSamples;
            for (int i = 0; i < maxSpawnAmount; i++)
            {
                Drawing.Draw.SphereOutline(samples[i], 0.2f, Color.yellow);
            }
        }
    }
}
