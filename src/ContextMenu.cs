/*
 * On a right click, hands this object's option list to whichever ContextMenu_Manager has
 * subscribed to the static OnClick, placing the menu at the OS mouse position with an empty tip.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class ContextMenu : MonoBehaviour, IPointerClickHandler
{
    public List<ContextOption> options;
    [System.Serializable]
    public class ContextOption
    {
        public string text;
        public string data;
        public UnityEvent clickEvent;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            ShowMessage();
        }
    }

    void ShowMessage()
    {
        ContextMenu_Manager.OnClick("", OS_Manager.mouseRealPosition, options);
    }
}
