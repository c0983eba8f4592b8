/*
 * Decides whether an eye can see a target with a single raycast, and keeps a memory of the last
 * sighting. A successful sighting stores the hit point and refills memoryTime, which Update counts
 * down. CanRemember reports true while memory remains, and always when memory is disabled.
 */
using System;
using UnityEngine;

namespace DarkMachine.AI
{
    [System.Serializable]
    public class AISightComponent
    {
        public float sightDistance = 10f;
        public float memoryLength = 10f;
        public Transform eyeObject;
        public bool seeBackface = false;

        public bool useMemory = false;
        private float memoryTime = 0f;
        private Vector3 lastSeenPosition = Vector3.zero;

        public LayerMask sightMask = new LayerMask();

        public virtual void Update()
        {
            if (memoryTime > 0f && useMemory)
            {
                memoryTime -= Time.deltaTime;
            }
        }

        public bool CanRemember()
        {
            if (useMemory == false)
                return true;

            return memoryTime > 0f;
        }

        /// <summary>
        /// returns true if the entity can see the provided transform.
        /// </summary>
        public virtual bool CanSeeTarget(Vector3 origin, Transform target, float dist, Transform customAimTarget = null)
        {
            // Backface hits are switched on only around this raycast and switched back off after
            // both outcomes.
            if (seeBackface == true)
                UnityEngine.Physics.queriesHitBackfaces = true;

            RaycastHit hit;
            if (UnityEngine.Physics.Raycast(origin, (customAimTarget == null ? target.position : customAimTarget.position) - origin, out hit, dist, sightMask.value))
            {
                if (seeBackface == true)
                    UnityEngine.Physics.queriesHitBackfaces = false;

                // Only a hit on the target's own transform counts. A hit on any other collider,
                // including a child collider of the target, means the view is blocked.
                if (hit.collider.transform == target)
                {
                    lastSeenPosition = hit.point;
                    memoryTime = memoryLength;
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                if (seeBackface == true)
                    UnityEngine.Physics.queriesHitBackfaces = false;

                return false;
            }
        }

        /// <summary>
        /// returns true if the entity can see the provided transform.
        /// </summary>
        public virtual bool CanSeeTarget(Transform target)
        {
            // Uses the eye position and sightDistance, aiming at the target's origin.
            return CanSeeTarget(eyeObject.position, target, sightDistance, null);
        }

        public Vector3 GetLastSeenPosition()
        {
            return lastSeenPosition;
        }

    }
}
