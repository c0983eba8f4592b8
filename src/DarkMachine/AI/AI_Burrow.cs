/*
 * Marks a scene point as a burrow. It registers with the navigation manager's burrow list while
 * enabled and is removed when disabled. At runtime it draws a label and hexagon when debug is on,
 * and in the editor it draws gizmos that stand out when selected.
 */
using Drawing;
using Unity.Mathematics;
using UnityEngine;

namespace DarkMachine.AI
{
    public class AI_Burrow : MonoBehaviourGizmos
    {


        void OnEnable()
        {
            // Registration is skipped when no burrow manager exists at enable time.
            if (AI_NavigationManager.burrowManager == null) return;

            AI_NavigationManager.burrowManager.AddBurrow(this);
        }

        void OnDisable()
        {
            if (AI_NavigationManager.burrowManager == null) return;

            AI_NavigationManager.burrowManager.RemoveBurrow(this);
        }

        private void Update()
        {
            if (CL_UIManager.debug == true)
            {
                CL_DebugView.draw.Label2D((Vector3)transform.position, "AI Burrow", 12f, LabelAlignment.Center, Color.red);
                CL_DebugView.draw.WireHexagon(transform.position, Quaternion.LookRotation(transform.up, transform.forward), 1f, Color.red);
            }
        }

        public override void DrawGizmos()
        {
            Drawing.Draw.Label2D(transform.position, "AI Burrow", 12f, LabelAlignment.Center, Color.red);
            // Selected burrows draw fully opaque arrows and hexagon. Unselected ones fade the up
            // arrow and the hexagon to low alpha.
            if (Drawing.GizmoContext.InSelection(this))
            {
                Drawing.Draw.Arrow(transform.position, transform.position + (transform.up), Color.white);
                Drawing.Draw.Arrow(transform.position, transform.position + (transform.forward), Color.grey);
                Drawing.Draw.WireHexagon(transform.position, Quaternion.LookRotation(transform.up, transform.forward), 1f, Color.red);
            }
            else
            {
                Drawing.Draw.Arrow(transform.position, transform.position + (transform.up), new Color(1f, 1f, 1f, 0.3f));
                Drawing.Draw.Arrow(transform.position, transform.position + (transform.forward), Color.grey);
                Drawing.Draw.WireHexagon(transform.position, Quaternion.LookRotation(transform.up, transform.forward), 1f, new Color(1f, 0f, 0f, 0.2f));
            }
        }
    }
}
