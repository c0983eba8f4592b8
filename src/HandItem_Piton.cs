/*
 * Places a piton into the surface the player is looking at. Use triggers the animation, then
 * PitonHit raycasts placeDistance from the main camera. On a valid surface it spawns the piton
 * under the level root, soft-parents it to the hit collider, registers it with the level and
 * records stats; otherwise it plays the fail animation. PitonRaycast also drives the aim circle,
 * and a piton that has been placed can't be dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HandItem_Piton : HandItem
{
    public GameObject pitonWorldObject;
    public float placeDistance = 2.5f;
    public float placeOffset = 0.3f;
    public LayerMask hitMask;

    RaycastHit hit;

    public string[] placementTags, blockTags;

    Vector3 hitLocal;

    private void OnEnable()
    {
        used = false;
    }

    public override void Use()
    {
        base.Use();

        // used is set only by a successful PitonHit, so a failed placement allows another try.
        if (used)
            return;

        anim.SetTrigger("Use");

        CL_CameraControl.Shake.Invoke(0.015f);
    }

    public void PitonHit()
    {
        if (PitonRaycast())
        {
            Debug.DrawLine(Camera.main.transform.position, hit.point, Color.red);

            used = true;

            hand.lockHand = true;
            // Placed at the stored collider-local point converted back to world space, facing
            // along the surface normal with a random integer roll from -30 to 29 degrees.
            GameObject pitonObject = Instantiate(pitonWorldObject, hit.collider.transform.TransformPoint(hitLocal), Quaternion.LookRotation(hit.normal) * Quaternion.Euler(0, 0, UnityEngine.Random.Range(-30, 30)));
            pitonObject.transform.parent = WorldLoader.GetCurrentLevelParentRoot();

            // UT_SoftParent ties the piton to the hit collider's transform while its actual parent
            // stays the level root.
            pitonObject.AddComponent<UT_SoftParent>().Initialize(hit.collider.transform);

            if(WorldLoader.initialized)
                WorldLoader.instance.GetCurrentLevel().level.AddPlacedObject(pitonObject);

            UpdateStats();

            CL_Handhold handhold = pitonObject.GetComponent<CL_Handhold>();

            if(handhold != null)
            {
                if(handhold.secure == false)
                {
                    // The addPitonSecure buff is read now but applied one frame later, only when
                    // above 0, and only to a handhold that starts unsecured.
                    StartCoroutine(HammerInNextFrame());

                    IEnumerator HammerInNextFrame()
                    {
                        float addPitonSecure = ENT_Player.playerObject.curBuffs.GetBuff("addPitonSecure");
                        yield return null;

                        if(addPitonSecure > 0)
                        {
                            handhold.HammerIn(addPitonSecure);
                        }
                    }
                }
            }

            hand.lockHand = false;

            CL_CameraControl.Shake.Invoke(0.04f);
        }
        else
        {
            anim.SetTrigger("Fail");
        }
    }

    bool PitonRaycast()
    {
        if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit, placeDistance, hitMask))
        {
            ObjectTagger ot = hit.collider.GetComponent<ObjectTagger>();
            // The point is pushed placeOffset along the normal and stored in the collider's local
            // space, so it follows the collider if that moves before PitonHit places the piton.
            hitLocal = hit.collider.transform.InverseTransformPoint(hit.point + (hit.normal * placeOffset));

            if (ot != null)
            {
                // Placement needs every placementTag present and no blockTag present; a null or
                // empty list adds no restriction.
                if (placementTags != null)
                {
                    if (placementTags.Length > 0)
                    {
                        foreach (string s in placementTags)
                        {
                            if (ot.HasTag(s) == false)
                            {
                                return false;
                            }
                        }

                    }
                }

                if (blockTags != null)
                {
                    if (blockTags.Length > 0)
                    {
                        foreach (string s in blockTags)
                        {
                            if (ot.HasTag(s) == true)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            else
            {
                // A surface without an ObjectTagger is accepted only when no placementTags are
                // required, and blockTags can't reject it.
                if (placementTags != null)
                {
                    if (placementTags.Length > 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        return false;
    }

    public override bool ShowAimCircle()
    {
        if (!useAimCircle) return false;

        // Running the raycast also updates hit and hitLocal, which GetAimCircleHit returns.
        return PitonRaycast();
    }

    public override RaycastHit GetAimCircleHit()
    {
        return hit;
    }

    public override bool CanDrop()
    {
        return !used;
    }
}
