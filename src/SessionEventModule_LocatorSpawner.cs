/*
 * Spawns random prefabs at the locators of a named group that lie nearest the player. It spawns
 * once on initialization and again on each "spawn" message. Locators closer to the player than
 * minimumDistanceToPlayer are skipped, and each instance is parented to its locator.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SessionEventModule_LocatorSpawner : SessionEventModule
{
    public string locatorID;
    public int locatorAmount = 1;
    public float minimumDistanceToPlayer = 5;
    public List<GameObject> spawnList;
    public int spawnMin;
    public int spawnMax;
    public Vector3 checkPlayerPositionOffset;

    public override void Initialize(SessionEvent s)
    {
        base.Initialize(s);
        Activate();
    }

    public override void Activate()
    {
        Spawn();
        base.Activate();
    }

    public override void SendMessage(string m)
    {
        base.SendMessage(m);

        if(m == "spawn")
        {
            Spawn();
        }
    }

    public void Spawn()
    {
        // The offset only affects which locators count as closest. The distance check below uses
        // the player's raw position.
        var playerPos = ENT_Player.playerObject.transform.position + checkPlayerPositionOffset;
        var locatorGroup = UT_Locator.GetLocatorGroup(locatorID);

        if (locatorGroup == null)
        {
            return;
        }

        List<UT_Locator> closestLocators = locatorGroup.GetClosestLocators(playerPos, locatorAmount);

        if(closestLocators == null || closestLocators.Count == 0)
        {
            return;
        }

        foreach(var locator in closestLocators)
        {
            if(Vector3.Distance(locator.transform.position, ENT_Player.playerObject.transform.position) < minimumDistanceToPlayer)
            {
                continue;
            }

            // Both bounds are ints, so Random.Range excludes the maximum: spawnMin 1 and spawnMax
            // 3 give 1 or 2, and equal bounds give exactly spawnMin.
            int randomSpawnCount = Mathf.FloorToInt(Random.Range(spawnMin, spawnMax));
            for (int i = 0; i < randomSpawnCount; i++)
            {
                // A prefab is picked at random for each instance, so one locator can receive a
                // mix.
                var instObj = MonoBehaviour.Instantiate(spawnList[Random.Range(0, spawnList.Count)], locator.transform.position, locator.transform.rotation, locator.transform);
            }
        }
    }
}
