/*
 * Manages the player's two held items and a bag of items drawn as a ring of 3D objects in front of
 * the camera. Initialize collects the items already under itemRoot and links each ItemHand to a
 * player hand. Update then fades the bag colour, handles show, hide, swap and pocket keys, spaces
 * the bag objects, aims the ring and runs every held and bagged item. Items move between hands,
 * bag and world through AddItemToHand, DropItemFromHand, AddItemToInventoryScreen and
 * DropItemIntoWorld, and each of these recalculates encumberance. The static instance set in
 * Initialize is how other code reaches it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Inventory : MonoBehaviour
{
    public Transform playerInventoryRoot;
    /// <summary>
    /// One slot per player hand; Initialize and Update index player.hands with the same index, so
    /// the player needs at least this many hands.
    /// </summary>
    public ItemHand[] itemHands = new ItemHand[] { new ItemHand(), new ItemHand() };
    public List<Item> bagItems = new List<Item>();

    public Color bagEncumberedColor = Color.red;
    public Color bagUnencumberedColor = Color.white;

    /// <summary>
    /// Divisor in CalculateEncumberance: this many items over capacity brings encumberance down to
    /// zero before the 0.1 clamp.
    /// </summary>
    public int maxEncumberedItems = 10;
    /// <summary>
    /// Base bag capacity before the addCapacity buff is added in GetUnencumberanceAmount.
    /// </summary>
    public int unencumberedItems = 5;

    /// <summary>
    /// 1 means unburdened and is lowered toward 0.1 as the bag overfills; Update uses it to blend
    /// the bag from the encumbered colour (0) to the unencumbered colour (1).
    /// </summary>
    public float encumberance = 1;

    public Image iconAsset;

    UT_AudioClipHandler aud;
    ENT_Player player;

    public bool showingInventory;

    public MeshRenderer bagRenderer;

    /// <summary>
    /// Smoothed colour pushed to the bag material each frame; code elsewhere sets it straight to
    /// red and Update eases it back.
    /// </summary>
    Color bagCurrentColor;
    public Transform inventory, itemRoot;

    Quaternion inventoryRotation;

    /// <summary>
    /// Facing of the ring. It is stored in the soft parent's local space while the player is
    /// soft-parented, so the ring keeps its facing relative to that parent.
    /// </summary>
    Vector3 inventoryLookVector;
    GameObject itemObject;
    public Transform inventoryCenterLocator;

    /// <summary>
    /// Used both as the spacing kept between bag items and as the catch radius around each pocket.
    /// </summary>
    public float minDistance = 1;
    public float moveSpeed = 1;
    /// <summary>
    /// Hotkey slots on the ring; each holds at most one bag object, which its key moves into a
    /// hand.
    /// </summary>
    public List<Pocket> pockets = new List<Pocket>();
    /// <summary>
    /// Set by Initialize; the last Inventory to initialize is the one returned.
    /// </summary>
    public static Inventory instance;
    public List<Item> testBagLoad;

    /// <summary>
    /// Per-hand slot. currentItem is null when empty; handModel's targetOffset is lowered while an
    /// item is held and reset with a small random jitter when it is released.
    /// </summary>
    [System.Serializable]
    public class ItemHand
    {
        /// <summary>
        /// Unity's serializer skips this; it is filled at runtime by AddItemToHand and cleared by
        /// the drop and clear methods.
        /// </summary>
        [NonSerialized]
        public Item currentItem;
        public int currentItemNumber;
        public Transform handInventoryRoot;
        public ViewSway handModel;
        [NonSerialized]
        public ENT_Player.Hand hand;

        public bool HasItem()
        {
            return currentItem != null;
        }
    }
    /// <summary>
    /// Pocket key, position on the ring, and which hand its item goes to; item is claimed in
    /// PushItemsApart and emptied whenever any item goes to a hand.
    /// </summary>
    [System.Serializable]
    public class Pocket
    {
        public Transform transform;
        public string key;
        public int targetHandID;
        public Item_Object item;
    }

    /// <summary>
    /// Must run before Update, which reads player and the hand links. Each child of itemRoot is
    /// expected to carry an Item_Object, whose data is added to the bag.
    /// </summary>
    public void Initialize(ENT_Player p)
    {
        aud = GetComponent<UT_AudioClipHandler>();

        instance = this;

        for(int i = 0; i < itemRoot.childCount; i++)
        {
            Item_Object io = itemRoot.GetChild(i).GetComponent<Item_Object>();

            bagItems.Add(io.itemData);
        }

        player = p;
        showingInventory = false;

        // Links both ways so the player hand and the inventory slot can each reach the other.
        for (int i = 0; i < itemHands.Length; i++)
        {
            player.hands[i].inventoryHand = itemHands[i];
            itemHands[i].hand = player.hands[i];
        }
    }

    void Start()
    {
        
    }

    void Update()
    {
        // Returning here freezes the colour fade and all input while the game is paused or the
        // player is locked.
        if (CL_GameManager.gMan.lockPlayer || CL_GameManager.gMan.isPaused)
            return;
        // Inner lerp picks the target colour from encumberance (0.5 gives halfway between the two
        // colours); outer lerp eases the current colour toward it at a rate of 10 per second.
        bagCurrentColor = Color.Lerp(bagCurrentColor, Color.Lerp(bagEncumberedColor, bagUnencumberedColor, encumberance), Time.deltaTime * 10);

        bagRenderer.material.SetColor("_Color", bagCurrentColor);

        // Checked after the colour update so the bag still fades while only input is locked.
        if (player.IsLocked() || CL_GameManager.gMan.lockPlayerInput)
            return;


        if (!player.IsInventoryLocked())
        {
            // Hold mode shows the ring while the key is held; toggle mode flips it on each press.
            if (!SettingsManager.settings.toggleInventory)
            {
                if (InputManager.GetButton("Inventory").Down)
                {

                    ShowInventory();
                }
                if (InputManager.GetButton("Inventory").Up)
                {

                    HideInventory();
                }
            }
            else
            {
                if (InputManager.GetButton("Inventory").Down)
                {
                    if (showingInventory)
                    {
                        HideInventory();
                    }
                    else
                    {
                        ShowInventory();
                    }
                }
            }
        }

        if (InputManager.GetButton("Hand-Swap").Down)
        {
            SwapHands();
        }

        foreach (Pocket p in pockets)
        {
            if (InputManager.GetButton(p.key).Down && !player.IsInventoryLocked())
            {
                // Taking from a pocket needs an empty target hand, a filled pocket and a hand that
                // is not busy with another interaction.
                if (itemHands[p.targetHandID].currentItem == null && p.item != null && player.hands[p.targetHandID].interactState == ENT_Player.InteractType.none)
                {
                    p.item.gameObject.SetActive(false);

                    AddItemToHand(p.item.itemData, player.hands[p.targetHandID]);
                    p.item = null;
                }
                else if (itemHands[p.targetHandID].currentItem != null && p.item == null)
                {
                    if (itemHands[p.targetHandID].currentItem.pocketable)
                    {
                        // addtoInventory forces the item into the bag even while the ring is
                        // hidden, placed from the pocket position.
                        DropItemFromHand(p.transform.position, p.targetHandID, true);

                    }
                    else
                    {
                        aud.PlaySound("inventory:inventory-toobig");
                    }
                }
            }
        }

        // Runs whether or not the ring is shown, so bag objects keep settling while hidden.
        PushItemsApart();



        if (showingInventory)
        {
            // Turns the parent-local look vector back into world space so the ring follows the
            // parent's rotation.
            if (player.GetSoftParent().IsParented())
            {
                Vector3 finalOut = player.GetSoftParent().parent.TransformDirection(inventoryLookVector);
                inventory.rotation = Quaternion.LookRotation(finalOut);
            }
            else
            {
                inventory.rotation = Quaternion.LookRotation(inventoryLookVector);
            }
            // Closes the ring once the camera turns more than 70 degrees away from it.
            if (Vector3.Angle(Camera.main.transform.forward, inventory.forward) > 70f)
            {
                HideInventory();
            }
        }
        else
        {
            // While hidden the stored vector is read in this object's local space; a zero vector
            // is skipped because LookRotation cannot use it.
            if (inventoryLookVector != Vector3.zero)
                inventory.rotation = Quaternion.LookRotation(transform.TransformDirection(inventoryLookVector), transform.up);
        }

        // Each held item runs every frame; fire presses reach it only when the hand's cooldown is
        // not positive and the ring is closed.
        for (int  i = 0; i < itemHands.Length; i++)
        {
            ItemHand hand = itemHands[i];
            ENT_Player.Hand playerHand = player.hands[i];

            if (hand.currentItem != null)
            {
                hand.currentItem.Execute(this);
            }

            if (hand.currentItem != null && !(playerHand.cooldown > 0) && !showingInventory)
            {
                if (InputManager.GetButton(playerHand.fireButton).Down)
                {
                    hand.currentItem.Use();
                }

                if (InputManager.GetButton(playerHand.fireButton).Up)
                {
                    hand.currentItem.StopUse();
                }
            }
        }

        // Bagged items also run every frame; Execute must not add to or remove from bagItems while
        // this loop enumerates it.
        foreach (Item i in bagItems)
        {
            i.Execute(this);
        }

    }

    /// <summary>
    /// Runs once per frame on all Item_Object children of itemRoot, in itemRoot's local space. It
    /// keeps items apart, lets pockets claim or repel them, and ends with every item on a sphere of
    /// radius 1.6.
    /// </summary>
    void PushItemsApart()
    {
        Item_Object[] cachedItems = itemRoot.GetComponentsInChildren<Item_Object>();

        for (int i = 0; i < cachedItems.Length; i++)
        {
            Transform curObj = cachedItems[i].transform;

            // Items more than 1.3 from the centre locator drift back at half moveSpeed; z is
            // zeroed so the pull acts only within the x-y plane.
            if (Vector3.Distance(curObj.localPosition, inventoryCenterLocator.localPosition) > 1.3f)
            {
                Vector3 diff = (inventoryCenterLocator.localPosition - curObj.localPosition).normalized * moveSpeed * Time.deltaTime;
                diff.z = 0;
                curObj.localPosition += diff * 0.5f;
            }

            // Each pair is visited once (j > i). The overlap is split evenly: with minDistance 1,
            // items 0.6 apart, moveSpeed 1 and a frame of 0.02, move is 0.008 long and each item
            // shifts 0.004.
            for (int j = i + 1; j < cachedItems.Length; j++)
            {
                Transform curA = cachedItems[j].transform;

                if (cachedItems[i] != transform && cachedItems[j] != transform)
                {
                    Vector3 diff = curObj.localPosition - curA.localPosition;

                    float currentMagnitude = diff.magnitude;

                    if (currentMagnitude < minDistance)
                    {
                        diff.Normalize();

                        Vector3 move = diff * (minDistance - currentMagnitude) * moveSpeed * Time.deltaTime;

                        curA.localPosition -= move / 2;
                        curObj.localPosition += move / 2;
                    }
                }
            }
            

            // Any item within minDistance of a pocket is affected; the first pocketable, active
            // item to reach an empty pocket claims it.
            foreach(Pocket p in pockets)
            {
                float distanceToPocket = Vector3.Distance(p.transform.localPosition, curObj.localPosition);
                if (distanceToPocket < minDistance * 1)
                {
                    if(p.item == null)
                    {
                        if (cachedItems[i].itemData.pocketable)
                        {
                            if (cachedItems[i].gameObject.activeSelf)
                            {
                                p.item = cachedItems[i];
                            }
                        }
                    }

                    // Unit vector pointing from the pocket toward the item.
                    Vector3 diff = curObj.localPosition - p.transform.localPosition;

                    diff.Normalize();

                    Vector3 move = diff * moveSpeed * Time.deltaTime * 0.25f;

                    move.z = 0;

                    if (p.item == cachedItems[i])
                    {
                        // Pull toward the pocket scales with distance times 3, capped at 1: 0.2
                        // away gives 0.6, and 0.4 or more gives full strength.
                        float distanceTo = Mathf.Min(Vector3.Distance(curObj.localPosition, p.transform.localPosition) * 3, 1);


                        curObj.localPosition -= move * distanceTo;

                        // The claimed item eases toward 0.8 of its bag scale, but the
                        // unconditional lerp below pulls it back toward 1.3 in the same frame.
                        curObj.localScale = Vector3.Lerp(curObj.localScale, Vector3.one * cachedItems[i].itemData.inventoryScale * 0.8f, Time.deltaTime * 8f);

                        curObj.localPosition = Vector3.Normalize(curObj.localPosition) * 1.6f;
                    }
                    else
                    {
                        // Other items near a pocket are pushed away and grown, and flash the bag
                        // red when closer than 0.75 of minDistance.
                        curObj.localScale = Vector3.Lerp(curObj.localScale, Vector3.one * cachedItems[i].itemData.inventoryScale * 1.3f, Time.deltaTime * 6f);

                        curObj.localPosition += move;

                        if (distanceToPocket < minDistance * 0.75)
                        {
                            bagCurrentColor = Color.red;
                        }
                    }
                }
                
            }

            curObj.localScale = Vector3.Lerp(curObj.localScale, Vector3.one * cachedItems[i].itemData.inventoryScale * 1.3f, Time.deltaTime * 6f);
            // Renormalising to length 1.6 keeps every bag item on a sphere around itemRoot's
            // origin, whatever the moves above did.
            curObj.localPosition = Vector3.Normalize(curObj.localPosition) * 1.6f;
        }
    }

    /// <summary>
    /// Does nothing if already shown. The look direction is halfway between body forward and camera
    /// forward; LookRotation normalises it later.
    /// </summary>
    void ShowInventory()
    {
        if (showingInventory == false)
        {
            showingInventory = true;

            inventory.gameObject.SetActive(true);

            inventory.localRotation = Quaternion.identity;

            Vector3 look = Vector3.Lerp(transform.forward, Camera.main.transform.forward, 0.5f);

            if (player.GetSoftParent().IsParented())
            {
                // Stored in the parent's local space so Update can follow the parent's rotation.
                inventoryLookVector = player.GetSoftParent().parent.InverseTransformDirection(look);

            }
            else
            {
                inventoryLookVector = look;
            }

            inventoryRotation = Quaternion.Lerp(inventory.rotation, player.transform.rotation, 0.5f);
        }
    }

    /// <summary>
    /// Does nothing if already hidden; bag objects keep their positions for the next opening.
    /// </summary>
    void HideInventory()
    {
        if (showingInventory == true)
        {
            showingInventory = false;
            
            inventory.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// True when another hand holds the same item number; a current number of -1 returns false at
    /// once.
    /// </summary>
    bool CheckOtherHandsForItem(int currentHand, int itemNumber)
    {
        if (itemHands[currentHand].currentItemNumber == -1)
            return false;

        for(int i = 0; i < itemHands.Length; i++)
        {
            if(i != currentHand && itemHands[i].currentItemNumber == itemNumber)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Case-insensitive name match, searching the bag before the hands and returning the first
    /// match, or null.
    /// </summary>
    public Item GetItem(string itemName)
    {
        foreach (Item i in bagItems)
        {
            if (i.itemName.ToLower() == itemName.ToLower())
            {
                return i;
            }
        }

        foreach (ItemHand h in itemHands)
        {
            if (h.currentItem != null && h.currentItem.itemName.ToLower() == itemName.ToLower())
            {
                return h.currentItem;
            }
        }

        return null;
    }

    /// <summary>
    /// Searches hands before the bag, so a held match wins. Case-insensitive; null bag entries are
    /// skipped, and a null tag is replaced by an empty string and not compared on that pass.
    /// </summary>
    public Item GetItemByTag(string itemTag)
    {
        foreach (ItemHand h in itemHands)
        {
            if (h.currentItem != null && h.currentItem.itemTag.ToLower() == itemTag.ToLower())
            {
                return h.currentItem;
            }
        }

        foreach (Item item in bagItems)
        {
            if (item != null)
            {

                if (item.itemTag == null)
                {
                    item.itemTag = "";
                }
                else if (item.itemTag.ToLower() == itemTag.ToLower())
                {
                    return item;
                }
            }
        }

        return null;
    }



    /// <summary>
    /// With inHand, a found item counts only if it has a hand object; because hands are searched
    /// first, a held match is the one tested.
    /// </summary>
    public bool HasItemWithTag(string itemTag, bool inHand = false)
    {
        if (inHand)
        {
            Item item = GetItemByTag(itemTag);
            if (item != null && item.GetHandItem() != null)
            {
                return true;
            }
            return false;
        }
        else
        {
            return GetItemByTag(itemTag) != null;
        }
    }

    /// <summary>
    /// Empty hands are ignored; the item's own DestroyItem handles the rest.
    /// </summary>
    public void DestroyItemInHand(int h)
    {
        ItemHand currentHand = itemHands[h];

        if (currentHand.currentItem == null)
        {
            return;
        }

        currentHand.currentItem.DestroyItem();
    }

    /// <summary>
    /// Every hand holding this item loses its hand object and is reset to an idle state;
    /// encumberance is recalculated even when no hand matched.
    /// </summary>
    public void ClearItemFromHand(Item i)
    {
        foreach (ItemHand h in itemHands)
        {
            if (h.currentItem != null && h.currentItem == i)
            {
                Destroy(h.currentItem.GetHandItem().gameObject);

                h.currentItem = null;

                h.handModel.targetOffset = Vector3.zero + UnityEngine.Random.insideUnitSphere * 0.03f;
                h.hand.interactState = ENT_Player.InteractType.none;
            }
        }
        CalculateEncumberance();
    }

    /// <summary>
    /// Null items are ignored, which lets SwapHands pass an empty hand through. Any item already in
    /// the slot is replaced without being dropped, so callers empty the hand first.
    /// </summary>
    public void AddItemToHand(Item i, ENT_Player.Hand playerHand)
    {
        if (i == null)
        {
            return;
        }

        i.InitializeInHand(this, playerHand);

        itemHands[playerHand.id].currentItem = i;
        i.inventory = this;
        ItemHand curHand = itemHands[playerHand.id];

        if (i.pickupSounds.Count > 0)
        {
            // Plays one of the item's own pickup sounds at random when it has any, otherwise the
            // default swap sound.
            aud.GetGroup("inventory").GetSet("inventory-swap").PlaySound(1, i.pickupSounds[UnityEngine.Random.Range(0, i.pickupSounds.Count)]);
        }
        else
        {
            aud.GetGroup("inventory").GetSet("inventory-swap").Play(1);
        }

        // Taking an item out of the bag lowers the count, so encumberance is recalculated here.
        if (bagItems.Contains(i))
        {
            bagItems.Remove(i);
            CalculateEncumberance();
        }
        

        curHand.currentItem.ActivateItem(curHand);

        playerHand.interactState = ENT_Player.InteractType.item;

        // Checked after ActivateItem, which may leave the slot empty; the hand then returns to
        // idle.
        if (curHand.currentItem == null)
        {
            playerHand.interactState = ENT_Player.InteractType.none;
        }

        // Every pocket is emptied; PushItemsApart reclaims items that are still near a pocket.
        foreach (var p in pockets)
        {
            p.item = null;
        }

        curHand.handModel.targetOffset = Vector3.down * 0.6f;

        CalculateEncumberance();
    }

    /// <summary>
    /// Empty hands are ignored; otherwise the held item goes to the bag at pos.
    /// </summary>
    public void AddItemToInventoryScreen(Vector3 pos, int handID)
    {
        if (itemHands[handID].currentItem == null)
        {
            return;
        }

        AddItemToInventoryScreen(pos, itemHands[handID].currentItem);
    }

    /// <summary>
    /// Reparents the item's drop object under itemRoot on the Inventory layer, adds it to the bag
    /// and freezes its physics. With useStoredValues it restores bagRotation, otherwise it records
    /// a new one.
    /// </summary>
    public void AddItemToInventoryScreen(Vector3 pos, Item item, bool localSpacePosition = false, bool useStoredValues = false)
    {
        item.GetDropObject().transform.parent = itemRoot;

        item.GetDropObject().gameObject.layer = LayerMask.NameToLayer("Inventory");

        item.inBag = true;

        item.GetDropObject().gameObject.SetActive(true);

        // Checked before adding: with capacity 5, adding the sixth item plays the overencumbered
        // sound.
        if (bagItems.Count >= GetUnencumberanceAmount())
        {
            aud.PlaySound("inventory:inventory-overencumbered");
        }

        bagItems.Add(item);

        foreach (Renderer r in item.GetDropObject().transform.GetComponentsInChildren<Renderer>())
        {
            r.gameObject.layer = LayerMask.NameToLayer("Inventory");
        }

        item.GetDropObject().transform.localScale = Vector3.one * item.inventoryScale * 1;

        if (!localSpacePosition)
        {
            // Without localSpacePosition, pos is ignored for placement; the object keeps its world
            // position plus a jitter up to 0.01, and the final normalise moves it onto the ring.
            item.GetDropObject().transform.position = item.GetDropObject().transform.position + UnityEngine.Random.insideUnitSphere * 0.01f;
        }
        else
        {
            item.GetDropObject().transform.localPosition = pos;
        }

        // Saved before the snap to radius 1.6 below, so the stored value may lie off the ring.
        item.bagPosition = item.GetDropObject().transform.localPosition;

        if (useStoredValues)
        {
            item.GetDropObject().transform.localRotation = item.bagRotation;
        }
        else
        {
            // Faces the item along the camera-to-pos direction lifted by half the camera's up,
            // then turns it by the item's upDirection.
            item.GetDropObject().transform.rotation = Quaternion.LookRotation(pos - Camera.main.transform.position + Camera.main.transform.up * 0.5f) * Quaternion.LookRotation(item.upDirection);

            item.bagRotation = item.GetDropObject().transform.localRotation;

        }

        ObjectTagger tagger = item.GetDropObject().GetComponent<ObjectTagger>();

        if (tagger != null)
        {
            if (tagger.HasTag("Roach"))
            {
                item.GetDropObject().GetComponent<DEN_Roach>().active = false;
            }
        }

        Rigidbody rb = item.GetDropObject().GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Kinematic so physics cannot move the object while it sits in the bag.
            rb.isKinematic = true;
        }

        CalculateEncumberance();

        item.GetDropObject().transform.localPosition = Vector3.Normalize(item.GetDropObject().transform.localPosition) * 1.6f;
    }

    /// <summary>
    /// Returns early if the hand is empty or its hand object refuses the drop. The item goes to the
    /// bag when the ring is open or addtoInventory is set, otherwise into the world at pos.
    /// </summary>
    public void DropItemFromHand(Vector3 pos, int h, bool addtoInventory = false)
    {
        ItemHand currentHand = itemHands[h];

        if (currentHand.currentItem != null)
        {
            Item currentItem = currentHand.currentItem;

            if (!currentItem.GetHandItem().CanDrop())
            {
                return;
            }    

            if (showingInventory || addtoInventory)
            {
                aud.GetGroup("inventory").GetSet("inventory-drop").Play(1);

                currentItem.Drop(pos, Camera.main.transform.forward);


                // Moves the placement point to 1.9 units from the camera along the camera-to-pos
                // direction, which AddItemToInventoryScreen uses to aim the item.
                pos = (pos - Camera.main.transform.position).normalized * 1.9f + Camera.main.transform.position;

                // Reads the slot's currentItem, so the slot is only cleared after this call.
                AddItemToInventoryScreen(pos, h);

                currentItem.inventory = this;
            }
            else
            {
                DropItemIntoWorld(currentItem, pos);
            }

            currentHand.currentItem = null;

            currentHand.handModel.targetOffset = Vector3.zero + UnityEngine.Random.insideUnitSphere * 0.03f;

            player.hands[h].interactState = ENT_Player.InteractType.none;
        }
    }

    /// <summary>
    /// Puts the item in the world: sets its layers, parents it under the nearest level or the scene
    /// root, grows it in, and throws it along the camera's forward direction. It also removes the
    /// item from the bag.
    /// </summary>
    public void DropItemIntoWorld(Item item, Vector3 pos)
    {
        aud.GetGroup("inventory").GetSet("inventory-drop").Play(1);

        item.Drop(pos, Camera.main.transform.forward);

        item.inventory = null;

        item.GetDropObject().gameObject.layer = LayerMask.NameToLayer("Interactable No Collide");

        foreach (Renderer r in item.GetDropObject().transform.GetComponentsInChildren<Renderer>())
        {
            r.gameObject.layer = LayerMask.NameToLayer("Interactable No Collide");
        }

        if (WorldLoader.initialized)
        {
            WorldLoader.LevelInfo level = WorldLoader.GetClosestLevelToPosition(item.GetDropObject().transform.position);

            if (WorldLoader.initialized && level.level != null)
            {
                item.GetDropObject().transform.parent = WorldLoader.GetClosestLevelToPosition(item.GetDropObject().transform.position).level.GetParentRoot();
            }
            else
            {
                item.GetDropObject().transform.parent = null;
            }
        }
        else
        {
            item.GetDropObject().transform.parent = null;

        }

        // Orients the dropped object to the player camera, turned by the item's upDirection.
        item.GetDropObject().transform.rotation = player.cam.transform.rotation * Quaternion.LookRotation(item.upDirection);

        StartCoroutine(GrowDropObject());



        // Scales the object from 0.1 to full size at 8 per second, reaching 1 in about 0.11
        // seconds.
        IEnumerator GrowDropObject()
        {
            float time = 0.1f;
            while (time < 1)
            {
                time = Mathf.Clamp(time + Time.deltaTime * 8, 0, 1);
                item.GetDropObject().transform.localScale = Vector3.one * time;
                yield return null;
            }
        }

        item.GetDropObject().OnDrop();

        Rigidbody rb = item.GetDropObject().GetComponent<Rigidbody>();

        item.inBag = false;

        if (rb != null)
        {
            rb.isKinematic = false;
            // Velocity change of dropVel plus 2 along the camera's forward direction, regardless
            // of mass.
            rb.AddForce(Camera.main.transform.forward * item.dropVel + Camera.main.transform.forward * 2, ForceMode.VelocityChange);
        }

        ObjectTagger tagger = item.GetDropObject().GetComponent<ObjectTagger>();

        if (tagger != null)
        {
            if (tagger.HasTag("Roach"))
            {
                item.GetDropObject().GetComponent<DEN_Roach>().active = true;
            }
        }

        // Held items are not in the bag, so this only applies when dropping straight from the bag.
        if (bagItems.Contains(item))
        {
            bagItems.Remove(item);;
        }
        CalculateEncumberance();

    }
    
    /// <summary>
    /// Either held item can veto the swap through CanDrop. The grouping lets an idle second hand
    /// pass whatever the first hand is doing.
    /// </summary>
    void SwapHands()
    {
        Item hand0Item = itemHands[0].currentItem;

        Item hand1Item = itemHands[1].currentItem;

        if (hand0Item != null)
        {
            if (!itemHands[0].currentItem.GetHandItem().CanDrop())
            {
                return;
            }
        }

        if (hand1Item != null)
        {
            if (!itemHands[1].currentItem.GetHandItem().CanDrop())
            {
                return;
            }
        }

        if (((itemHands[0].hand.interactState == ENT_Player.InteractType.item || itemHands[0].hand.interactState == ENT_Player.InteractType.none) &&
            itemHands[1].hand.interactState == ENT_Player.InteractType.item) || itemHands[1].hand.interactState == ENT_Player.InteractType.none)
        {
            // Both hands are emptied first: into the bag if the ring is open, otherwise into the
            // world. Each item is then given to the other hand; empty hands pass null, which
            // AddItemToHand ignores.
            DropItemFromHand(Vector3.zero, 0);

            DropItemFromHand(Vector3.zero, 1);

            AddItemToHand(hand1Item, itemHands[0].hand);

            AddItemToHand(hand0Item, itemHands[1].hand);
        }
    }

    /// <summary>
    /// At or under capacity the player is unburdened. Above it, for example 8 items with base 5, no
    /// buff and max 10, gives 1 - 3/10 = 0.7; 20 items gives -0.5, clamped to 0.1.
    /// </summary>
    void CalculateEncumberance()
    {
        float buffBonus = player.curBuffs.GetBuff("addCapacity");

        if (bagItems.Count > GetUnencumberanceAmount())
        {
            // The subtraction with the float buff makes this float division, so fractions are
            // kept.
            encumberance = Mathf.Clamp(1 - (bagItems.Count - unencumberedItems - buffBonus) / maxEncumberedItems, 0.1f, 1);
            bagCurrentColor = Color.red;
        }
        else
        {
            encumberance = 1;
        }
    }

    public float GetEncumberance()
    {
        return encumberance;
    }

    /// <summary>
    /// Capacity is the base count plus the current addCapacity buff.
    /// </summary>
    public float GetUnencumberanceAmount()
    {
        return player.curBuffs.GetBuff("addCapacity") + unencumberedItems;
    }


    /// <summary>
    /// Loads items into the inventory
    /// </summary>
    /// <param name="itemList">    Copy of items    </param>
    internal void LoadItemsIntoBag(List<Item> itemList)
    {
        // Iterates an array copy, so the list passed in may be the bag itself or change while
        // items are added. Items keep their stored local position and rotation.
        foreach (Item curItem in itemList.ToArray())
        {
            AddItemToInventoryScreen(curItem.bagPosition, curItem, true, true);
            curItem.inventory = this;
        }
    }

    /// <summary>
    /// Completely removes all items from the inventory
    /// </summary>
    internal void ClearInventory()
    {
        // Runs backwards so RemoveAt does not shift unvisited entries.
        for (int i = bagItems.Count - 1; i >= 0; i--)
        {
            bagItems[i].ClearDropObject();
            bagItems.RemoveAt(i);
        }

        for (int i = 0; i < itemHands.Length; i++)
        {
            DestroyItemInHand(i);
        }

        CalculateEncumberance();
    }

    /// <summary>
    /// Completely removes all items from the inventory unless the item is tagged with the following tag
    /// </summary>
    internal void ClearInventoryExceptTag(string tag)
    {
        for (int i = bagItems.Count - 1; i >= 0; i--)
        {
            // Exact, case-sensitive comparison, unlike GetItemByTag.
            if (bagItems[i].itemTag != tag)
            {
                bagItems[i].ClearDropObject();
                bagItems.RemoveAt(i);
            }
        }

        for (int i = 0; i < itemHands.Length; i++)
        {
            if (itemHands[i].currentItem != null)
            {
                if (itemHands[i].currentItem.itemTag != tag)
                {
                    DestroyItemInHand(i);
                }
            }
        }

        CalculateEncumberance();
    }

    internal void ClearItemTagFromInventory(string tag)
    {
        for (int i = bagItems.Count - 1; i >= 0; i--)
        {
            if (bagItems[i].itemTag == tag)
            {
                bagItems[i].ClearDropObject();
                bagItems.RemoveAt(i);
            }
        }

        for (int i = 0; i < itemHands.Length; i++)
        {
            if (itemHands[i].currentItem != null)
            {
                if (itemHands[i].currentItem.itemTag == tag)
                {
                    DestroyItemInHand(i);
                }
            }
        }

        CalculateEncumberance();
    }


    /// <summary>
    /// Reads the static instance, so Initialize must have run first.
    /// </summary>
    public static bool IsShowingInventory()
    {
        return instance.showingInventory;
    }
}
