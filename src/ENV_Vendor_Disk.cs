/*
 * Runs a single-item shop paid in roaches and keeps its cost label and button in step with the
 * game manager's roach count. Purchase spends the roaches, marks the item sold and starts a
 * coroutine that slides the spawned item out of the spawn point. A game flag keyed by id lets the
 * sold state persist.
 */
using TMPro;
using System.Collections;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;

public class ENV_Vendor_Disk : MonoBehaviour
{
    public Item_Object purchaseObject;
    public int cost;
    public string id;
    public bool allowMultiplePurchase;
    public SpriteRenderer purchaseSprite;
    public TMP_Text costText;
    private int lastRoaches;
    public CL_Button purchaseButton;
    public bool allowPurchases = true;
    private bool hasBeenBought;
    public Transform diskSpawn;
    public AudioClip floppyEject;

    void Start()
    {
        CheckRoaches();
    }

    // Update is called once per frame
    void Update()
    {
        // lastRoaches is only refreshed while the item is unsold.
        if (CL_GameManager.roaches != lastRoaches)
            CheckRoaches();
    }

    public void CheckRoaches()
    {
        if (!allowPurchases)
            return;
        if (id != "") {
            // Reads the flag that Purchase writes, so a station that has already been bought from
            // shows thanks and keeps its button disabled.
            CL_GameManager.SessionFlag sessionFlag = CL_GameManager.GetGameFlag($"boughtdisk-{id}-station");
            if (!hasBeenBought && sessionFlag != null) {
                if (sessionFlag.state) {
                    hasBeenBought = true;
                    costText.text = $"THANK YOU FOR YOUR PURCHASE";
                    purchaseSprite.gameObject.SetActive(false);
                }
            }
        }
        if (hasBeenBought) {
            purchaseButton.SetInteractable(false);
        } else {
            lastRoaches = CL_GameManager.roaches;
            costText.text = $"Cost:{cost} Bank:{CL_GameManager.roaches.ToString()}";
        
            // With cost 5, four roaches disable the button and five enable it, which matches the
            // cost <= roaches test in Purchase.
            if(cost > CL_GameManager.roaches)
            {
                purchaseButton.SetInteractable(false);
                return;
            }
            purchaseButton.SetInteractable(true);
        }
    }

    public void Purchase()
    {
        // The button is disabled first so a repeated press cannot buy twice. It is re-enabled only
        // by CheckRoaches.
        purchaseButton.SetInteractable(false);
        if (hasBeenBought)
            return;
        if(cost <= CL_GameManager.roaches)
        {
            CL_GameManager.AddRoaches(-cost);
            hasBeenBought = true;
            costText.text = $"THANK YOU FOR YOUR PURCHASE";
            purchaseSprite.gameObject.SetActive(false);

            // If allowMultiplePurchase is set or id is empty, no flag is written, so the sold
            // state lasts only for this instance.
            if(!allowMultiplePurchase && id != "") {
                CL_GameManager.SetGameFlag($"boughtdisk-{id}-station", true);
            }

            SpawnDisk();
        }
    }

    public void SpawnDisk() {
        StartCoroutine(PurchaseSequence());
    }

    IEnumerator PurchaseSequence() {
        float ejectTime = 0;
        Item_Object item = Instantiate(purchaseObject, diskSpawn.position, diskSpawn.rotation, this.transform.parent);
        // Kinematic, so physics does not fight the position writes below. The coroutine does not
        // restore it.
        item.GetComponent<Rigidbody>().isKinematic = true;
        AudioManager.PlaySound(floppyEject, transform.position);
        while(ejectTime < 1) {
            ejectTime += Time.deltaTime;
            if (!item.gameObject.activeInHierarchy) yield break;
            // Moves half a unit along the spawn's forward over one second, because ejectTime
            // reaches 1 after one second.
            item.transform.position = Vector3.Lerp(diskSpawn.position, diskSpawn.position + diskSpawn.forward * 0.5f, ejectTime);
            yield return null;
        }
    }
}
