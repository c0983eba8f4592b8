/*
 * Interface for switchable objects; GetActiveState returns false unless an implementer overrides
 * it.
 */
using UnityEngine;

public interface Activatable
{
    public bool GetActiveState()
    {
        return false;
    }
    public void Deactivate();
    public void Activate();
    public void ToggleActivated();
    public GameObject GetGameObject();
}
