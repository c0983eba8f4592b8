/*
 * On each camera render, has follow move this object to that camera.
 */
using UnityEngine;

public class UT_FollowCam : MonoBehaviour
{
    public UT_FollowBase follow;

    void OnRenderObject ()
    {
        follow.MoveToTarget(transform, UnityEngine.Camera.current.transform);
    }
}
