/*
 * Relays its object's enabling and destruction to each UT_SoftParent registered on it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Component that children objects reference to know when (de)activate
/// </summary>
public class UT_SoftParentTarget : MonoBehaviour
{
    List<UT_SoftParent> children;


    private void OnEnable()
    {
        // The list is created on the first AddChild, so a target with no children does nothing
        // here.
        if(children == null)
        {
            return;
        }

        foreach(UT_SoftParent child in children)
        {
            // A child that was already destroyed compares equal to null and is skipped.
            if(child == null)
            {
                continue;
            }
            // Children stop running their own Update while inactive, so this call is what lets
            // them reappear with the parent.
            child.CheckEnable();
        }
    }

    public void OnDestroy()
    {
        if (children == null)
        {
            return;
        }

        foreach (UT_SoftParent child in children)
        {
            if (child == null)
            {
                continue;
            }
            child.DestroySelf();
        }
    }

    public void AddChild(UT_SoftParent sp)
    {
        if (children == null)
        {
            children = new List<UT_SoftParent>();
        }
        children.Add(sp);
    }

}
