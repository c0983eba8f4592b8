/*
 * Changes the player's gravity multiplier while the player is within radius of this object, and
 * restores it to 1 on leaving.
 */
using UnityEngine;

using Drawing;
using Unity.Mathematics;

public class UT_GravityZone : MonoBehaviourGizmos
{
    public float gravity;
    public float radius = 10;
    public AnimationCurve falloff;

    ENT_Player player;
    bool playerInField;
    private void Update()
    {
        if(ENT_Player.playerObject == null)
        {
            return;
        }
        if(player == null)
        {
            player = ENT_Player.playerObject;
        }

        float distance = Vector3.Distance(transform.position, player.transform.position);
        // Entry and exit are tracked with a flag, so the reset to 1 happens once on leaving
        // instead of every frame outside.
        if(!playerInField && distance < radius)
        {
            playerInField = true;
        }
        else if(playerInField && distance > radius)
        {
            player.SetGravityMult(1);
            playerInField = false;
        }

        if(playerInField)
        {
            // falloff maps normalized distance to a blend from gravity at 0 toward 1 at 1. For
            // example, gravity 0.2, with the curve giving 0.5 at half radius, yields 0.6.
            player.SetGravityMult(Mathf.Lerp(gravity, 1, falloff.Evaluate(distance/radius)));
        }
    }
    public override void DrawGizmos()
    {
        Draw.SphereOutline(transform.position, .2f, Color.blue);

        if (GizmoContext.InSelection(this))
        {
            Draw.WireSphere(transform.position, radius, Color.cyan);
        }
        else
        {
            Draw.WireSphere(transform.position, radius, Color.cyan * new Color(1, 1, 1, .05f));
        }
    }
}
