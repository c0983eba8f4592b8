/*
 * Periodically places an asset somewhere near the player. After a successful spawn it waits
 * spawnFrequency seconds, and after a failed attempt it retries every 2 seconds. Spawn makes three
 * random, mostly upward raycast hops from the player, then casts down to find a floor at least
 * minimumDistance away. It instantiates the asset there, parented to the current level when the
 * world loader is ready, and grows it from zero scale over about one second.
 */
using UnityEngine;
using System.Collections;

public class PerkModule_ObjectSpawner : PerkModule
{
    public GameObject asset;

    public float spawnFrequency = 60f;

    private float spawnTimer;

    private float spawnAttemptTimer;

    private bool hasSpawned;

    public float minimumDistance = 5f;

    public int numberToSpawn;

    private int currentSpawned;

    public LayerMask hitMask;

    public float checkStepDistance = 10f;

    public float hitOffset = 0.5f;

    public Vector3 spawnRotation;

    public override void Update()
    {
        base.Update();
        if (!CL_GameManager.gMan.isPaused)
        {
            // Both timers start at zero, so the first spawn attempt happens on the first unpaused
            // frame.
            if (spawnTimer <= 0)
            {
                spawnAttemptTimer -= Time.deltaTime;
                if (spawnAttemptTimer <= 0)
                {
                    if(Spawn())
                    {
                        spawnTimer = spawnFrequency;
                    }
                    else
                    {
                        spawnAttemptTimer = 2f;
                    }
                }
                return;
            }
            else
            {
                spawnTimer -= Time.deltaTime;
            }
        }
    }

    public bool Spawn()
    {
        // Adding up to 0.8 of random offset to up keeps the first hop upward. The direction is not
        // normalised, so the fallback step when nothing is hit is not exactly checkStepDistance
        // long.
        Vector3 direction = Vector3.up + (Random.insideUnitSphere * 0.8f);


        Vector3 hitPoint;
        Vector3 currentPoint = ENT_Player.playerObject.transform.position;

        for (int i = 0; i < 3; i++)
        {
            // Each hop starts from where the last one ended, so walls and ceilings cut hops short.
            // Later hops use a random offset of radius 1, so they can point sideways.
            if (Physics.Raycast(currentPoint, direction, out RaycastHit hit, checkStepDistance, hitMask))
            {
                hitPoint = hit.point;
            }
            else
            {
                hitPoint = currentPoint + (direction * checkStepDistance);
            }

            currentPoint = hitPoint;
            direction = Vector3.up + (Random.insideUnitSphere * 1f);
        }

        // The floor must be within 20 units below the last hop point, or the attempt fails.
        if(Physics.Raycast(currentPoint, Vector3.down, out RaycastHit finalHit, 20f, hitMask))
        {
            // Spots too close to the player fail the attempt, which triggers the 2-second retry.
            if (Vector3.Distance(finalHit.point, ENT_Player.playerObject.transform.position) < minimumDistance)
            {
                return false;
            }

            Transform parent = null;



            if (WorldLoader.initialized)
            {
                parent = WorldLoader.instance.GetCurrentLevel().level.transform;
            }

            GameObject spawnObject = GameObject.Instantiate(asset, finalHit.point + (finalHit.normal * hitOffset), Quaternion.Euler(spawnRotation), parent);

            // The scale Lerp clamps its parameter, so the object ends at exactly unit scale once a
            // second has passed.
            IEnumerator ScaleUp()
            {
                float scaleTime = 0f;
                while (scaleTime < 1f)
                {
                    scaleTime += Time.deltaTime;
                    spawnObject.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, scaleTime);
                    yield return null;
                }
            }

            ENT_Player.playerObject.StartCoroutine(ScaleUp());
            return true;
        }

        return false;
    }

}
