/*
 * Instantiates a prefab at spawnLocation's position and rotation. The overload without arguments
 * uses spawnObject; the other uses the prefab it is passed.
 */
using UnityEngine;

public class UT_ObjectSpawner : MonoBehaviour
{
    public GameObject spawnObject;
    public Transform spawnLocation;

    public void Spawn()
    {
        Object.Instantiate(spawnObject, spawnLocation.position, spawnLocation.rotation);
    }

    public void Spawn(GameObject o)
    {
        Object.Instantiate(o, spawnLocation.position, spawnLocation.rotation);
    }
}
