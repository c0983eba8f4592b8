/*
 * Warms the player while the local player is within playerVicinity. It does this by lowering the
 * multiplier on the player's "freezing" buff each physics step.
 */
using UnityEngine;

using Drawing;
using Unity.Mathematics;

public class UT_Heater : MonoBehaviourGizmos
{
    ENT_Player player;
    public float playerVicinity = 10;

    public float heatRate = .5f;

    BuffContainer freezingBuff;

    private void FixedUpdate()
    {
        if (CL_GameManager.gMan == null || CL_GameManager.gMan.localPlayer == null) { return; }
        if (player == null) { player = CL_GameManager.gMan.localPlayer; }
        if (CL_GameManager.gMan.PlayerDistance(transform.position) > playerVicinity) { return; }

        Heat();
    }

    public void Heat()
    {
        // The buff is looked up lazily. The step that finds it returns without heating, so heating
        // starts on the next step.
        if(freezingBuff == null) 
        {
            if (player.curBuffs.HasBuffContainer("freezing"))
            {
                freezingBuff = player.curBuffs.GetBuffContainer("freezing");
            }

            return; 
        }

        // Time.deltaTime equals the fixed step inside FixedUpdate. heatRate 0.5 at 0.02 s lowers
        // the multiplier by 0.01 per step, kept within 0 to 1.
        freezingBuff.SetMultiplier(Mathf.Clamp01(freezingBuff.GetMultiplier() - Time.deltaTime * heatRate));
    }

    public override void DrawGizmos()
    {
        if(GizmoContext.InSelection(this))
        {
            Draw.SphereOutline(transform.position, playerVicinity, new Color(1f, .2f, 0, .25f));
        }
        else
        {
            Draw.SphereOutline(transform.position, playerVicinity, new Color(1f, .2f, 0, .003f));
        }
    }
}
