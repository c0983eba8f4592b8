/*
 * Tags a pathfinding node link with a NodeType and draws editor gizmos for it. The gizmos are a
 * label at this node, a dashed line to the link's end plus two more offset along each end's right
 * axis, and up/forward arrows and a hexagon at both ends. The NodeLink2 on the same object is
 * cached in Start, and DrawGizmos fetches it again when the cache is empty, so gizmos still work
 * before Start has run, such as in edit mode.
 */
using UnityEngine;
using Pathfinding;

public class AI_ControlNode : Drawing.MonoBehaviourGizmos
{

    public enum NodeType { normal, farLeap, shortLeap, burrow };
    public NodeType aiNodeType = NodeType.normal;

    private NodeLink2 link;

    // Start is called before the first frame update
    void Start()
    {
        link = GetComponent<NodeLink2>();
    }

    /// <summary>
    /// Returns the cached link, which stays null until Start or DrawGizmos has filled it.
    /// </summary>
    public NodeLink2 GetLinkNode()
    {
        return (NodeLink2)link;
    }

    public Transform GetEndNode()
    {
        return link.end;
    }


    public override void DrawGizmos()
    {
        if (link == null)
            link = GetComponent<NodeLink2>();

        Color nodeColor = Color.green;
        string nodeText = "AI " + aiNodeType.ToString();

        // Only shortLeap gets its own colour, a half-transparent cyan; every other type draws in
        // green.
        if (aiNodeType == NodeType.shortLeap)
            nodeColor = new Color(0f, 1f, 1f, 0.5f);

        // Multiplying by a colour with alpha 0.1 keeps the RGB and scales alpha to a tenth, so
        // green becomes (0, 1, 0, 0.1).
        Drawing.Draw.Label2D(new Unity.Mathematics.float3(transform.position), nodeText, 12, Drawing.LabelAlignment.Center, nodeColor * new Color(1f, 1f, 1f, 0.1f));

        if (link != null)
        {
            Drawing.Draw.DashedLine(new Unity.Mathematics.float3(transform.position), new Unity.Mathematics.float3(link.end.position), 0.5f, 0.5f, nodeColor * new Color(1f, 1f, 1f, 0.5f));
            // The side lines join points one unit to the right of each end, and the next line does
            // the same one unit to the left, giving three parallel dashes.
            Drawing.Draw.DashedLine(new Unity.Mathematics.float3(transform.position + transform.right), new Unity.Mathematics.float3(link.end.position + link.end.right), 0.5f, 0.5f, nodeColor * new Color(1f, 1f, 1f, 0.25f));
            Drawing.Draw.DashedLine(new Unity.Mathematics.float3(transform.position - transform.right), new Unity.Mathematics.float3(link.end.position - link.end.right), 0.5f, 0.5f, nodeColor * new Color(1f, 1f, 1f, 0.25f));
            Drawing.Draw.Arrow(new Unity.Mathematics.float3(transform.position), new Unity.Mathematics.float3(transform.position + transform.up), Color.white);
            Drawing.Draw.Arrow(new Unity.Mathematics.float3(transform.position), new Unity.Mathematics.float3(transform.position + transform.forward), Color.blue);
            Drawing.Draw.WireHexagon(new Unity.Mathematics.float3(transform.position), Quaternion.LookRotation(transform.up, transform.forward), 1f, nodeColor);

            Drawing.Draw.Arrow(new Unity.Mathematics.float3(link.end.position), new Unity.Mathematics.float3(link.end.position + link.end.up), Color.white);
            Drawing.Draw.WireHexagon(new Unity.Mathematics.float3(link.end.position), Quaternion.LookRotation(link.end.up, link.end.forward), 1f, nodeColor);
            Drawing.Draw.Arrow(new Unity.Mathematics.float3(link.end.position), new Unity.Mathematics.float3(link.end.position + link.end.forward), new Color(0f, 1f, 1f, 0.3f));

        }




    }
}
