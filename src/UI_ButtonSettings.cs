using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_ButtonSettings : MonoBehaviour
{
    private Button button;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(OnButtonPress);
    }

    /// <summary>
    /// After a click, this button remains the EventSystem's selected object.
    /// </summary>
    private void OnButtonPress() {
        button.Select();
    }
}
