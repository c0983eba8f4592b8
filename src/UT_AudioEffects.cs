/*
 * Eases an attached AudioSource's pitch and volume toward target values each unpaused frame, or
 * sets them at once when easing is off. Awake fixes the starting volume that FadeIn later returns
 * to. SetPitch, SetVolume, FadeOut and FadeIn store targets, and Update moves the source toward
 * them.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class UT_AudioEffects : MonoBehaviour
{
	AudioSource aud;

	public bool slowPitch = false;
	public bool lerpVolume = false;

	public float lerpSpeed = 1;
	public float pitchSpeed = 1;
	float targetPitch;
	float targetVolume;

	public bool setStartVolume = false;
	public float startVolume = 0;

    private void Awake()
    {
		aud = GetComponent<AudioSource>();
        
        if (setStartVolume) 
        {
			aud.volume = startVolume;
			targetVolume = startVolume;
		}
        else
        {
			targetVolume = aud.volume;
			startVolume = aud.volume;
			// A source whose volume starts at 0 would make FadeIn fade to silence, so 1 is used as
			// the fade-in level instead.
			if (startVolume == 0) { startVolume = 1; }
		}
    }

	private void Update()
	{
		if (CL_GameManager.gMan.isPaused) { return; }

		if (slowPitch)
		{
			// Each frame closes a Time.deltaTime * pitchSpeed share of the remaining gap, e.g.
			// about 1/60 at 60 fps with pitchSpeed 1. targetPitch starts at 0, so with slowPitch
			// on and no SetPitch call the pitch eases toward 0.
			aud.pitch = Mathf.Lerp(aud.pitch, targetPitch, Time.deltaTime * pitchSpeed);
		}

		if (lerpVolume)
		{
			aud.volume = Mathf.Lerp(aud.volume, targetVolume, lerpSpeed * Time.deltaTime);
		}
	}

	/// <summary>
	/// Sets the pitch to a desired level. Will slow pitch if using slowPitch.
	/// </summary>
	public void SetPitch(float f)
    {
        if (!slowPitch)
        {
			aud.pitch = f;
		}

		targetPitch = f;
    }

	/// <summary>
	/// Sets the volume to a desired level. Will lerp volume if using lerpVolume.
	/// </summary>
	public void SetVolume(float f)
	{
		// Playback is started first if the source is stopped, even when the new volume is 0.
		if(!aud.isPlaying)
        {
			aud.Play();
        }	
		if (!lerpVolume)
		{
			aud.volume = f;
		}
		targetVolume = f;
	}

	public void FadeOut()
    {
		targetVolume = 0;
    }

	public void FadeIn()
	{
		if (aud == null) { return; }
		targetVolume = startVolume;
		if (!aud.isPlaying)
		{
			aud.Play();
		}
		
	}
}
