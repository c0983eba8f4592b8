/*
 * Passes EventSystem pointer, selection and submit callbacks to one UnityEvent per kind, so other
 * code can attach listeners at runtime through AddEvent. Awake creates all five events, so
 * listeners can only be added, and callbacks only raised, after it has run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class UI_SelectEventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
{
    internal UnityEvent<BaseEventData> OnSelectEvent;
    internal UnityEvent<BaseEventData> OnDeselectEvent;
    internal UnityEvent<BaseEventData> OnPointerEnterEvent;
    internal UnityEvent<BaseEventData> OnPointerExitEvent;
    internal UnityEvent<BaseEventData> OnSubmitEvent;
    public List<EventTrigger.Entry> triggers;

    /// <summary>
    /// Routes the listener to the event that matches triggerType. Any other trigger type is ignored
    /// without an error.
    /// </summary>
    public void AddEvent(UnityAction<BaseEventData> eventData, EventTriggerType triggerType)
    {
        switch (triggerType)
        {
            case EventTriggerType.PointerEnter:
                OnPointerEnterEvent.AddListener(eventData);
                break;
            case EventTriggerType.PointerExit:
                OnPointerExitEvent.AddListener(eventData);
                break;
            case EventTriggerType.Select:
                OnSelectEvent.AddListener(eventData);
                break;
            case EventTriggerType.Deselect:
                OnDeselectEvent.AddListener(eventData);
                break;
            case EventTriggerType.Submit:
                OnSubmitEvent.AddListener(eventData);
                break;
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        OnSelectEvent.Invoke(eventData);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        OnDeselectEvent.Invoke(eventData);
    }

    /// <summary>
    /// PointerEventData is a BaseEventData, so pointer callbacks use the same event type as the
    /// others.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        OnPointerEnterEvent.Invoke(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnPointerExitEvent.Invoke(eventData);
    }

    public void OnSubmit(BaseEventData eventData)
    {
        OnSubmitEvent.Invoke(eventData);
    }

    /// <summary>
    /// Awake runs before Start, so listeners added from the Start methods of objects loaded with
    /// this one find the events already created.
    /// </summary>
    void Awake()
    {
        OnSelectEvent = new UnityEvent<BaseEventData>();
        OnDeselectEvent = new UnityEvent<BaseEventData>();
        OnPointerEnterEvent = new UnityEvent<BaseEventData>();
        OnPointerExitEvent = new UnityEvent<BaseEventData>();
        OnSubmitEvent = new UnityEvent<BaseEventData>();
    }
}
