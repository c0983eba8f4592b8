/*
 * Inspector-edited asset that groups the game's prefabs and data assets into one list per kind,
 * plus a single item object and an id string. It holds no logic: every list starts empty and the
 * id keeps its placeholder default until it is set on the asset.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;

[CreateAssetMenu(fileName = "AssetDatabase", menuName = "White Knuckle/Asset Database")]
public class WKAssetDatabase : ScriptableObject
{
    public GameObject nullItemObject;
    public string id = "untitleddatabase";
    [Tooltip("All Prefabs in the project that have an M_Level on their root.")] public List<GameObject> itemPrefabs = new List<GameObject>();
    public List<GameObject> entityPrefabs = new List<GameObject>();
    public List<GameObject> denizenPrefabs = new List<GameObject>();
    public List<GameObject> levelPrefabs = new List<GameObject>();
    public List<M_Region> regionAssets = new List<M_Region>();
    public List<M_Subregion> subRegionAssets = new List<M_Subregion>();
    public List<M_Gamemode> gamemodeAssets = new List<M_Gamemode>();
    public List<Perk> perkAssets = new List<Perk>();
    public List<OS_DiskData> diskData = new List<OS_DiskData>();
    public List<SessionEvent> sessionEvents = new List<SessionEvent>();
    public List<Sprite> spriteAssets = new List<Sprite>();
}
