/*
 * Every frame, lays the children out in a row along localArrayDirection, spaced by offset and
 * centered on this object.
 */
using Drawing;
using UnityEngine;

public class UT_ChildArray : MonoBehaviourGizmos
{
    public Vector3 localArrayDirection;
    public float offset = 1;
    public bool centered = true;
    
    void Update()
    {
        if (transform.childCount == 0)
            return;
        float half = transform.childCount / 2f;

        for (int i = 0; i < transform.childCount; i++)
        {
            float count = i + 0.5f;

            // Child i is placed at (i + 0.5 - childCount / 2) * offset along the direction. With 3
            // children and offset 1, the positions are -1, 0 and 1 times the direction.
            transform.GetChild(i).localPosition = (localArrayDirection * count * offset) - (localArrayDirection * half * offset);
        }
    }

    public override void DrawGizmos()
    {
        // The arrow starts at the object when centered; otherwise it also extends back by one
        // direction length.
        if (centered)
        {
            Draw.Arrow(transform.position, transform.position + transform.TransformDirection(localArrayDirection));
        }
        else
        {
            Draw.Arrow(transform.position - transform.TransformDirection(localArrayDirection), transform.position + transform.TransformDirection(localArrayDirection));
            
        }
    }
}
