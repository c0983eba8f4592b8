/*
 * Turns a pointer transform into UI clicks: each frame it builds pointer data from the transform's
 * position, and on a left or right mouse press it raycasts the canvas and forwards the click to an
 * OSPointerClickHandler on the first hit only.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class OS_PointerEvent {
    public Vector3 position;
    public Vector3 lastPosition;
    public Vector3 delta;
    public int button;

}
public class OS_EventSystem : MonoBehaviour
{
    public Transform pointer;
    public PointerEventData pointerData;
    public LayerMask layerMask;
    GraphicRaycaster m_Raycaster;
    EventSystem m_EventSystem;
    Vector2 lastPointerPosition;

    // Start is called before the first frame update
    void Start()
    {
        m_Raycaster = GetComponent<GraphicRaycaster>();
        m_EventSystem = GetComponent<EventSystem>();
    }

    // Update is called once per frame
    void Update()
    {
        PointerHandler();
    }

    void PointerHandler()
    {
        pointerData = new PointerEventData(m_EventSystem);
        pointerData.position = pointer.position;
        // Delta is last minus current, opposite the movement: moving from x 10 to x 15 gives delta
        // x -5.
        pointerData.delta = lastPointerPosition - pointerData.position;
        lastPointerPosition = pointer.position;

        if (Input.GetMouseButtonDown(0))
        {
            pointerData.button = PointerEventData.InputButton.Left;
            OnOSClick(pointerData);
        }
        // Separate ifs, so pressing both buttons in one frame sends two clicks.
        if (Input.GetMouseButtonDown(1))
        {
            pointerData.button = PointerEventData.InputButton.Right;
            OnOSClick(pointerData);
        }
    }

    void OnOSClick(PointerEventData pointerEvent)
    {
        List<RaycastResult> results = new List<RaycastResult>();
        m_Raycaster.Raycast(pointerData, results);

        if (results.Count > 0)
        {
            // Only the first result is checked; if it has no OSPointerClickHandler, objects behind
            // it get nothing.
            var resultObject = results[0].gameObject.GetComponent<OSPointerClickHandler>();

            if (resultObject != null)
            {
                resultObject.OSPointerClick(pointerEvent);
            }
        }

        foreach (RaycastResult result in results)
        {
            Debug.Log("Hit " + result.gameObject.name);
        }
    }
}
