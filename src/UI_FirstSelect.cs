/*
 * Gives keyboard or gamepad navigation a starting point: when navigate-down input arrives and
 * nothing usable is selected, this button takes the selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_FirstSelect : MonoBehaviour
{	
	Button button;
	public bool gamepadOnly;

	private void OnEnable()
	{
		button = GetComponent<Button>();
		if (gamepadOnly)
			if (!InputManager.IsGamepad()) return;
	}

	// Update is called once per frame
	void Update()
    {
		if(button.IsInteractable() == false)
		{
			return;
		}
		if (gamepadOnly)
			if (!InputManager.IsGamepad()) return;
		if (InputManager.GetVector("Navigate").Down)
		{
			if(EventSystem.current.currentSelectedGameObject == null)
			{
				button.Select();
			}
			else if(EventSystem.current.currentSelectedGameObject.activeInHierarchy == false || EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().IsInteractable() == false)
			{
				button.Select();
			}
		}

    }
}
