/*
 * Types text through a Febucci typewriter and plays typeSound for each visible character. ShowText
 * sets a typing flag. Once the typewriter stops showing text, Update starts a 3-second wait, after
 * which the text disappears.
 */
using Febucci.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UT_TextScrawl : MonoBehaviour
{
    public Febucci.UI.Core.TypewriterCore typewriter;
    public AudioClip typeSound;
    AudioSource aud;

    private bool typing;

    // Start is called before the first frame update
    void Start()
    {
        aud = GetComponent<AudioSource>();
        typewriter = GetComponent<Febucci.UI.Core.TypewriterCore>();
        // Each visible character restarts the clip from the beginning.
        typewriter.onCharacterVisible.AddListener(PlayTypeSound);
        if (typewriter != null)
        {
            typewriter.ShowText("");
        }
        
    }

    private void OnEnable()
    {
        if (typewriter != null)
        {
            typewriter.ShowText("");
        }
    }

    public void ShowText(string s)
    {
        // `this == null` uses Unity's null check, which is true for a destroyed component.
        if (gameObject == null || this == null || s == null)
        {
            return;
        }

        s = UI_TextHints.GetHintText(s);
        if (typewriter != null)
        {
            typewriter.StopDisappearingText();
            typewriter.ShowText(s);
        }
        typing = true;
        // Cancels any pending DisappearWait so that a wait from an earlier call doesn't hide the
        // new text early.
        StopAllCoroutines();
    }

    public void HideText()
    {
        typewriter.StartDisappearingText();
    }

    // Update is called once per frame
    void Update()
    {
        if (!typewriter.isShowingText && typing)
        {
            typing = false;
            StartCoroutine(DisappearWait());
        }
    }

    IEnumerator DisappearWait()
    {
        yield return new WaitForSeconds(3);
        typewriter.StartDisappearingText();
    }

    public void PlayTypeSound(char c)
    {
        if (aud == null || typeSound == null)
        {
            return;
        }
        aud.clip = typeSound;
        aud.Play();
    }
}
