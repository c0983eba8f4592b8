/*
 * Interactor for items inserted into a device. It looks for an OS_FloppyReader on the clicked
 * object and, only when there is none, for a UT_InsertableItem. The prompt is shown only when the
 * found target reports it can interact. On a fresh press, a reader gets the held item dropped at
 * its position and then inserted. An insertable target instead has the held item destroyed and is
 * then triggered.
 */
using UnityEngine;
using UnityEngine.Events;


[CreateAssetMenu(fileName = "New Insertable Item Interactor", menuName = "White Knuckle/Item/Interactor-Floppy")]
public class Item_Interactor_Floppy : Item_Interactor
{
    public override void Interact(ENT_Player.Hand curhand, ref bool interacting, string fireButton, ref InteractHit hit, out Sprite interactSprite, Collider hitCollider, ObjectTagger tagger, Clickable clickable, Item item = null)
    {
        //set up default behavior
        if (tagger.HasTag(interactionTag))
        {
            interactSprite = interactionSprite;

            OS_FloppyReader reader = clickable.GetGameObject().GetComponent<OS_FloppyReader>();
            UT_InsertableItem floppyIn = null;

            // The insertable component is looked up only when no reader exists, so a reader always
            // takes priority.
            if(reader == null)
            {
                floppyIn = clickable.GetGameObject().GetComponent<UT_InsertableItem>();
            }

            if(reader != null && reader.CanInteract(curhand.GetPlayer(), curhand))
            {
                curhand.uiInteract.gameObject.SetActive(true); 
            }
            else if(floppyIn != null && floppyIn.CanInteract(curhand.GetPlayer(), curhand))
            {
                curhand.uiInteract.gameObject.SetActive(true);
            }
            else
            {
                curhand.uiInteract.gameObject.SetActive(false);
            }

            // CanInteract is checked again at press time, so the target's state then decides the
            // action.
            if (InputManager.GetButton(fireButton).Down && !interacting)
            {
                if(reader != null && reader.CanInteract(curhand.GetPlayer(), curhand))
                {
                    // Drops the item at the reader first, then hands the same Item to
                    // InsertFloppy.
                    curhand.DropItem(reader.transform.position);
                    reader.InsertFloppy(curhand.GetPlayer(), item);
                }
                else if(floppyIn != null && floppyIn.CanInteract(curhand.GetPlayer(), curhand))
                {
                    curhand.DestroyItem();
                    floppyIn.Interact();
                }
            }
        }
        else
        {
            interactSprite = null;
            curhand.uiInteract.gameObject.SetActive(false);
        }
        
    }
}
