/*
 * Moves a transform to a destination, using target or, when a locator is found, the locator's
 * transform. A player goes through its own Teleport call; any other transform gets the destination
 * position plus offset and the destination rotation.
 */
using UnityEngine;

public class UT_Teleport : MonoBehaviour
{
    public bool useTargetLocator;
    public string targetLocatorID;

    public Transform target;
    public Vector3 offset;

    public void Teleport(Transform t)
    {
        Transform v = target;
        Debug.Log("Teleporting: " + t.name);
        if (useTargetLocator)
        {
            UT_Locator o = UT_Locator.GetLocator(targetLocatorID);
            if (o != null)
            {
                // The locator's event runs as well. If no locator matches the ID, target is used
                // as the destination.
                v = o.transform;
                o.RunEvent();
            }            
        }
        if (ObjectTagger.TagCheck(t.gameObject, "Player"))
        {
            ENT_Player p = t.GetComponent<ENT_Player>();
            if (p != null)
            {
                // For a player, offset is not applied.
                p.Teleport(v.position, v.rotation, true);
                return;
            }
        }
        t.position = v.position + offset;
        t.rotation = v.rotation;
    }

    public void SetTarget(Transform t)
    {
        target = t;
    }
}
