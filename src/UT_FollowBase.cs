/*
 * Holds follow settings that a component owns and calls each frame: MoveToTarget copies the
 * target's position and rotation, keeps the root's own values on locked axes, then snaps or eases
 * the root toward the result.
 */
using Unity.VisualScripting;
using UnityEngine;

[System.Serializable]
public class UT_FollowBase
{
    public float speed = 5f;
    public bool followRotation;
    public bool lerpToTarget;

    [Header("Movement Axis Lock")]
    public bool lockX;
    public bool lockY;
    public bool lockZ;

    [Header("Rotation Axis Lock")]
    public bool lockXRot;
    public bool lockYRot;
    public bool lockZRot;

    public void MoveToTarget(Transform root, Transform target)
    {
        // A missing target leaves the root untouched.
        if (target) {
            

            Vector3 offset = target.position;
             Quaternion lookDir = target.rotation;

            if (lockX) { offset.x = root.position.x; }
            if (lockY) { offset.y = root.position.y; }
            if (lockZ) { offset.z = root.position.z; }
            


            // Each rotation lock rebuilds the rotation from Euler angles, taking that one angle
            // from the root.
            if (lockXRot)
            {
                lookDir = Quaternion.Euler(root.rotation.eulerAngles.x, lookDir.eulerAngles.y, lookDir.eulerAngles.z);
            }
            if (lockYRot)
            {
                lookDir = Quaternion.Euler(lookDir.eulerAngles.x, root.rotation.eulerAngles.y, lookDir.eulerAngles.z);
            }
            if (lockZRot)
            {
                lookDir = Quaternion.Euler(lookDir.eulerAngles.x, lookDir.eulerAngles.y, root.rotation.eulerAngles.z);
            }

            if(lerpToTarget){
                // The fraction is deltaTime times speed: speed 5 at 60 fps moves about 8% of the
                // gap each frame, and Lerp clamps it at 1.
                root.position = Vector3.Lerp(root.position, offset, Time.deltaTime * speed);
            } else {
                root.position = offset;
            }

            if (followRotation)
            {
                if (lerpToTarget)
                {
                     root.rotation = Quaternion.Lerp(root.rotation, lookDir, Time.deltaTime * speed);
                }
                else {
                    root.rotation = lookDir;
                }
            }
        }
    }
}
