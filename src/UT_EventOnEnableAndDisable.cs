/*
 * Raises enableEvent whenever the component is enabled and disableEvent whenever it is disabled.
 */
using UnityEngine;
using UnityEngine.Events;


public class UT_EventOnEnableAndDisable : MonoBehaviour
{
    public UnityEvent enableEvent;
    public UnityEvent disableEvent;

    private void OnEnable()
    {
        enableEvent.Invoke();
    }
    private void OnDisable()
    {
        disableEvent.Invoke();
    }
}
