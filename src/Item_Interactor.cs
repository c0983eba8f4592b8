/*
 * Asset that decides how a held item reacts when the player aims at a clickable object carrying
 * interactionTag. On a matching target it shows the hand's interact prompt and returns
 * interactionSprite. On a fresh button press while not already interacting, it passes the item's
 * data strings, or interactData when the item has none, to the clickable. The destroyItem type
 * also removes the held item afterwards.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "New Item Interactor", menuName = "White Knuckle/Item/Interactor")]
public class Item_Interactor : ScriptableObject
{
    public enum InteractionType
    {
        normal,
        destroyItem,
        swapItem
    }

    public string interactorName;
    public string interactionTag;
    public Sprite interactionSprite;

    public string interactData = "";

    public InteractionType interactionType;
    /// <summary>
    /// interactSprite is an out parameter, so both branches assign it; a non-matching target clears
    /// the sprite and hides the prompt.
    /// </summary>
    public virtual void Interact(ENT_Player.Hand curhand, ref bool interacting, string fireButton, ref InteractHit hit, out Sprite interactSprite, Collider hitCollider, ObjectTagger tagger, Clickable clickable, Item item = null)
    {
        //set up default behavior
        if (tagger.HasTag(interactionTag))
        {
            interactSprite = interactionSprite;
            curhand.uiInteract.gameObject.SetActive(true);
            
            // Down registers a press only once, and the interacting check keeps a running
            // interaction from being retriggered.
            if (InputManager.GetButton(fireButton).Down && !interacting)
            {
                switch (interactionType)
                {
                    case InteractionType.normal:
                        if (item.data != null && item.data.Count > 0)
                        {
                            clickable.Interact(curhand.GetPlayer(), item.data);
                        }
                        else
                        {
                            clickable.Interact(curhand.GetPlayer(), interactData);
                        }

                        break;
                    case InteractionType.destroyItem:
                        if (item.data != null && item.data.Count > 0)
                        {
                            clickable.Interact(curhand.GetPlayer(), item.data);
                        }
                        else
                        {
                            clickable.Interact(curhand.GetPlayer(), interactData);
                        }
                        // The clickable receives the data before the item is destroyed.
                        curhand.DestroyItem();

                        break;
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
