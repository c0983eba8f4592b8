/*
 * Fires hasItemEvent if the inventory holds an item with any of the listed tags, otherwise
 * noItemEvent, either every frame or when Check is called.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UT_InventoryChecker : MonoBehaviour
{
    public bool active = true;
    public List<string> inventoryCheckTags;

    public UnityEvent hasItemEvent;
    public UnityEvent noItemEvent;

    public bool checkEveryFrame;
    private void Update()
    {
        if (!active) { return; }

        if (checkEveryFrame) { Check(); }
    }

    /// <summary>
    /// Check ignores active, so the active flag only gates per-frame polling. An empty tag list
    /// always fires noItemEvent.
    /// </summary>
    public void Check()
    {
        bool hasItem = false;

        foreach (string s in inventoryCheckTags)
        {
            if (Inventory.instance.HasItemWithTag(s))
            {
                hasItem = true;
                break;
            }
        }

        if (hasItem)
        {
            hasItemEvent.Invoke();
        }
        else
        {
            noItemEvent.Invoke();
        }
    }
    public void SetActive(bool b)
    {
        active = b;
    }
}
