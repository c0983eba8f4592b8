/*
 * Plays an AudioSource from either one fixed clip or a track drawn from a radio station, and fires
 * UnityEvents when switched on or off. Toggle uses whether the source is currently playing to
 * choose between Stop and Play.
 */
using UnityEngine;
using MEC;
using UnityEngine.Events;

public class ENV_Radio : MonoBehaviour
{
    public bool playOnStart = true;

    public bool useRadioStation;
    public AudioClip radioClip;
    public ENV_RadioStation radioStation;

    public bool randomTrackEachPlay;
    public UnityEvent toggleOnEvent;
    public UnityEvent toggleOffEvent;
    public UnityEvent toggleEvent;

    public AudioSource aud;

    private ENV_RadioStation.RadioTrack currentTrack;

    void Start()
    {
        if (playOnStart)
        {
            Play();
        }
    }

    public void Play()
    {
        if (useRadioStation)
        {
            // The chosen track is kept between plays, so a station radio repeats it unless no
            // track has been picked yet or randomTrackEachPlay is set.
            if (currentTrack == null || randomTrackEachPlay)
            {
                currentTrack = radioStation.GetRandomTrack();
            }

            aud.clip = currentTrack.trackClip;
        }
        else
        {
            aud.clip = radioClip;
        }

        aud.Play();
        toggleOnEvent.Invoke();
    }

    public void Stop()
    {
        aud.Stop();
        toggleOffEvent.Invoke();
    }

    public void Toggle()
    {
        toggleEvent.Invoke();
        if (aud.isPlaying)
        {
            Stop();
        }
        else
        {
            Play();
        }
    }
}
