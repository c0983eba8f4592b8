/*
 * Lets an InputField be edited in place: SetEditable copies the shown text in, enables and focuses
 * the field, and UpdateText ends editing, locks it again and passes the new text to updateEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Changeable_Text : MonoBehaviour
{

    public float dClickTime = 0.5f;
    public bool canDoubleClick = false;
    private float cTime;
    private InputField inputField;

    public UnityEvent<string> updateEvent;

    // Start is called before the first frame update
    void Start()
    {
        // Start must run before SetEditable or UpdateText, which use this field.
        inputField = GetComponent<InputField>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void UpdateText()
    {
        inputField.DeactivateInputField();
        inputField.interactable = false;
        updateEvent.Invoke(inputField.text);
    }

    public void SetEditable()
    {
        inputField.text = inputField.textComponent.text;
        inputField.interactable = true;
        inputField.ActivateInputField();
    }

    public void TypeSound()
    {
        OS_Manager.soundPlayer.PlaySound("tap");
    }
}
