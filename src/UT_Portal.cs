/*
 * Switches two lists of objects by whether the player is inside a box that follows this transform.
 * Update recentres the working bounds every frame but tests the player only every ten frames.
 * Inside, internal objects are turned on and external ones off; outside, the reverse. Gizmos draw
 * the box and a line to each connected portal.
 */
using Drawing;
using System.Collections.Generic;
using UnityEngine;

public class UT_Portal : MonoBehaviourGizmos
{
    public Bounds bounds;
    private Bounds currentBounds;
    public List<GameObject> internalObjects;
    public List<GameObject> externalObjects;

    public List<UT_Portal> connectedPortals;

    private int updateTick;

    private void Start()
    {
        // The int overload of Random.Range excludes 20, so the first test lands somewhere in the
        // first 19 frames and portals are staggered.
        updateTick = Random.Range(0, 20);

        // Start at the base bounds
        currentBounds = bounds;
    }

    /// <summary>
    /// currentBounds is copied from bounds once in Start, so size changes made to bounds after that
    /// don't affect this test.
    /// </summary>
    private void Update()
    {
        // Set the center at the start
        currentBounds.center = transform.position;

        updateTick--;

        if(updateTick <= 0)
        {
            // Check if the player is within bounds. Cache it
            bool isInLocalBounds = currentBounds.Contains(ENT_Player.GetPlayer().transform.position);

            // Reset ticks
            updateTick = 10;

            // Enable object if its in the bounds
            if (isInLocalBounds)
            {
                // Enable
                foreach (var obj in internalObjects)
                {
                    // The activeSelf checks skip SetActive on objects already in the wanted state.
                    if (!obj.activeSelf)
                    {
                        obj.SetActive(true);
                    }
                }

                // Disable
                foreach (var obj in externalObjects)
                {
                    if (obj.activeSelf)
                    {
                        obj.SetActive(false);
                    }
                }
            }

            // Disable outside
            else
            {
                // Disable
                foreach (var obj in internalObjects)
                {
                    if (obj.activeSelf)
                    {
                        obj.SetActive(false);
                    }
                }

                // Enable
                foreach (var obj in externalObjects)
                {
                    if (!obj.activeSelf)
                    {
                        obj.SetActive(true);
                    }
                }
            }
        }
    }

    public override void DrawGizmos()
    {
        base.DrawGizmos();
        GizmoContext.InSelection(this);

        bounds.center = transform.position;
        Draw.WireBox(bounds, Color.white);

        foreach(var p in connectedPortals)
        {
            // Draw a line to connected zones
            Draw.Line(p.transform.position, transform.position);
        }
    }
}
