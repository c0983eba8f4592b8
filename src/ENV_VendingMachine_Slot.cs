using UnityEngine;
using UnityEngine.Events;

#if UNITY_EDITOR
using Sirenix.OdinInspector;
using Sirenix.OdinInspector.Editor;
using UnityEditor;
#endif

public class ENV_VendingMachine_Slot : MonoBehaviour, Clickable
{
    public bool active = true;
    public UnityEvent activeEvent;
    public UnityEvent<float> activeEventWithAmount;
    public ENV_VendingMachine vendingMachine;

    [HideInInspector]
    public bool hasBeenPressed = false;

    public void Interact()
    {
        activeEvent.Invoke();
        hasBeenPressed = true;
    }

    public void Interact(ENT_Player p, string s = "")
    {
        int i = int.Parse(s);
        activeEvent.Invoke();
        activeEventWithAmount.Invoke(i);
        
        if(vendingMachine != null)
        {
            vendingMachine.AddRoaches(i);
        }
        else
            CL_GameManager.AddRoaches(i);
        
        hasBeenPressed = true;
    }

    public void Reset()
    {
        hasBeenPressed = false;
    }

    public bool CanInteract(ENT_Player p, ENT_Player.Hand hand)
    {
        if (!active)
            return false;
        if (hand.interactState == ENT_Player.InteractType.item) {
            if (hand.inventoryHand.currentItem.interactType == Item.InteractType.roach) {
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
