/*
 * Keeps this object following a parent transform without making it a child in the hierarchy.
 * Initialize records the pose relative to the parent and registers with a UT_SoftParentTarget
 * added to the parent. Each frame, CheckEnable copies the parent's pose, and it deactivates this
 * object when the parent is gone or inactive. Because Update stops on an inactive object,
 * reactivation comes from the target's OnEnable, and the target's OnDestroy calls DestroySelf.
 */
using UnityEngine;

public class UT_SoftParent : MonoBehaviour
{
    public Transform parent;
    Vector3 parentPosition;
    Vector3 parentLookVector;
    Vector3 rotationOffset;

    public GameObject destroyEffect;

    UT_SoftParentTarget target;


    public void Initialize(Transform p)
    {
        parent = p;
        // The position is stored in the parent's local space, so it moves, rotates and scales with
        // the parent.
        parentPosition = parent.InverseTransformPoint(transform.position);

        // This assumes it wasn't rotated wacky in any way
        Quaternion r = Quaternion.Inverse(parent.rotation) * transform.rotation;
        rotationOffset = r.eulerAngles;



        // A parent tagged ignoresoftparent gets no target, so its activation and destruction are
        // not relayed to this object.
        if (!ObjectTagger.TagCheck(parent.gameObject,"ignoresoftparent")){
            target = parent.gameObject.AddComponent<UT_SoftParentTarget>();
            target.AddChild(this);
        }
        


    }

    public void SoftMove(Vector3 moveVec)
    {
        // moveVec is a world-space offset; for example, (0,1,0) puts the kept position one unit
        // above where the object is now.
        parentPosition = parent.InverseTransformPoint(transform.position + moveVec);

    }

    // Update is called once per frame
    void Update()
    {
        CheckEnable();
    }

    internal void CheckEnable()
    {
        if(parent != null && parent.gameObject.activeInHierarchy)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            transform.position = parent.TransformPoint(parentPosition);
            transform.rotation = parent.rotation * Quaternion.Euler(rotationOffset);

        }
        else if(parent == null || !parent.gameObject.activeInHierarchy)
        {
            // After this, Update stops, so the effect spawns once, and only the target's OnEnable
            // can bring the object back.
            gameObject.SetActive(false);

            if (destroyEffect)
            {
                Instantiate(destroyEffect, transform.position, transform.rotation);
            }
        }
    }

    internal void DestroySelf()
    {
        if (destroyEffect)
        {
            Instantiate(destroyEffect, transform.position, transform.rotation);
        }
        Destroy(gameObject);
    }

}
