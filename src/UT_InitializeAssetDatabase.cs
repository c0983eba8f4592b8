using UnityEngine;
using Newtonsoft.Json;

public class UT_InitializeAssetDatabase : MonoBehaviour
{
	public WKAssetDatabase database;
	
	/// <summary>
	/// Registered in Awake so that spawners resolving IDs in Start, such as UT_SpawnEntityByID, can
	/// find it.
	/// </summary>
	void Awake()
	{
		// Load in the asset database
		CL_AssetManager.AddNewDatabase(database.id, database);
	}
}
