/*
 * Plays a named sound through the OS sound player each time the Button on the same object is
 * clicked; objects without a Button skip the hookup.
 */
using UnityEngine;
using UnityEngine.UI;

public class OS_ButtonAudio : MonoBehaviour
{
    private Button button;

    public string pressAudio = "os:app-button";

    void Awake()
    {
        button = GetComponent<Button>();

        if(button == null)
        {
            return;
        }

        button.onClick.AddListener(() => PressButton());
    }

    public void PressButton()
    {
        OS_Manager.soundPlayer.PlaySound(pressAudio);
    }
}
