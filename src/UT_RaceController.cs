/*
 * Starts and ends a race on the parent level's time tracker. At both ends it clears the inventory
 * except hammer-tagged items, loads the level's save data back in and destroys placed objects.
 * Starting also plays a tick and adds grip strength.
 */
using UnityEngine;

public class UT_RaceController : MonoBehaviour
{
    M_Level parentLevel;
    M_Level.SaveData levelSaveData;

    void Start()
    {
        parentLevel = GetComponentInParent<M_Level>();
        // Both fields are filled here, so calls before Start, or outside a level, do nothing.
        levelSaveData = M_Level.SaveData.GetSave(parentLevel, null);
    }
    public void RaceTrackerStart()
    {
        if (parentLevel == null)
            return;

        parentLevel.TimeTrackerStart();

        // Play start sound
        AudioManager.PlayUISound("tick1", 1, 1);

        Inventory.instance.ClearInventoryExceptTag("hammer");

        ENT_Player.playerObject.AddGripStrength(10, false);

        if (levelSaveData != null)
        {
            M_Level.SaveData.LoadDataIntoLevel(levelSaveData, parentLevel, false, true);
            parentLevel.DestroyPlacedObjects();
        }
    }
    public void RaceTrackerEnd()
    {
        if (parentLevel == null)
            return;
        parentLevel.TimeTrackerEnd();

        Inventory.instance.ClearInventoryExceptTag("hammer");

        if (levelSaveData != null)
        {
            M_Level.SaveData.LoadDataIntoLevel(levelSaveData, parentLevel, false, true);
            parentLevel.DestroyPlacedObjects();
        }
    }
}
