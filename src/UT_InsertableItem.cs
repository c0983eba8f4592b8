/*
 * A clickable object that fires activeEvent when interacted with and stays marked as pressed until
 * Reset. It accepts interaction only while active, and only when the hand is in item mode holding
 * an item whose interact type is usable. SetInteractable switches active on or off.
 */
using UnityEngine;
using UnityEngine.Events;

public class UT_InsertableItem : MonoBehaviour, Clickable
{
    public UnityEvent activeEvent;
    public bool active = true;

    [HideInInspector]
    public bool hasBeenPressed;

    public void Interact()
    {
        activeEvent.Invoke();
        hasBeenPressed = true;
    }
    /// <summary>
    /// The player and string arguments are ignored, so this overload does exactly what the
    /// parameterless one does.
    /// </summary>
    public void Interact(ENT_Player p, string s = "")
    {
        activeEvent.Invoke();
        hasBeenPressed = true;
    }

    public void Reset()
    {
        hasBeenPressed = false;
    }

    public bool CanInteract(ENT_Player p, ENT_Player.Hand hand)
    {
        if (!active)
        {
            return false;
        }
        if (hand.interactState == ENT_Player.InteractType.item && hand.inventoryHand.currentItem.interactType == Item.InteractType.usable)
        {
            return true;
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
