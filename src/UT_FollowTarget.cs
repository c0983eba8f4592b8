/*
 * Has follow move this object to target each frame, in Update or, when OnLateUpdate is set, in
 * LateUpdate. Execution order 5 runs it after scripts with the default order.
 */
using UnityEngine;

[DefaultExecutionOrder(5)]
public class UT_FollowTarget : MonoBehaviour
{
    public Transform target;
    public UT_FollowBase follow;
    public bool OnLateUpdate;
    void Update()
    {
        if (!OnLateUpdate)
        {
            follow.MoveToTarget(transform, target);
        }
    }

    private void LateUpdate()
    {
        if (OnLateUpdate)
        {
            follow.MoveToTarget(transform, target);

        }
    }

    public void SetTarget(Transform t)
    {
        target = t;
    }
}
