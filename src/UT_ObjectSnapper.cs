/*
 * Pulls a nearby tagged prop into a snap point. On each unpaused frame it looks inside
 * detectionRadius for an object with targetTag. If that object has a CL_Prop and a Rigidbody and
 * is not the last object snapped, a coroutine starts. The coroutine disables the prop, makes the
 * body kinematic and eases the object into snapPoint's position and rotation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UT_ObjectSnapper : MonoBehaviour
{
    [SerializeField] private string targetTag = "Draggable"; // Change the tag as needed
    [SerializeField] private float detectionRadius = 1f;
    [SerializeField] private Transform snapPoint;
    [SerializeField] private float snapSpeed = 5f;

    private Collider[] colliders;
    private GameObject objectToSnap;
    private Rigidbody objectRigidbody;
    private CL_Prop objectProp;
    /// <summary>
    /// Holds the object a snap was last started for. Checking it stops the same object from getting
    /// a new snap coroutine every frame while it stays in range.
    /// </summary>
    private GameObject snapTarget;

    void Update()
    {
        if (CL_GameManager.gMan.isPaused)
        {
            return;
        }
        DetectAndSnapObject();
    }

    private void DetectAndSnapObject()
    {
        colliders = Physics.OverlapSphere(transform.position, detectionRadius);
        objectToSnap = null;

        foreach (Collider collider in colliders)
        {
            if (collider.CompareTag(targetTag))
            {
                objectToSnap = collider.gameObject;
                break;
            }
        }

        if (objectToSnap != null)
        {
            objectProp = objectToSnap.GetComponent<CL_Prop>();
            objectRigidbody = objectToSnap.GetComponent<Rigidbody>();

            if (objectProp != null && objectRigidbody != null && objectToSnap != snapTarget)
            {
                // The coroutine runs up to its first yield at once, so it reads objectProp and
                // objectRigidbody for this object before the next detection overwrites them.
                StartCoroutine(SnapObject());
            }
        }
    }

    private IEnumerator SnapObject()
    {
        GameObject target = objectToSnap;
        snapTarget = target;

        // Disable the player's ability to drop the object
        objectProp.enabled = false;

        // Disable the Rigidbody to prevent physics interference
        objectRigidbody.isKinematic = true;

        // Lerp the object smoothly to the snap point
        while (Vector3.Distance(target.transform.position, snapPoint.position) > 0.01f)
        {
            // Each frame closes a fraction deltaTime*snapSpeed of the gap until the object is
            // within 0.01 units. For example, at 60 fps with snapSpeed 5 that is about 8% per
            // frame.
            target.transform.position = Vector3.Lerp(target.transform.position, snapPoint.position, Time.deltaTime * snapSpeed);
            target.transform.rotation = Quaternion.Lerp(target.transform.rotation, snapPoint.rotation, Time.deltaTime * snapSpeed);
            yield return null;
        }

        // Snap the object to the exact position and rotation
        target.transform.position = snapPoint.position;
        target.transform.rotation = snapPoint.rotation;
    }
}
