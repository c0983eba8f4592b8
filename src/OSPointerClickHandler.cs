using UnityEngine.EventSystems;

/// <summary>
/// Receives clicks that the computer's OS_EventSystem raycasts onto its front-most graphic.
/// </summary>
public interface OSPointerClickHandler
{
    public void OSPointerClick(PointerEventData eventData);
}
