/*
 * Each LateUpdate sets this object's local z scale to a distance: either the length of a forward
 * raycast or the gap to target.
 */
using UnityEngine;


public class UT_StretchTo : MonoBehaviour
{
    public bool useRaycast;
    public LayerMask layerMask;
    public float maxDistance;

    public Transform target;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    void LateUpdate()
    {
        if (useRaycast)
        {
            RaycastHit hit;
            // Raycast mode leaves rotation alone, and a miss uses maxDistance as the length.
            if (Physics.Raycast(transform.position, transform.forward, out hit, maxDistance, layerMask))
            {
                float v = Vector3.Distance(hit.point, transform.position);
                transform.localScale = new Vector3(1, 1, v);
            }
            else
            {
                transform.localScale = new Vector3(1, 1, maxDistance);
            }
        }
        else
        {
            float v =Vector3.Distance(target.position, transform.position);
            // Target mode also turns forward toward target, using the current up as the hint; a
            // target 4 units away gives a scale of (1, 1, 4).
            transform.rotation = Quaternion.LookRotation(target.position - transform.position, transform.up);
            transform.localScale = new Vector3(1, 1, v);
        }
        
    }
}
