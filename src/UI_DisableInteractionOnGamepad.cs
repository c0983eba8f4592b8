/*
 * Every frame, makes the sibling CanvasGroup non-interactable while InputManager reports a
 * gamepad, and interactable otherwise.
 */
using UnityEngine;

public class UI_DisableInteractionOnGamepad : MonoBehaviour
{
    CanvasGroup group;

    private void Start()
    {
        group = GetComponent<CanvasGroup>();
    }

    private void Update()
    {
        group.interactable = !InputManager.IsGamepad();
    }
}
