/*
 * Holds a sprite for callers to fetch through GetCursor.
 */
using UnityEngine;

public class UT_HoverCursor : MonoBehaviour
{
    public Sprite cursor;
    public Sprite GetCursor()
    {
        return cursor;
    }
}
