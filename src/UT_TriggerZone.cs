/*
 * Invokes onEnter or onExit with the collider's transform when an object whose ObjectTagger has
 * one of entityTags enters or leaves the trigger. With runOnce, enter and exit each fire at most
 * once until Reset re-arms them.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Drawing;
using Unity.Mathematics;
using Color = UnityEngine.Color;

public class UT_TriggerZone : MonoBehaviourGizmos
{
    public bool runOnce;
    bool hasRun;
    bool hasRunExit;
    public String[] entityTags;
    public UnityEvent<Transform> onEnter;
    public UnityEvent<Transform> onExit;


    private void OnTriggerEnter(Collider other)
    {
        if (runOnce)
        {
            if (hasRun)
                return;
        }
        var sceneObject = other.GetComponent<ObjectTagger>();
        if (sceneObject != null)
        {
            if (sceneObject.HasTagInList(entityTags))
            {
                // hasRun is set only for a matching object, so colliders without a matching tag do
                // not use up the single run.
                hasRun = true;
                onEnter.Invoke(other.transform);

            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (runOnce)
        {
            if (hasRunExit)
                return;
        }
        var sceneObject = other.GetComponent<ObjectTagger>();
        if (sceneObject != null)
        {
            if (sceneObject.HasTagInList(entityTags))
            {
                hasRunExit = true;
                onExit.Invoke(other.transform);

            }
        }
    }

    public override void DrawGizmos()
    {
        Draw.Label2D(transform.position + Vector3.up * 0.2f, name, new Color(0, 1f, 1f, 0.1f));
    }

    /// <summary>
    /// Unity also calls a MonoBehaviour's Reset in the editor when the component is added or reset.
    /// </summary>
    public void Reset()
    {
        hasRun = false;
        hasRunExit = false;
    }
}
