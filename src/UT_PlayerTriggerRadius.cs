/*
 * Fires an event during physics steps while the player is within playerVicinity of this object:
 * once by default, or on every step if runOnce is off.
 */
using UnityEngine.Events;
using UnityEngine;
using Drawing;

public class UT_PlayerTriggerRadius : MonoBehaviourGizmos
{
    public float playerVicinity = 10;
    public UnityEvent enterEvent;
    public bool runOnce = true;
    bool hasRun;

    private void FixedUpdate()
    {
        if (runOnce && hasRun)
            return;
        // Nothing fires while there is no game manager or no local player.
        if (CL_GameManager.gMan == null)
            return;
        if (CL_GameManager.gMan.localPlayer != null)
        {
            if (CL_GameManager.gMan.PlayerDistance(transform.position) > playerVicinity)
            {
                return;
            }
        }
        else
            return;

        RunEvent();
    }
    void RunEvent()
    {
        hasRun = true;
        enterEvent.Invoke();
    }
    public override void DrawGizmos()
    {
        if (GizmoContext.InSelection(this))
        {
            Draw.SphereOutline(transform.position, playerVicinity, new Color(1, 0.561f, 0.0f, 0.25f));
        }
        else 
        {
            // A nearly transparent outline keeps the radius faintly visible when the object is not
            // selected.
            Draw.SphereOutline(transform.position, playerVicinity, new Color(1, 0.561f, 0.0f, 0.003f));
        }
    }
}
