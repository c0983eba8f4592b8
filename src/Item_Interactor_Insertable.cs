/*
 * Interactor type with its own create-menu entry; its Interact defers entirely to the base
 * Item_Interactor, so it behaves exactly like the plain interactor.
 */
using UnityEngine;


[CreateAssetMenuAttribute(fileName = "New Insertable Item Interactor", menuName = "White Knuckle/Item/Interactor-Insertable")]
public class Item_Interactor_Insertable : Item_Interactor
{
    public override void Interact(ENT_Player.Hand curhand, ref bool interacting, string fireButton, ref InteractHit hit, out Sprite interactSprite, Collider hitCollider, ObjectTagger tagger, Clickable clickable, Item item = null)
    {
        base.Interact(curhand, ref interacting, fireButton, ref hit, out interactSprite, hitCollider, tagger, clickable, item);
    }
}
