/*
 * Builds a runtime A* point graph from the children of parentNode. On enable it waits until
 * AstarPath.active exists and collects each child transform. It then adds a new PointGraph with
 * this layer mask and connection distance and scans it. Next it adds a node at each child's
 * position and connects them inside a work item. On disable the graph is removed, and gizmos
 * outline each collected node.
 */
using System.Collections;
using System.Collections.Generic;
using DarkMachine.AI;
using Pathfinding;
using Unity.VisualScripting;
using UnityEngine;

public class AI_NodeGraphCreator : Drawing.MonoBehaviourGizmos
{
    public Transform parentNode;
    public LayerMask layerMask;

    public float maxNodeConnectDistance = 10;
    List<Transform> routingNodes = new List<Transform>();

    public Transform createdNodeParent;
    public PointGraph pointGraph;

    public bool showNodes = true;
    public bool showScanDistance = true;
    public PathfindingTag defaultNodeTag = 0;

    bool hasGenerated = false;


    void Initialize()
    {
    }

    void OnEnable()
    {
        // Starting from an empty list means a disable and re-enable collects the children afresh
        // instead of appending them again.
        StopAllCoroutines();
        routingNodes = new List<Transform>();

        StartCoroutine(WaitForAstar());
    }

    IEnumerator WaitForAstar()
    {
        while (AstarPath.active == null)
        {
            yield return null;
        }


        foreach (Transform child in parentNode)
        {
            routingNodes.Add(child);
        }

        pointGraph = AstarPath.active.data.AddGraph(typeof(PointGraph)) as PointGraph;
        pointGraph.name = "PGraph:" + Time.time.ToString();


        pointGraph.mask = layerMask;
        pointGraph.maxDistance = maxNodeConnectDistance;


        pointGraph.root = transform;
        AstarPath.active.Scan(pointGraph);

        AstarPath.active.AddWorkItem(delegate
        {
            for (int i = 0; i < routingNodes.Count; i++)
            {
                pointGraph.AddNode((Int3)routingNodes[i].position);
            }
            pointGraph.ConnectNodes();
        });


        // Flushing forces the queued work item to run now, so the nodes exist and are connected
        // before Initialize is called.
        AstarPath.active.FlushWorkItems();


        Initialize();
    }


    void OnDisable()
    {


        if (AstarPath.active != null && AstarPath.active.data != null)
        {
            AstarPath.active.data.RemoveGraph(pointGraph);


        }

    }
    void DrawLines()
    {

        foreach (Transform n in routingNodes)
        {


            Drawing.Draw.SphereOutline(n.position, 0.2f, Color.green);
            Drawing.Draw.SphereOutline(n.position, 0.1f, Color.green);

        }
    }


    public override void DrawGizmos()
    {
        DrawLines();

    }
}
