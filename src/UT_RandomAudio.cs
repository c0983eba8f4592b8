/*
 * Plays a randomly chosen clip from clips on an AudioSource, with optional random pitch. The
 * source falls back to this object's own AudioSource, and playOnStart plays a clip during Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class UT_RandomAudio : MonoBehaviour
{
    public AudioSource aud;
    public List<AudioClip> clips = new List<AudioClip>();
    public float pitchModulation;
    public bool playOnStart;

    private void Awake()
    {
        if (aud == null)
        {
            aud = GetComponent<AudioSource>();
        }
        if (playOnStart)
        {
            Play();
        }
    }

    public void Play()
    {
        // The int Random.Range excludes its upper bound, so any index from 0 to Count-1 can be
        // picked. An empty list makes this index throw.
        aud.clip = clips[Random.Range(0, clips.Count)];
        if (pitchModulation > 0)
        {
            // For example, pitchModulation 0.1 gives a pitch between 0.9 and 1.1. At zero or
            // below, the previous pitch is kept.
            aud.pitch = 1 + Random.Range(-pitchModulation, pitchModulation);
        }
        
        aud.Play();
    }
}
