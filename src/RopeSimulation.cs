/*
 * Simulates a rope as a chain of points. SimulateRope applies gravity to every point except the
 * first, then repeatedly pulls neighbours back toward segmentLength while pinning the first point
 * to startPosition. Finally it rebuilds each velocity from how far the point actually moved. Call
 * it once per frame; GetRopeSegments exposes the live list for drawing.
 */
using System.Collections.Generic;
using UnityEngine;

public class RopeSimulation
{
    private List<RopeSegment> ropeSegments;
    private int segmentCount;
    private float segmentLength;
    private float ropeStiffness;
    private Vector3 gravity;

    public RopeSimulation(int segmentCount, float segmentLength, float ropeStiffness, Vector3 gravity)
    {
        this.segmentCount = segmentCount;
        this.segmentLength = segmentLength;
        this.ropeStiffness = ropeStiffness;
        this.gravity = gravity;

        ropeSegments = new List<RopeSegment>();
        for (int i = 0; i < segmentCount; i++)
        {
            ropeSegments.Add(new RopeSegment(Vector3.zero));
        }
    }

    public void SimulateRope(Vector3 startPosition)
    {
        // Apply forces to each rope segment

        Vector3[] previousPositions = new Vector3[ropeSegments.Count];
        // Index 0 is skipped because ApplyConstraints pins it.
        for (int i = 1; i < ropeSegments.Count; i++)
        {
            RopeSegment segment = ropeSegments[i];
            previousPositions[i] = segment.Position;
            Vector3 velocity = segment.Velocity + gravity * Time.deltaTime;
            segment.Velocity = velocity;
            segment.Position += velocity * Time.deltaTime;
        }

        // Each pass only adjusts neighbouring pairs, so repeated passes are needed for a
        // correction to reach the far end of the chain.
        for (int i = 0; i < 50; i++)
        {
            ApplyConstraints(startPosition);
        }

        // Skipped on a zero deltaTime to avoid dividing by zero.
        if (Time.deltaTime > 0f)
        {
            for (int i = 1; i < ropeSegments.Count; i++)
            {
                ropeSegments[i].Velocity = (ropeSegments[i].Position - previousPositions[i]) / Time.deltaTime;
            }
        }
    }

    private void ApplyConstraints(Vector3 startPosition)
    {
        ropeSegments[0].Position = startPosition;

        for (int i = 0; i < ropeSegments.Count - 1; i++)
        {
            RopeSegment segment1 = ropeSegments[i];
            RopeSegment segment2 = ropeSegments[i + 1];
            float distance = (segment1.Position - segment2.Position).magnitude;
            float stretch = Mathf.Abs(distance - segmentLength);
            Vector3 tempP = (segment1.Position - segment2.Position).normalized * stretch;

            // The stiffness splits each correction. With length 1, distance 1.5 and stiffness 0.3,
            // the stretch of 0.5 moves the second point 0.35 and the first 0.15 toward each other;
            // the else branch pushes them apart in the same proportion.
            if (distance > segmentLength)
            {
                segment2.Position += tempP * (1 - ropeStiffness);
                segment1.Position -= tempP * ropeStiffness;
            }
            else
            {
                segment2.Position -= tempP * (1 - ropeStiffness);
                segment1.Position += tempP * ropeStiffness;
            }

            ropeSegments[i] = segment1;
            ropeSegments[i + 1] = segment2;
            // Each point records the next point's corrected position; the last point's value is
            // never set here.
            segment1.TargetPosition = segment2.Position;
        }
    }

    public List<RopeSegment> GetRopeSegments()
    {
        return ropeSegments;
    }
}
public class RopeSegment
{
    public Vector3 Position;
    public Vector3 TargetPosition;
    public Vector3 Velocity;

    public RopeSegment(Vector3 initialPosition)
    {
        Position = initialPosition;
        TargetPosition = initialPosition;
        Velocity = Vector3.zero;
    }
}
