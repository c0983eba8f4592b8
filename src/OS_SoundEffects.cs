/*
 * Plays music clips through one AudioSource. While enabled, PlayMusic is subscribed to the static
 * PlayMusicTrack action, so invoking it reaches every enabled instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OS_SoundEffects : MonoBehaviour
{
    public enum SoundType { click, tap, dragStart, dragEnd, error, open };

    public List<AudioClip> clickSounds;
    public List<AudioClip> dragStartSounds;
    public List<AudioClip> dragEndSounds;
    public List<AudioClip> tapSounds;
    public List<AudioClip> errorSounds;
    public List<AudioClip> openSounds;

    public AudioSource aud;

    public static Action<SoundType> PlaySystemSound;
    public static Action<AudioClip> PlayMusicTrack;

    private void OnEnable()
    {
        PlayMusicTrack += PlayMusic;
    }

    private void OnDisable()
    {
        PlayMusicTrack -= PlayMusic;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Replaces any inspector-assigned source with this object's AudioSource.
        aud = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void PlayMusic(AudioClip clip)
    {
        aud.clip = clip;
        aud.Play();
    }
}
