/*
 * Instantiates a prefab at this object's position, picking at random from randomizeObjects when
 * that list has entries, with optional random offset, rotation and kinematic override. In the
 * editor it draws the prefab's mesh, or a cube, as a gizmo.
 */
using System.Collections.Generic;
using UnityEngine;

public class UT_SpawnEntity : MonoBehaviour
{

	public bool spawnOnStart;

	public GameObject spawnObject;
	public Transform customParent;

	Mesh gizmoMesh;

	public bool forceKinematicIfRigidbody;

	[Header("Randomizer")]
	public float randomizeOffset;
	public float randomizeRotation;
	public List<GameObject> randomizeObjects;

	// Start is called before the first frame update
	void Start()
    {
		if(spawnOnStart){
			Spawn();
		}
    }

	public void Spawn(){
		
		if (randomizeObjects != null && randomizeObjects.Count > 0){
			// Random.Range with ints excludes the upper bound, so every index from 0 to Count - 1
			// can be chosen.
			SpawnCustom(randomizeObjects[Random.Range(0, randomizeObjects.Count)]);
		} else {
			SpawnCustom(spawnObject);
		}

		

	}

	public void SpawnCustom(GameObject g){
		Transform root = transform;
		
		if(customParent){
			root = customParent;
		}

		Vector3 offset = Random.insideUnitSphere * randomizeOffset;
		Quaternion rot = Quaternion.Euler(Random.insideUnitSphere * randomizeRotation);

		// customParent only changes the parent; position and rotation still come from this object.
		GameObject newSpawn = Instantiate(g, transform.position + offset, transform.rotation * rot, root);

		if(forceKinematicIfRigidbody){
			// Only a Rigidbody on the spawned root object is made kinematic.
			Rigidbody rb = newSpawn.GetComponent<Rigidbody>();
			if(rb != null){
				rb.isKinematic = true;
			}
		}
	}

	private void OnValidate()
	{
		if(spawnObject == null){
			gizmoMesh = null;
			return;
		} 

		// The gizmo mesh comes from spawnObject only, never from randomizeObjects.
		if(spawnObject.GetComponentInChildren<MeshFilter>() != null){
			gizmoMesh = spawnObject.GetComponentInChildren<MeshFilter>().sharedMesh;
		} else {
			SkinnedMeshRenderer sm = spawnObject.GetComponentInChildren<SkinnedMeshRenderer>();
			
			if(sm != null){
				gizmoMesh = sm.sharedMesh;
			} else {
				gizmoMesh = null;
			}
		}
	}

	private void OnDrawGizmos()
	{
		if(gizmoMesh == null){
			gizmoMesh = Resources.GetBuiltinResource<Mesh>("Cube.fbx");
		}

		Gizmos.color = Color.yellow;
		Gizmos.DrawMesh(gizmoMesh, transform.position, transform.rotation);

		Gizmos.DrawWireSphere(transform.position, randomizeOffset);

	}
}
