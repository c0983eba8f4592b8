/*
 * Spawns a random number of prefabs around itself, once, and then deactivates its own object.
 * Spawning happens in Start when spawnOnStart is set, or on the first physics step with the local
 * player within playerVicinity. Because FixedUpdate stops on an inactive object, this deactivation
 * is what makes the spawner one-shot. Prefabs come from spawnTable when one is set and from
 * spawnObjects otherwise. They are placed at random points in a sphere of radius spawnRange, or on
 * surfaces found by raycasts. The save data records whether the object is still active, so a
 * spawner that already fired stays off after loading.
 */
using Drawing;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class UT_TriggerSpawner : MonoBehaviourGizmos, SaveableObject
{
    public SpawnTable spawnTable;

    public float playerVicinity = 10;

    public float spawnRange = 1;

    public int minSpawnAmount = 1;
    public int maxSpawnAmount = 5;

    public List<GameObject> spawnObjects;

    public bool useRays;
    public LayerMask spawnLayerMask;

    public bool spawnOnStart;

    public bool saveState;
    public string saveStateID = "";

    public bool useSeed;
    public int seed;

    // Start is called before the first frame update
    void Start()
    {
        if (spawnOnStart)
        {
            Spawn();
        }
    }

    void FixedUpdate()
    {
        if(CL_GameManager.gMan == null)
        {
            return;
        }

        if(CL_GameManager.gMan.localPlayer != null)
        {
            // With a local player present, the spawner waits until they come within
            // playerVicinity; with no player it never fires from here.
            if(CL_GameManager.gMan.PlayerDistance(transform.position) > playerVicinity)
            {
                return;
            }
        }
        else
        {
            return;
        }

        Spawn();
        
    }

    public void Spawn()
    {
        // The global random state is saved so it can be put back after a seeded spawn, leaving the
        // rest of the game's random sequence as it was; it is restored only when useSeed is set.
        Random.State state = Random.state;
        if (useSeed)
        {
            // A fixed seed makes the count, directions and picks repeat on every spawn.
            Random.InitState(seed);
        }

        // The int overload excludes its maximum, so a min of 1 and a max of 5 give 1 to 4 objects.
        int spawnAmount = Random.Range(minSpawnAmount, maxSpawnAmount);
        for(int i=0;i< spawnAmount; i++)
        {
            if (useRays)
            {
                // Up to five random directions are tried, and the first hit places the object.
                for (int j = 0; j < 5; j++)
                {
                    RaycastHit hit;
                    if (Physics.Raycast(transform.position, Random.onUnitSphere, out hit, spawnRange, spawnLayerMask))
                    {
                        if (spawnTable != null)
                        {
                            // The 0.05 offset along the normal lifts the object off the surface,
                            // facing away from it; spawned objects share this object's parent, so
                            // they stay active after this one turns off.
                            Instantiate(spawnTable.GetRandomSpawnObject().GetRandomPrefab(), hit.point + hit.normal * 0.05f, Quaternion.LookRotation(hit.normal), transform.parent);
                        }
                        else
                        {
                            Instantiate(spawnObjects[Random.Range(0, spawnObjects.Count)], hit.point + hit.normal * 0.05f, Quaternion.LookRotation(hit.normal), transform.parent);
                        }

                        
                        break;
                    }
                    else if (j == 4)
                    {
                        
                        // If all five rays miss, the last attempt falls back to a random point
                        // within spawnRange, using this object's rotation.
                        if(spawnTable != null)
                        {
                            Instantiate(spawnTable.GetRandomSpawnObject().GetRandomPrefab(), transform.position + Random.insideUnitSphere * spawnRange, transform.rotation, transform.parent);
                        }
                        else
                        {
                            Instantiate(spawnObjects[Random.Range(0, spawnObjects.Count)], transform.position + Random.insideUnitSphere * spawnRange, transform.rotation, transform.parent);
                        }

                        

                        break;
                    }
                }

            }
            else
            {

                if (spawnTable != null)
                {
                    Instantiate(spawnTable.GetRandomSpawnObject().GetRandomPrefab(), transform.position + Random.insideUnitSphere * spawnRange, transform.rotation, transform.parent);
                }
                else
                {
                    Instantiate(spawnObjects[Random.Range(0, spawnObjects.Count)], transform.position + Random.insideUnitSphere * spawnRange, transform.rotation, transform.parent);
                }
            }

        }

        // Turning off here ends FixedUpdate polling, and GetSaveInfo will then save "False".
        this.gameObject.SetActive(false);

        if (useSeed)
        {
            Random.state = state;
        }
    }

    public override void DrawGizmos()
    {
        if (GizmoContext.InSelection(this))
        {
            // When selected, the vicinity is drawn in orange and the spawn range in red; when not
            // selected, only the vicinity is drawn, nearly transparent.
            Draw.SphereOutline(transform.position, playerVicinity, new Color(1f, 0.561f, 0f, 0.25f));
            Draw.SphereOutline(transform.position, spawnRange, Color.red);
        }
        else
        {
            Draw.SphereOutline(transform.position, playerVicinity, new Color(1f, 0.561f, 0f, 0.003f));
        }
        
    }

    public bool CanSave(string[] flags = null)
    {
        return saveState;
    }

    public string GetSaveID()
    {
        return saveStateID;
    }

    public SaveableInfo GetSaveInfo()
    {
        SaveableInfo info = new SaveableInfo();

        info.id = saveStateID;

        // bool.ToString gives "True" or "False", which bool.Parse in SetSaveInfo reads back.
        info.data = (gameObject.activeSelf).ToString();
        return info;

    }

    public void SetSaveInfo(SaveableInfo info)
    {
        // A saved "True" leaves the object as it is; nothing here reactivates it.
        if (!bool.Parse(info.data))
        {
            gameObject.SetActive(false);
        }

    }
}
