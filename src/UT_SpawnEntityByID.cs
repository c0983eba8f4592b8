/*
 * Instantiates the asset registered under idToSpawn, looked up in customDatabase, at this object's
 * exact position and rotation, optionally under customParent, made kinematic, or with entityData
 * written into its item data. In the editor each change looks the asset up again to draw its mesh
 * as a gizmo.
 */
using System.Collections.Generic;
using UnityEngine;

using Newtonsoft.Json;

[DefaultExecutionOrder(5)]
public class UT_SpawnEntityByID : MonoBehaviour
{
	public bool spawnOnStart;

	public string idToSpawn;
	public string customDatabase;

	public Transform customParent;

	GameObject objectToSpawn;

	Mesh gizmoMesh;

	public bool forceKinematicIfRigidbody;

	public bool useCustomEntityData;

        [TextArea]
	public List<string> entityData;

	// Start is called before the first frame update
	void Start()
    {
		if(spawnOnStart){
			Spawn();
		}
    }

	public void Spawn(){
		SpawnCustom(idToSpawn);
	}


	public void SpawnCustom(string id){

		// The id and database go straight to the asset manager; no random offset or rotation is
		// applied here.
		GameObject go = CL_AssetManager.GetAssetGameObject(id, customDatabase);
		Transform root = transform;

		if(customParent){
			root = customParent;
		}

		GameObject newSpawn = Instantiate(go, transform.position, transform.rotation, root);

		if(forceKinematicIfRigidbody){
			Rigidbody rb = newSpawn.GetComponent<Rigidbody>();
			if(rb != null){
				rb.isKinematic = true;
			}
		}

		if(useCustomEntityData){
			// Only an Item_Object on the spawned root receives entityData.
			Item_Object itemObj = newSpawn.GetComponent<Item_Object>();

			if(itemObj != null){
				itemObj.itemData.data = entityData;
			}
		}
	}

	private void OnValidate()
	{
		objectToSpawn = CL_AssetManager.GetAssetGameObject(this.idToSpawn, customDatabase);

		if(objectToSpawn == null){
			gizmoMesh = null;
			return;
		} 

		if(objectToSpawn.GetComponentInChildren<MeshFilter>() != null){
			gizmoMesh = objectToSpawn.GetComponentInChildren<MeshFilter>().sharedMesh;
		} else {
			SkinnedMeshRenderer sm = objectToSpawn.GetComponentInChildren<SkinnedMeshRenderer>();
			
			if(sm != null){
				gizmoMesh = sm.sharedMesh;
			} else {
				gizmoMesh = null;
			}
		}
	}

	private void OnDrawGizmos()
	{
		// Without a resolved mesh the gizmo falls back to the built-in cube.
		if(gizmoMesh == null){
			gizmoMesh = Resources.GetBuiltinResource<Mesh>("Cube.fbx");
		}

		Gizmos.color = Color.yellow;
		Gizmos.DrawMesh(gizmoMesh, transform.position, transform.rotation);

	}
}
