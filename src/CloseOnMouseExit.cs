/*
 * Hides the object once the pointer leaves it, also destroying it when destroy is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CloseOnMouseExit : MonoBehaviour, IPointerExitHandler
{
    public bool destroy;

    public void OnPointerExit(PointerEventData eventData)
    {
        Debug.Log(eventData);
        if (destroy)
        {
            Destroy(gameObject);
        }
        gameObject.SetActive(false);
    }
}
