/*
 * Moves a body around a closed loop of node transforms at constant forward speed. It turns
 * gradually toward the current node with a slight up-down weave, advances once within 3 units, and
 * wraps to the first node after the last. A console command puts it back at node 0, heading for
 * node 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class DEN_Face : Denizen {
    
    public class BodySegment {
        public int id;
        public GameObject segmentObject;
        public Transform position;
    }
    
    public GameObject bodyPrefab;
    public List<Transform> nodes;
    
    //Movement
    public float speed = 1f;
    public float turnSpeed = 1f;

    private int currentNode;
    
    public List<BodySegment> bodySegments;

    public override void Start() {
        base.Start();
        
        CommandConsole.AddCommand("resetface", this.ResetFace, true);
    }

    private void Update() {
        transform.position += transform.forward * speed * Time.deltaTime;
        
        // The sine term adds up to ±0.15 of vertical offset to the unit direction, repeating about
        // every 6.3 seconds.
        Quaternion targetRotation = Quaternion.LookRotation(((nodes[currentNode].position - transform.position).normalized) + Vector3.up * (Mathf.Sin(Time.time * 1f) * 0.15f));
        transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * turnSpeed);

        if (Vector3.Distance(transform.position, nodes[currentNode].position) < 3f) {
            currentNode += 1;
            if (currentNode >= nodes.Count) currentNode = 0;
        }
    }

    /// <summary>
    /// The last arrow runs from the final node back to the first, showing the closed loop.
    /// </summary>
    public override void DrawGizmos() {
        for (int i = 0; i < nodes.Count; i++) {
            int next = i + 1;
            if (i + 1 >= nodes.Count) next = 0;
            Drawing.Draw.Arrow(nodes[i].position, nodes[next].position, Color.red);
        }
    }

    public void ResetFace(string[] args) {
        transform.position = nodes[0].position;
        transform.rotation = nodes[0].rotation;
        currentNode = 1;
    }

    private void UpdateSegments() {
        
        
    }
}
