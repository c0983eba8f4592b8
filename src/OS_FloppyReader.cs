/*
 * An interactable slot in the 3D world that takes a floppy item from the player. InsertFloppy
 * fires activeEvent, then a coroutine pins the item's dropped object at the slot, waits half a
 * second, and slides it forward for one second while the start sound plays. It then hands the item
 * to the computer, plays the finish sound and destroys the object. CanInteract admits only an
 * active reader and a hand holding an item whose interact type is usable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class OS_FloppyReader : MonoBehaviour, Clickable
{
    

    public bool active = true;
    public UnityEvent activeEvent;

    public OS_Computer_Interface computerInterface;

    public AudioClip insertStart;
    public AudioClip insertFinish;

    [Range(0, 1)]
    public float audioVolume = 1;

    /// <summary>
    /// Set by either Interact overload and cleared by Reset.
    /// </summary>
    [HideInInspector]
    public bool hasBeenPressed;
    
    public void Interact()
    {
        activeEvent.Invoke();
        hasBeenPressed = true;
    }
    public void Interact(ENT_Player p, string s = "")
    {
        activeEvent.Invoke();
        hasBeenPressed = true;
    }

    public void InsertFloppy(ENT_Player p, Item floppy)
    {
        Interact();
        StartCoroutine(InsertAnimation(floppy));
    }


    IEnumerator InsertAnimation(Item floppy)
    {
        // Made kinematic and not pickable so physics and the player cannot move it during the
        // animation.
        floppy.GetDropObject().GetComponent<Rigidbody>().isKinematic = true;
        floppy.GetDropObject().canPickup = false;
        floppy.GetDropObject().transform.position = transform.position;
        floppy.GetDropObject().transform.rotation = transform.rotation;

        yield return new WaitForSeconds(0.5f);


        AudioManager.PlaySound(insertStart, transform.position, audioVolume,1,1,false,1,null);
        float insertAmount = 0;
        // Accumulated deltaTime reaches 1 after about one second, moving the floppy about 0.2
        // units along its forward axis.
        while (insertAmount < 1)
        {
            insertAmount += Time.deltaTime;
            floppy.GetDropObject().transform.position += floppy.GetDropObject().transform.forward * Time.deltaTime * 0.2f;
            yield return null;
        }

        computerInterface.GetComputer().LoadFloppy(floppy);
        AudioManager.PlaySound(insertFinish, transform.position, audioVolume,1,1,false,1,null);
        Destroy(floppy.GetDropObject().gameObject);
    }

    public void Reset()
    {
        hasBeenPressed = false;
    }
    /// <summary>
    /// True only when the reader is active and the hand is in item mode holding a usable item.
    /// </summary>
    public bool CanInteract(ENT_Player p, ENT_Player.Hand hand)
    {
        if (!active)
        {
            return false;
        }
        if (hand.interactState == ENT_Player.InteractType.item)
        {
            if (hand.inventoryHand.currentItem.interactType == Item.InteractType.usable)
            {
                return true;
            }
        }
        
        return false;
        
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public ObjectTagger GetTagger()
    {
        return gameObject.GetComponent<ObjectTagger>();
    }

    public void SetInteractable(bool b)
    {
        active = b;
    }
}
