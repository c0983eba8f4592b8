/*
 * Detaches this object to the scene root, on Start if onStart is set.
 */
using UnityEngine;

public class UT_Unparent : MonoBehaviour
{
    public bool onStart;
    private void Start()
    {
        if (onStart)
            UnParent();
    }
    public void UnParent()
    {
        transform.parent = null;
    }
}
