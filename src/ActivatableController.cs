using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Drawing;
using Unity.Mathematics;
using Color = UnityEngine.Color;

#if ACTIVATABLE_COPY // built from src/Activatable.cs
public interface Activatable
{
    public void Deactivate();
    public void Activate();

    public void ToggleActivated();

    public GameObject GetGameObject();

    public void SetLocked(bool l);

}
#endif
/// <summary>
/// Drives groups of objects that must each carry an Activatable component, or these calls throw.
/// Because it is Activatable itself, controllers can be nested.
/// </summary>
public class UT_ActivatableController : MonoBehaviourGizmos, Activatable
{

    [Serializable]
    public class ActivatableGroup
    {
        public string name;
        public List<GameObject> activatables;

        public Color color;
    }
    
    public List<ActivatableGroup> activatableGroups;

    public bool active;
    public bool locked;
    public UnityEvent activateEvent;
    public UnityEvent deactivateEvent;
    
    public void ActivateGroups(string groupName)
    {
        SetGroupStates(groupName, true);

    }

    public void DeactivateGroups(string groupName)
    {
        SetGroupStates(groupName, false);

    }

    public void SoloActivateGroups(string groupName)
    {
        SetGroupStates(groupName, true, true);

    }

    public void DeactivateAllGroups()
    {
        // With deactivateOthers, groups that don't match are also deactivated, so every group ends
        // deactivated whatever the group names.
        SetGroupStates("all", false, true);
    }

    public void ActivateAllGroups()
    {
        // locked blocks group changes but not this controller's own Activate or Deactivate.
        if (locked)
            return;
        foreach (ActivatableGroup ag in activatableGroups)
        {
            foreach (GameObject a in ag.activatables)
            {
                a.GetComponent<Activatable>().Activate();
            }
        }
    }

    /// <summary>
    /// Matches by substring, so "door" also hits "door2" and "backdoor". Non-matching groups are
    /// left untouched unless deactivateOthers is set.
    /// </summary>
    public void SetGroupStates(string groupName, bool b, bool deactivateOthers = false)
    {
        if (locked)
            return;
        foreach (ActivatableGroup ag in activatableGroups)
        {
            if (ag.name.Contains(groupName))
            {
                foreach (GameObject a in ag.activatables)
                {
                    if (b)
                        a.GetComponent<Activatable>().Activate();
                    else
                    {
                        a.GetComponent<Activatable>().Deactivate();
                    }
                }
            }
            else
            {
                // With deactivateOthers, every non-matching group is switched off, so only
                // matching groups stay active.
                if (deactivateOthers)
                {
                    foreach (GameObject a in ag.activatables)
                    {
                        a.GetComponent<Activatable>().Deactivate();
                    }
                }
            }
            
        }
    }

    public override void DrawGizmos()
    {
        if (GizmoContext.InSelection(this))
        {
            float s = 0.25f;
            foreach (ActivatableGroup ag in activatableGroups)
            {
           
                foreach (GameObject a in ag.activatables)
                {
                    Draw.DashedLine(transform.position, a.transform.position, s, s,  ag.color);
                }
            }
        }
    }

    /// <summary>
    /// The event fires before active changes, so listeners still read the old state.
    /// </summary>
    public void Deactivate()
    {
        deactivateEvent.Invoke();
        active = false;
    }
    
    /// <summary>
    /// The event fires before active changes, so listeners still read the old state.
    /// </summary>
    public void Activate()
    {
        activateEvent.Invoke();
        active = true;
    }
    
    public void ToggleActivated()
    {
        if (active)
        {
            Deactivate();
        }
        else
        {
            Activate();
        }    
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public void SetLocked(bool l)
    {
        locked = l;
    }
}
