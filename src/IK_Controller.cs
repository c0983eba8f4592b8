/*
 * Manages named FastIK chains. Each IKSystems entry eases its blend toward a target in every
 * LateUpdate and can pin its IK target to a stored pose. ActivateIK and DeactivateIK look entries
 * up by name, set the blend target, take or release the lock and fire events. Locking records the
 * pose either from the chain's own transform or from a short sphere cast onto a surface.
 */
using System.Collections.Generic;
using UnityEngine;
using DitzelGames.FastIK;
using UnityEngine.Events;

public class IK_Controller : MonoBehaviour
{
    public UnityEvent activateIKEvent;
    public UnityEvent deactivateIKEvent;

    [System.Serializable]
    public class IKSystems
    {
        public string name;
        public FastIKFabric ik;
        public bool active = true;

        // For controlling blend between locomotion and IK animations
        public float blendTarget = 1f;

        private bool locked;
        private Vector3 lockPosition;
        private Quaternion lockRotation;

        public bool useRaycast;
        public Vector3 raycastDirection = Vector3.up;
        public LayerMask raycastLayerMask;

        public UnityEvent activateEvent;

        public void SetTargetPosition(Vector3 p)
        {
            ik.Target.position = p;
        }

        public void Update()
        {
            if (!active)
            {
                ik.blend = 0;
                return;
            }

            // Closes about 5·deltaTime of the remaining gap per frame: going from 0 toward 1 at
            // 0.02 s frames, blend reaches 0.1 after one frame.
            ik.blend = Mathf.Lerp(ik.blend, blendTarget, Time.deltaTime * 5);

            // Reapplied every frame so the target holds still even if its parent moves.
            if (locked)
            {
                ik.Target.position = lockPosition;
                ik.Target.rotation = lockRotation;
            }
        }

        public void SetLockState(bool b)
        {
            locked = b;

            if (useRaycast)
            {
                FindLockSurface();
            }
            else
            {
                lockPosition = ik.transform.position;
                lockRotation = ik.transform.rotation;
            }
        }


        private void FindLockSurface()
        {
            Vector3 castingDir = ik.transform.TransformDirection(raycastDirection);

            float radius = 0.5f;

            RaycastHit hit;

            // The cast starts a quarter unit back along the direction and reaches 0.5 further; a
            // hit sets only the position, leaving lockRotation from an earlier lock.
            if (Physics.SphereCast(ik.transform.position - (castingDir * (radius / 2)), radius, castingDir, out hit, 0.5f, raycastLayerMask))
            {
                lockPosition = hit.point;
                return;
            }

            lockPosition = ik.transform.position;
            lockRotation = ik.transform.rotation;
        }
    }

    public List<IKSystems> iKSystems;

    Dictionary<string, IKSystems> ikSystemsDict;

    void Start()
    {
        ikSystemsDict = new Dictionary<string, IKSystems>();

        foreach (IKSystems i in iKSystems)
        {
            // Names must be unique, since Add throws on a duplicate, and the lookups below throw
            // for an unknown name.
            ikSystemsDict.Add(i.name, i);
        }
    }

    private void LateUpdate()
    {
        foreach (IKSystems i in iKSystems)
        {
            i.Update();
        }
    }

    public void ActivateIK(string ikName)
    {
        ikSystemsDict[ikName].blendTarget = 1;
        ikSystemsDict[ikName].SetLockState(true);

        ikSystemsDict[ikName].activateEvent.Invoke();
    }
    public void DeactivateIK(string ikName)
    {
        ikSystemsDict[ikName].blendTarget = 0;
        ikSystemsDict[ikName].SetLockState(false);

        deactivateIKEvent.Invoke();   
    }

    public void DeactivateAllIK()
    {
        foreach (var i in iKSystems)
        {
            i.SetLockState(false);
            i.blendTarget = 0;
        }
    }

    public void ResetIKTransforms()
    {
        foreach (var i in iKSystems)
        {
            i.ik.ResetTransform();
        }
    }

}
