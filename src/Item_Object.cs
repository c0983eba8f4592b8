/*
 * Scene component that wraps an Item. On Start it initializes the item with itself as the world
 * object. Each frame it counts down a short lockout after a drop and, while the item is not in an
 * inventory, calls the overridable Execute. Pickup fires pickupEvent only on the first pickup. For
 * saving, the whole Item is written as JSON keyed by prefab name, while loading restores only data
 * strings and modules.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Item_Object : MonoBehaviour, SaveableObject
{
    public bool canPickup = true;

    public Item itemData;

    public ObjectTagger tagger;

    float dropTime;

    bool dropWait;

    public UnityEngine.Events.UnityEvent pickupEvent;
    bool hasPickedUp;

    protected virtual void Start()
    {
        itemData.InitializeItemData(this);
    }

    public ObjectTagger GetTagger()
    {
        if (!tagger)
        {
            tagger = gameObject.GetComponent<ObjectTagger>();
        }
        return tagger;
    }

    // Update is called once per frame
    void Update()
    {
        if (dropTime > 0)
        {
            dropTime -= Time.deltaTime;
            dropWait = true;
        }
        else
        {
            dropWait = false;
        }

        if (!itemData.InInventory())
        {
            Execute(null);
        }
    }


    public void Pickup()
    {
        if(!hasPickedUp)
        { 
            pickupEvent.Invoke();
        }
        hasPickedUp = true;
        itemData.OnPickup();
    }

    public void OnDrop()
    {
        // Blocks pickup for 0.15 seconds; CanPickup returns false until Update runs dropTime down
        // to zero.
        dropTime = .15f;
        dropWait = true;
    }

    public bool CanPickup()
    {
        return canPickup && !dropWait;
    }

    public virtual void Execute(Inventory inv)
    {

    }

    public SaveableInfo GetSaveInfo()
    {
        SaveableInfo s = new SaveableInfo();

        // Refreshes dataModuleSaves so the JSON carries the current module state.
        itemData.Save();

        s.id = itemData.prefabName;
        s.data = JsonUtility.ToJson(itemData);

        return s;
    }

    public void SetSaveInfo(SaveableInfo info)
    {
        itemData.data = new List<string>();

        Item newItem = new Item();

        newItem = JsonUtility.FromJson<Item>(info.data);

        // Rebuilds the modules from their saved triples before they are copied into the live item.
        newItem.Load();

        itemData.data = newItem.data;
        itemData.dataModules = newItem.dataModules;
        itemData.dataModuleSaves = newItem.dataModuleSaves;
    }
}
