/*
 * Tests whether a screen position is over UI by raycasting through the current EventSystem. The
 * pointer-data UIRaycast returns the first hit in the sorted results, and PointerIsOverUI checks
 * that hit's layer. The tag overload instead walks all hits and returns the first object that has
 * both the tag and the layer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public static class RaycastUtilities
{
    
    public static bool PointerIsOverUI(Vector2 screenPos, string layerName = "UI")
    {
        var result = UIRaycast(ScreenPosToPointerData(screenPos));
        // Only the first hit is tested, so if that hit is on another layer the result is false,
        // even when UI lies beneath it.
        return result != null && result.layer == LayerMask.NameToLayer(layerName);
    }
    public static bool PointerIsOverUI(Vector2 screenPos, string tag,  string layerName = "UI")
    {
        // This overload skips hits that lack the tag or the layer, so it returns true when any hit
        // matches both.
        var result = UIRaycast(screenPos, tag, layerName);
        return result != null && result.layer == LayerMask.NameToLayer(layerName); 
    }

    public static GameObject UIRaycast(PointerEventData pointerData) {
        var raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, raycastResults);
        if (raycastResults.Count >= 1) {
            return raycastResults[0].gameObject;
        }
        return null;
    }

    public static GameObject UIRaycast(Vector2 screenPos)
    {
        return UIRaycast(ScreenPosToPointerData(screenPos));
    }

    public static GameObject UIRaycast(Vector2 screenPos, string tag, string layerName)
    {
        var pointerData = ScreenPosToPointerData(screenPos);
        var raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, raycastResults);
        
        // Consumes the list from the front until a hit matches both tag and layer; when none
        // remain, it returns null.
        while(raycastResults.Count > 0) {
            if (raycastResults[0].gameObject.tag == tag)
            {
                if (raycastResults[0].gameObject.layer == LayerMask.NameToLayer(layerName))
                {
                    return raycastResults[0].gameObject;
                }
            }
            raycastResults.RemoveAt(0);
        }

        return null;
  

    }

    /// <summary>
    /// Only position is filled in; the other pointer fields keep their defaults.
    /// </summary>
    private static PointerEventData ScreenPosToPointerData(Vector2 screenPos)
    {
        return new PointerEventData(EventSystem.current)
        {
            position = screenPos,
        };
    }
}
