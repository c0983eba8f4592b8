/*
 * Tints a UI graphic to follow the focus state of another Selectable. Start finds or adds a
 * UI_SelectEventTrigger on that Selectable and registers handlers: select, submit and pointer
 * enter apply selectedColor, while deselect and pointer exit apply normalColor, each keeping the
 * graphic's current alpha. When useDisableColor is set, Update swaps to disabledColor once the
 * Selectable stops being interactable and back to normalColor when it recovers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UI_CopySelectedColor : MonoBehaviour
{
    public Selectable selectable; 
    MaskableGraphic thisGraphic;

    public Color selectedColor; 
    public Color normalColor;

    public bool useDisableColor;
    public Color disabledColor;
    bool isDisabled;

    UI_SelectEventTrigger selectableEvents;

	private void Start()
	{
        thisGraphic = GetComponent<MaskableGraphic>();
        selectableEvents = selectable.GetComponent<UI_SelectEventTrigger>();

        // An existing trigger is reused, so several tinted graphics pointing at one Selectable
        // register on the same component.
        if (selectableEvents == null)
		{
            selectableEvents = selectable.gameObject.AddComponent<UI_SelectEventTrigger>();
		}
        void GenerateEvent(UnityAction<BaseEventData> actionEvent, EventTriggerType triggerType)
        {
            selectableEvents.AddEvent(actionEvent, triggerType);
        }
        GenerateEvent(OnSelect, EventTriggerType.Select);
        GenerateEvent(OnSubmit, EventTriggerType.Submit);
        GenerateEvent(OnDeselect, EventTriggerType.Deselect);
        GenerateEvent(OnSelect, EventTriggerType.PointerEnter);
        GenerateEvent(OnDeselect, EventTriggerType.PointerExit);
    }

    private void Update()
	{
		if (useDisableColor)
		{
			// isDisabled makes the color change only on the transition, so the tints set by the
			// handlers are not overwritten every frame.
			if (isDisabled == false && selectable.interactable == false)
			{
                thisGraphic.color = disabledColor;
                isDisabled = true;
			}
			else if (isDisabled == true && selectable.interactable == true)
			{
                isDisabled = false;
                thisGraphic.color = normalColor;
            }
		}
	}

	private void OnSelect(BaseEventData arg0)
	{
		// Returning while non-interactable keeps the disabled color from being replaced by hover
		// or focus tints.
		if (selectable.interactable == false) { return; }
        Color temp = selectedColor;
        // Only RGB comes from selectedColor; the alpha stays as it is, so any alpha set on the
        // graphic elsewhere is kept.
        temp.a = thisGraphic.color.a;
        thisGraphic.color = temp;
    }

	private void OnDeselect(BaseEventData arg0)
	{
        if (selectable.interactable == false) { return; }
        Color temp = normalColor;
        temp.a = thisGraphic.color.a;
        thisGraphic.color = temp;
    }

	private void OnSubmit(BaseEventData arg0)
	{
        if (selectable.interactable == false) { return; }
        Color temp = selectedColor;
        temp.a = thisGraphic.color.a;
        thisGraphic.color = temp;
    }
}
