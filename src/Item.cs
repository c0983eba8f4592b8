/*
 * Item is the serializable record for one object the player can carry: its name, tag, asset
 * references, free-form "key:value" data strings and polymorphic Item_Data modules. It links three
 * representations. The first is the registered prefab (itemAsset). The second is a world
 * Item_Object (the drop object), created lazily and hidden while held. The third is a HandItem
 * model spawned in the player's hand. Save flattens the data modules into type-name, JSON and
 * save-string triples, and Load rebuilds them. GetClone calls Save first, so a copy carries the
 * modules' current state. Item_Data and its subclasses add hand sprites and text to items.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Item
{
    public string itemName;
    public string itemTag;

    [Space]
    public string prefabName;

    [Tooltip("This is rarely set manually, determines the data state of the object")]
    public bool used;

    [Tooltip("How hard is this item thrown from the player when dropped?")]
    public float dropVel;

    public InteractType interactType;
    public Item_Interactor interactor;

    public float inventoryScale = 1;

    [Tooltip("Does this item fit in pockets?")]
    public bool pocketable = true;

    [Tooltip("The direction that this object points in the inventory.")]
    public Vector3 upDirection = Vector3.up;

    [TextArea(4, 15)]
    public List<string> data;

    [SerializeReference]
    public List<Item_Data> dataModules;

    [HideInInspector]
    public List<DataModuleSave> dataModuleSaves;

    /// <summary>
    /// The world instance for this item; it is reused across drops and hidden while the item is
    /// held.
    /// </summary>
    private Item_Object dropObject;
    [HideInInspector]
    public Vector3 bagPosition;
    [HideInInspector]
    public Quaternion bagRotation;

    private Vector2 offset;
    private HandItem handItem;
    private Image itemImage;
    ENT_Player.Hand pHand;

    [HideInInspector]
    public Inventory inventory;

    [HideInInspector]
    public bool inBag;

    public Sprite normalSprite;

    public Item_Object itemAsset;
    public HandItem handItemAsset;

    public List<AudioClip> pickupSounds;
    bool initialized;

    public bool useFlags;

    public string flagOnPickup;
    public string flagOnDrop;

    public UnlockType unlockType;

    public string progressionUnlockID;
    public string statUnlockName;
    public int statUnlockAmount;
    public Sprite unlockSprite;
    public string unlockTextDesc;
    public string itemGUID;

    /// <summary>
    /// Makes OnPickup record its statistics only once per Item instance.
    /// </summary>
    bool hasBeenPickedUp;

    public string pickupStat = "";

    
    public enum InteractType
    {
        none,
        roach,
        usable,
    }

    public enum UnlockType
    {
        none,
        progression,
        stat
    }

    [System.Serializable]
    public class DataModuleSave
    {
        public string type;
        public string moduleData;
        public string saveData;
    }

    /// <summary>
    /// Runs once per Item instance, guarded by initialized. Clones reset that flag, so each clone
    /// gets its own GUID here. If the prefab lookup fails, the chained GetComponent throws; the
    /// exception is caught and logged, and itemAsset keeps its previous value.
    /// </summary>
    public virtual void InitializeItemData(Item_Object selfObject)
    {
        if (initialized)
            return;

        itemGUID = System.Guid.NewGuid().ToString();

        initialized = true;
        dropObject = selfObject;

        try
        {
            itemAsset = CL_AssetManager.GetAssetGameObject(prefabName).GetComponent<Item_Object>();
        }
        catch
        {
            Debug.LogError("Cannot find asset " + prefabName + " in Asset Manager! Make sure an asset with that name exists in there, or that this prefab has an asset ID assigned!");
        }
    }

    

    public virtual void Execute(Inventory inv)
    {
        if (dropObject != null)
        {
            dropObject.Execute(inv);
        }
    }


    private void OnDestroy()
    {
        
    }
    /// <summary>
    /// Fills in missing asset references from the registered prefab, then spawns the hand model.
    /// The model is placed 0.4 units below the hand's inventory root and parented to the inventory
    /// root. The world object is created if needed and hidden, and the pickup flag is raised when
    /// useFlags is on and flagOnPickup is not empty.
    /// </summary>
    public void InitializeInHand(Inventory inv, ENT_Player.Hand h)
    {
        Debug.Log("Initializing In Hand: " + prefabName + " :: " + handItemAsset + " :: " + itemName);
        if (handItemAsset == null)
        {
            CopyNonDataFromItemAsset();
            Debug.Log("Checking For Asset: " + prefabName + " :: " + handItemAsset + " :: " + itemName);

            if (handItemAsset == null)
            {
                Debug.Log("Missing Asset: " + prefabName + " :: " + itemName);
            }
        }

        pHand = h;
        inventory = inv;

        handItem = MonoBehaviour.Instantiate(handItemAsset, h.inventoryHand.handInventoryRoot.position + (h.inventoryHand.handInventoryRoot.up * -.4f), inv.playerInventoryRoot.rotation, inv.playerInventoryRoot);

        Vector3 localScale = handItem.transform.localScale;

        // Hand 0 gets its X scale negated, so one prefab serves both hands; for example, scale
        // (1,1,1) becomes (-1,1,1).
        localScale.x = h.id == 0 ? -localScale.x : localScale.x;
       
        handItem.transform.localScale = localScale;

        handItem.Initialize(this, h);

        if (dropObject == null)
        {
            CreateDropObject();
        }
        // The world object is hidden rather than destroyed, so Drop can reuse it.
        dropObject.gameObject.SetActive(false);

        if (useFlags && flagOnPickup != "")
        {
            CL_GameManager.SetGameFlag(flagOnPickup, true);
        }
    }

    public HandItem GetHandItem()
    {
        return handItem;
    }

    public virtual string GetFullItemName()
    {
        return itemName;
    }

    public void Flash(Color c)
    {
        itemImage.color = c;
        UI_TabFade fader = itemImage.gameObject.GetComponent<UI_TabFade>();
        if (fader != null)
            fader.delayTime = 0.5f;
    }

    /// <summary>
    /// bobOffset is the hand id × 5, so hand 0 gets 0 and hand 1 gets 5.
    /// </summary>
    public virtual void ActivateItem(Inventory.ItemHand hand)
    {
        handItem.gameObject.SetActive(true);
        handItem.GetComponent<ViewSway>().targetOffset = Vector3.up * .3f;
        handItem.GetComponent<ViewSway>().bobOffset = hand.hand.id * 5;
        handItem.active = true;

    }

    public virtual bool CanUse()
    {
        return true;
    }

    public virtual void SetUsed(bool b)
    {
        used = b;
    }

    public virtual void Use()
    {
        handItem.Use();
    }

    public virtual void StopUse()
    {
        handItem.StopUse();
    }

    /// <summary>
    /// If the prefab lookup fails, Drop returns before anything moves, leaving the hand model in
    /// place. Otherwise it reuses or creates the world object, moves it to pos, clears its
    /// velocity, calls the prop's Drop and destroys the hand model.
    /// </summary>
    public void Drop(Vector3 pos, Vector3 dir)
    {
        if (itemAsset == null)
        {
            try
            {
                itemAsset = CL_AssetManager.GetAssetGameObject(prefabName).GetComponent<Item_Object>();
            }
            catch
            {
                Debug.LogError("Cannot find asset " + prefabName + " in Asset Manager! Make sure an asset with that name exists in there, or that this prefab has an asset ID assigned!");

                return;
            }
        }

        if (dropObject != null)
        {
            dropObject.gameObject.SetActive(true);
            dropObject.transform.position = pos;
        }
        else
        {
            CreateDropObject().transform.position = pos;
            dropObject.gameObject.SetActive(true);
            dropObject.itemData = this;
        }
        dropObject.itemData = this;

        Rigidbody rb = dropObject.GetComponent<Rigidbody>();

        if (rb != null)
            rb.velocity = Vector3.zero;

        CL_Prop p = dropObject.GetComponent<CL_Prop>();

        if (p != null)
        {
            p.Drop();
        }

        if (handItem != null)
        {
            UnityEngine.Object.Destroy(handItem.gameObject);
        }
    }

    /// <summary>
    /// Swaps the prefab, takes prefabName from the asset's name, and replaces any existing world
    /// object with a fresh, inactive one.
    /// </summary>
    public void SetItemAsset(Item_Object asset)
    {
        itemAsset = asset;
        prefabName = asset.name;

        ClearDropObject();

        CreateDropObject();
    }

    public void ClearDropObject()
    {
        if (dropObject != null)
        {
            UnityEngine.Object.Destroy(dropObject.gameObject);
            dropObject = null;
        }
    }

    /// <summary>
    /// Adopts an existing world object and copies its Item's throw velocity.
    /// </summary>
    public void SetDropObject(Item_Object ob)
    {
        dropObject = ob;
        dropVel = dropObject.itemData.dropVel;
    }

    /// <summary>
    /// Resolves itemAsset from prefabName when it is missing, substituting the asset manager's null
    /// item object when the prefab or its Item_Object component cannot be found. The new instance
    /// is inactive, bound to this Item and stored as the drop object; callers must position and
    /// activate it.
    /// </summary>
    public Item_Object CreateDropObject()
    {
        Debug.Log(itemName + " :: " + itemAsset + " :: " + handItemAsset);
        Item_Object obj;

        if (itemAsset == null)
        {
            GameObject go = CL_AssetManager.GetAssetGameObject(prefabName);
            if (go != null)
            {
                itemAsset = go.GetComponent<Item_Object>();
                if (itemAsset == null)
                {
                    Debug.LogError("Error! Could not find asset from database for " + prefabName + " : Missing Item Component");

                    Debug.LogError("Creating temp drop object from database to substitute.");

                    itemAsset = CL_AssetManager.GetNullItemObject().GetComponent<Item_Object>();
                }

            }
            else
            {
                Debug.LogError("Error! Could not find asset gameobject from database for " + prefabName);

                Debug.LogError("Creating temp drop object from database to substitute.");

                itemAsset = CL_AssetManager.GetNullItemObject().GetComponent<Item_Object>();
            }

            
        }

        // Random.insideUnitSphere × 360 gives each Euler angle a value between -360 and 360, for a
        // random starting orientation.
        obj = UnityEngine.Object.Instantiate(itemAsset, Vector3.zero, Quaternion.Euler(Random.insideUnitSphere * 360));


        obj.gameObject.SetActive(false);
        obj.itemData = this;
        dropObject = obj;
        
        return obj;
    }

    public Item_Object GetDropObject()
    {
        if (dropObject == null)
        {
            CreateDropObject();
        }

        return dropObject;
    }

    public void Interact()
    {

    }

    /// <summary>
    /// Falls back to the player's inventory when none is set, removes this item from the bag list
    /// and destroys the world object. When a hand model exists, it also asks the inventory to clear
    /// this item from the hand.
    /// </summary>
    public void DestroyItem()
    {
        if(inventory == null)
        {
            inventory = ENT_Player.GetInventory();
        }

        if(inventory != null)
        {
            inventory.bagItems.Remove(this);
        }


        ClearDropObject();

        if(handItem != null)
        inventory.ClearItemFromHand(this);

       
    }

    /// <summary>
    /// Save runs first so dataModuleSaves reflects the current module state before it is copied.
    /// Asset, sprite and sound references are shared with the clone. The clone is outside the bag
    /// and uninitialized. Fields not assigned here, such as the GUID, unlock settings, flags and
    /// pickupStat, keep their defaults on the clone.
    /// </summary>
    public Item GetClone()
    {
        Item item = new Item();

        Save();

        item.itemName = itemName;
        item.prefabName = prefabName;

        item.inventoryScale = inventoryScale;
        item.used = used;
        item.dropVel = dropVel;
        item.pocketable = pocketable;
        item.upDirection = upDirection;
        item.interactType = interactType;
        item.interactor = interactor;

        item.data = ObjectExtensions.Copy(data);
        item.dataModules = ObjectExtensions.Copy(dataModules);
        item.dataModuleSaves = ObjectExtensions.Copy(dataModuleSaves);

        item.normalSprite = normalSprite;
        item.itemAsset = itemAsset;
        item.handItemAsset = handItemAsset;
        item.pickupSounds = pickupSounds;
        item.offset = offset;
        item.bagPosition = bagPosition;
        item.bagRotation = bagRotation;
        item.inBag = false;
        item.initialized = false;
        item.itemTag = itemTag;

        return item;
    }

    /// <summary>
    /// True once an inventory has been assigned, which happens in InitializeInHand and, as a
    /// fallback, in DestroyItem.
    /// </summary>
    internal bool InInventory()
    {
        if (inventory != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns null, not an empty list, when there are no modules. Matching uses IsAssignableFrom,
    /// so asking for Item_Data_Text returns both Item_Data_Text_Random and Item_Data_Text_Single
    /// modules.
    /// </summary>
    public List<T> GetAllDataModulesByType<T>() where T: Item_Data
    {
        if (dataModules == null || dataModules.Count == 0)
        {
            return null;
        }

        List<T> l = new List<T>();

        Debug.Log("Got here at least.");

        foreach(Item_Data d in dataModules)
        {
            Debug.Log("Checking Type: " + d.GetType());
            Debug.Log("Type Name: " + typeof(T).Name);
            Debug.Log("Is Assigneable?: " + (typeof(T).IsAssignableFrom(d.GetType())).ToString());
            if (typeof(T).IsAssignableFrom(d.GetType())) {
                Debug.Log("Getting Type of Data Module: " + d.GetType());
                l.Add(d as T);
                }
        }

        return l;
    }

    /// <summary>
    /// Returns the first entry containing "type:" anywhere in it, so matching is by substring.
    /// Example: with ["ammo:3"] and type "ammo", Split gives ["ammo","3"] and "3" is returned. With
    /// returnEverythingAfterType, "note:a:b" returns "a:b", because Replace removes every "note:"
    /// occurrence. Returns null when there is no list, the list is empty or nothing matches.
    /// </summary>
    public string GetFirstDataStringByType(string type, bool returnEverythingAfterType = false)
    {
        if (data == null || data.Count == 0)
        { return null; }

        foreach(string s in data)
        {
            if (s.Contains(type + ":"))
            {
                if (returnEverythingAfterType)
                {
                    return s.Replace(type + ":", "");
                }

                string[] newString = s.Split(':');
                return newString[1];
            }
        }

        return null;
    }

    /// <summary>
    /// Replaces the first matching entry whole with "type:value", or appends one. Examples:
    /// ["ammo:3"] set to 2 becomes ["ammo:2"], and a null list becomes ["ammo:2"].
    /// </summary>
    public void SetFirstDataStringsofType(string type, string value)
    {
        if(data == null || data.Count == 0)
        {
            data = new List<string>();
        }

        for (int i = 0; i < data.Count; i++)
        {
            string s = data[i];

            if (s.Contains(type + ":"))
            {
                string check = data[i];

                string[] newString = check.Split(':');

                newString[1] = value;

                data[i] = type + ":" + value;

                return;
            }
        }

        data.Add(type + ":" + value);
    
    }

    /// <summary>
    /// Progression items need their unlock ID granted. Stat items need the total statistic to be at
    /// least statUnlockAmount; for example, 10 against 10 is unlocked. Any other type is always
    /// unlocked.
    /// </summary>
    public bool IsUnlocked()
    {
        if (unlockType == UnlockType.progression)
        {
            if (CL_ProgressionManager.HasProgressionUnlock(progressionUnlockID))
            {
                return true;
            }

            return false;
        }

        else if(unlockType == UnlockType.stat)
        {
            if(StatManager.GetTotalStatisticInt(statUnlockName) >= statUnlockAmount)
            {
                return true;
            }

            return false;
        }

        return true;
    }

    public void SendUnlockMessage()
    {
        CL_ProgressionManager.ShowUnlockPopup(unlockSprite, "Vendor Restock", unlockTextDesc);
    }

    /// <summary>
    /// Copies only asset references, sounds, interactor and unlock sprite from the registered
    /// prefab's Item, leaving data strings and modules untouched; nothing changes if the prefab is
    /// not found.
    /// </summary>
    public void CopyNonDataFromItemAsset()
    {
        Debug.Log("Attempting To Copy Data From: " + prefabName);
        GameObject asset = CL_AssetManager.GetAssetGameObject(prefabName);

        Debug.Log("Copying Data From: " + prefabName + " :: " + asset);

        if (asset != null)
        {
            Item_Object item = asset.GetComponent<Item_Object>();
            handItemAsset = item.itemData.handItemAsset;

            Debug.Log(handItemAsset);

            itemAsset = item.itemData.itemAsset;
            pickupSounds = item.itemData.pickupSounds;

            interactor = item.itemData.interactor;
            unlockSprite = item.itemData.unlockSprite;
        }

    }

    public void OnPickup()
    {
        if (!hasBeenPickedUp)
        {
            if(pickupStat != "")
            {
                StatManager.sessionStats.UpdateStatistic(pickupStat, 1, StatManager.Statistic.DataType.Int, StatManager.Statistic.ModType.Add);
            }
            StatManager.sessionStats.UpdateStatistic("pickup-item-" + itemName, 1, StatManager.Statistic.DataType.Int, StatManager.Statistic.ModType.Add);
            // Only a null tag is skipped; an empty tag still records "pickup-tag-".
            if (itemTag != null)
            {
                StatManager.sessionStats.UpdateStatistic("pickup-tag-" + itemTag, 1, StatManager.Statistic.DataType.Int, StatManager.Statistic.ModType.Add);

            }
            hasBeenPickedUp = true;
        }
    }

    /// <summary>
    /// Does nothing under a base gamemode tagged "blockvendorunlocks". Otherwise, for progression
    /// items only, it adds i to the unlock's statistic.
    /// </summary>
    internal void UpdateProgressionStat(int i = 1)
    {
        if(CL_GameManager.GetBaseGamemode().HasTag("blockvendorunlocks"))
        {
            return;
        }
        if (unlockType == UnlockType.progression)
        {
            ProgressionUnlock pUnlock = CL_ProgressionManager.GetProgressionUnlock(progressionUnlockID);

            if (pUnlock != null)
            {
                StatManager.sessionStats.UpdateStatistic(pUnlock.statName, i, StatManager.Statistic.DataType.Int, StatManager.Statistic.ModType.Add);
            }
        }
    }

    /// <summary>
    /// Each module is stored as its class name, its fields as JSON and its own save string. With no
    /// modules, any earlier dataModuleSaves list is left as it was.
    /// </summary>
    public void Save()
    {
        if (dataModules != null && dataModules.Count > 0)
        {
            dataModuleSaves = new List<DataModuleSave>();

            foreach (Item_Data item in dataModules)
            {
                DataModuleSave save = new DataModuleSave();

                save.type = item.GetType().Name;
                save.moduleData = JsonUtility.ToJson(item);
                save.saveData = item.GetSaveData();

                dataModuleSaves.Add(save);



                Debug.Log("saving this info: " + JsonUtility.ToJson(item));
            }
        }
    }

    /// <summary>
    /// save.type is a bare class name, which Type.GetType resolves only for types without a
    /// namespace in this assembly. Each rebuilt module then receives its own save string.
    /// </summary>
    public void Load()
    {
        if (dataModuleSaves != null && dataModuleSaves.Count > 0)
        {
            dataModules = new List<Item_Data>();
            foreach (DataModuleSave save in dataModuleSaves)
            {
                object C = JsonUtility.FromJson(save.moduleData, System.Type.GetType(save.type));

                dataModules.Add((Item_Data)C);
                dataModules[dataModules.Count - 1].LoadSaveData(save.saveData);
            }
        }
    }
}

[System.Serializable]
public abstract class Item_Data
{
    /// <summary>
    /// Back-reference set by Initialize.
    /// </summary>
    internal Item item;

    public virtual void Initialize(Item i)
    {
        item = i;
    }

    public virtual string GetDataType()
    {
        return "null";
    }

    public virtual void OnPickup()
    {

    }

    public virtual void OnDrop()
    {

    }

    public virtual string GetSaveData()
    {
        return "null";
    }


    public virtual void LoadSaveData(string s)
    {

    }
}

public class Item_Data_HandSprite : Item_Data
{

    public Sprite handSprite;

    public override string GetDataType()
    {
        return "handsprite";
    }

    /// <summary>
    /// Stores the sprite's asset name; LoadSaveData looks the sprite up again by that name through
    /// the asset manager.
    /// </summary>
    public override string GetSaveData()
    {
        return handSprite.name;
    }

    public override void LoadSaveData(string s)
    {
        base.LoadSaveData(s);

        Debug.Log("Load Data: " + s);

        handSprite = CL_AssetManager.GetSpriteAsset(s);
    }
}

public abstract class Item_Data_Sprite : Item_Data
{

}

public abstract class Item_Data_Text : Item_Data
{
    public virtual string GetText()
    {
        return "Null";
    }

    public override string GetDataType()
    {
        return "text";
    }
}

public class Item_Data_Text_Random : Item_Data_Text
{
    [TextArea(5,10)]
    public List<string> strings;

    [HideInInspector]
    public string selectedString;

    /// <summary>
    /// Picks once, lazily, and keeps the choice in selectedString so later reads return the same
    /// text. The integer Random.Range excludes its maximum, giving an index from 0 to Count - 1.
    /// </summary>
    public override string GetText()
    {
        if (selectedString == null || selectedString == "")
        {
            selectedString = strings[Random.Range(0, strings.Count)];
        }

        return selectedString;
    }

}

public class Item_Data_Text_Single : Item_Data_Text
{
    [TextArea(5, 10)]
    public string text;
    public override string GetText()
    {
        return text;
    }
}
