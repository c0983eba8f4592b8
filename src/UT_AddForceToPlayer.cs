using UnityEngine;
using Drawing;

public class UT_AddForceToPlayer : MonoBehaviourGizmos
{
    public Vector3 force;

    public void AddForce()
    {
        // The force goes through TransformVector, so rotating or scaling this object
        // changes the vector that is applied.
        ENT_Player.playerObject.AddForce(transform.TransformVector(force));
    }

    public override void DrawGizmos()
    {
        Draw.SphereOutline(transform.position, 0.2f, Color.yellow);
        if (GizmoContext.InSelection(this))
        {
            // The arrow draws the same converted vector that AddForce applies.
            Draw.Arrow(transform.position, transform.position + transform.TransformVector(force), Color.yellow);
        }
    }
}
