using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Mathematics;
using Unity.VisualScripting;
using UnityEngine.Audio;

/// <summary>
/// This script is used on any object that needs to be able to play a lot of different audio clips.
/// It has functions that make playing common audio clips very easy.
/// </summary>
public class UT_AudioClipHandler : MonoBehaviour
{
	AudioSource aud;
	public List<AudioGroup> groups;
	public float globalVolume = 1;

	// Dictionary of audio groups.
	Dictionary<string, AudioGroup> groupDictionary;


	/// <summary>
	/// Guards against running twice: a second pass would re-add the same group names, and
	/// Dictionary.Add throws on duplicate keys.
	/// </summary>
	bool initialized = false;

	/// <summary>
	/// Initializes the AudioClipHandler.
	/// </summary>
	public void Initialize()
	{
		if (!initialized)
		{
			groupDictionary = new Dictionary<string, AudioGroup>();

			//Add every Audio Group to the Audio Handler Dictionary.
			foreach (AudioGroup set in groups)
			{
				// Group names must be unique within this handler, or Add throws and the groups
				// after it are never registered.
				groupDictionary.Add(set.name, set);
				// Each group is handed this handler so that its sets take this object's transform
				// as their fallback play position.
				set.Initialize(this);
			}

			//Get required components.
			aud = GetComponent<AudioSource>();

			initialized = true;
		}
	}

	/// <summary>
	/// Until Initialize has run, groupDictionary is null, so HasSound returns false and PlaySound
	/// and FadeSound do nothing.
	/// </summary>
	private void Start()
	{
		Initialize();
	}

	/// <summary>
	/// Gets an Audio Group from string input.
	/// </summary>
	public AudioGroup GetGroup(string s)
	{
		// Returns null both before initialization and for an unknown group name.
		if (groupDictionary == null) { return null; }
		if (!groupDictionary.ContainsKey(s)) { return null; }
		return groupDictionary[s];
	}

	/// <summary>
	/// Stops the audio source
	/// </summary>
	public void StopSound()
	{
		aud.Stop();
	}

	/// <summary>
	/// Stops the audio from Audio Group and Clip name combo bassed on string.
	/// </summary>
	public void StopSound(string sound)
	{
		// This overload does not call HasSound, so the string must contain ':' and name an
		// existing group and set.
		string[] splitSound = sound.Split(':');

		GetGroup(splitSound[0]).StopAudioSet(splitSound[1]);
	}

	/// <summary>
	/// Plays the clip of a group and clip name combo based on string.
	/// </summary>
	/// <param name="sound">String for Audio Clip in format of "group:clip".</param>
	public void PlaySound(string sound)
	{
		// HasSound already covers an uninitialized handler, a missing ':' and an unknown group or
		// set, so an invalid string is ignored silently.
		if (!HasSound(sound)) { return; }
		if (!sound.Contains(':')) { return; }
		// Only the first two parts are used, so "a:b:c" plays set "b" of group "a".
		string[] splitSound = sound.Split(':');

		//Play Audio Clip from Audio Group
		if (groupDictionary.ContainsKey(splitSound[0]))
		{
			// The group always plays the set with a global volume of 1.
			GetGroup(splitSound[0]).PlayAudioSet(splitSound[1]);
		}
	}
	/// <summary>
	/// Plays the clip of a group and clip name combo based on string. Used for spatialBlend sounds that can be balanced using pos.
	/// </summary>
	/// <param name="sound">String for Audio Clip in format of "group:clip".</param>
	public void PlaySound(string sound, Vector3 pos)
	{
		if (!HasSound(sound)) { return; }
		string[] splitSound = sound.Split(':');

		//Play Audio Clip from Audio Group
		GetGroup(splitSound[0]).PlayAudioSetAtPoint(splitSound[1], pos);
	}

	/// <summary>
	/// Fades the sound, using the target and fade speed.
	/// </summary>
	/// <param name="sound">String for Audio Clip in format of "group:clip".</param>
	/// <param name="volume">The target volume to fade the sound to.</param>
	/// <param name="delta">How fast the sound is going to fade to its target volume.</param>
	/// <param name="autoStop">If the sound is going to automatically stop if its to out or start playing if its ready to play again.</param>
	public void FadeSound(string sound, float volume, float delta, bool autoStop = true)
	{
		if (!HasSound(sound)) { return; }
		string[] splitSound = sound.Split(':');
		// Fading needs the set to have its own AudioSource; without one the set logs an error and
		// returns.
		GetGroup(splitSound[0]).GetSet(splitSound[1]).FadeSound(volume, delta, autoStop);
	}

	public void FadeIn(string sound, float delta, bool autoStop = true)
	{
		if (!HasSound(sound)) { return; }
		string[] splitSound = sound.Split(':');
		GetGroup(splitSound[0]).GetSet(splitSound[1]).FadeIn(delta, autoStop);
	}

	/// <summary>
	/// Returns true if the sound string is a sound that actually exists.
	/// </summary>
	/// <param name="sound">String for Audio Clip in format of "group:clip".</param>
	public bool HasSound(string sound)
    {
		if (groupDictionary == null) { return false; }
		if (!sound.Contains(':')) { return false; }
		string[] splitSound = sound.Split(':');
		if (GetGroup(splitSound[0]) == null) { return false; }
		// A string is valid only when both the group and the set inside it resolve.
		if (GetGroup(splitSound[0]).GetSet(splitSound[1]) == null) { return false; }
		return true;
    }

	/// <summary>
	/// The serialized audio group object used by the AudioClipHandler script.
	/// [System.Serializable]
	/// </summary>
	[System.Serializable]
	public class AudioGroup
	{
		public string name;
		public List<AudioSet> audioSets;

		Dictionary<string, AudioSet> audioDictionary;
		UT_AudioClipHandler handler;

		/// <summary>
		/// To be called on Start. Initializes the Audio Clip Sets.
		/// </summary>
		/// <param name="h">AudioClipHandler.</param>
		public void Initialize(UT_AudioClipHandler h)
		{
			audioDictionary = new Dictionary<string, AudioSet>();
			handler = h;

			//Add every audio set to the dictionary, and if objects exist where audio will play, assign.
			foreach (AudioSet set in audioSets)
			{
				// Set names must be unique within a group, or Add throws.
				audioDictionary.Add(set.name, set);
				// Every set shares the handler's transform, so sets without their own source play
				// from the handler's current position.
				set.transform = handler.transform;
			}
		}

		/// <summary>
		/// Plays the Audio Clip Set.
		/// </summary>
		/// <param name="n">Name of the Audio Clip Set.</param>
		public void PlayAudioSet(string n)
		{
			//Catch for bad initializations.
			if (audioDictionary == null)
			{
				Initialize(handler);
			}

			//Log errors about missing audio clip sets.
			if (!audioDictionary.ContainsKey(n))
			{
				Debug.LogWarning("Missing Audio Clip Set " + n);
				return;
			}

			//Play audio clip set.
			audioDictionary[n].Play(1);
		}

		public void StopAudioSet(string n)
		{
			//Catch for bad initializations.
			if (audioDictionary == null)
			{
				Initialize(handler);
			}

			//Log errors about missing audio clip sets.
			if (!audioDictionary.ContainsKey(n))
			{
				Debug.LogWarning("Missing Audio Clip Set " + n);
				return;
			}

			//Stop audio clip set.
			audioDictionary[n].StopSound();
		}


		/// <summary>
		/// Plays the Audio Clip Set at a point in world space.
		/// </summary>
		/// <param name="n">Name of the Audio Clip Set.</param>
		public void PlayAudioSetAtPoint(string n, Vector3 pos)
		{
			//Catch for bad initializations.
			if (audioDictionary == null)
			{
				Initialize(handler);
			}

			// There is no ContainsKey check here, so an unknown set name throws
			// KeyNotFoundException.
			audioDictionary[n].PlayAtPoint(1, pos);
		}

		/// <summary>
		/// Gets the audio clip set from audio clip name.
		/// </summary>
		/// <param name="n">Name of the Audio Clip Set.</param>
		public AudioSet GetSet(string n)
		{
			if (!audioDictionary.ContainsKey(n)) { return null; }
			return audioDictionary[n];
		}
	}

	/// <summary>
	/// The AudioSet object for the Clip and its properties.
	/// [System.Serializable]
	/// </summary>
	[System.Serializable]
	public class AudioSet
	{
		public string name;
		public AudioOrdering orderStyle;
		/// <summary>
		/// The counter is moved before it is read. With 3 clips, sequential gives indexes 1, 2, 0,
		/// 1 and reverse gives 2, 1, 0, 2.
		/// </summary>
		int sequenceCounter = 0;
		public List<AudioClip> clips;
		[Range(0, 2.0f)] public float minVolume = 1;
		[Range(0, 2.0f)] public float maxVolume = 1;
		[Range(0, 2.0f)] public float minPitch = 1;
		[Range(0, 2.0f)] public float maxPitch = 1;
		[Range(0, 1.0f)] public float spatialBlend = 1;
		[Range(0, 1.0f)] public float reverbZoneMix = 1;
		public bool loop;
		public bool preventInterrupt;
		public enum AudioOrdering { random, sequential, reverse }
		public AudioSource aud;

		[HideInInspector] public Transform transform;
		public bool useSubtitles;

		public bool useCustomMixerGroup;
		public AudioMixerGroup customMixerGroup;
		/// <summary>
		/// Gets the selected audio clip.
		/// </summary>
		public AudioClip GetClip()
		{
			//Get audio clip based on ordering style.
			if (orderStyle == AudioOrdering.random)
			{
				// The integer Range excludes its maximum, so r is between 0 and Count - 1. An
				// empty clip list throws here.
				int r = UnityEngine.Random.Range(0, clips.Count);
				return clips[r];
			}
			else if (orderStyle == AudioOrdering.sequential)
			{
				sequenceCounter += 1;
				if (sequenceCounter >= clips.Count) { sequenceCounter = 0; }
				return clips[sequenceCounter];
			}
			else if (orderStyle == AudioOrdering.reverse)
			{
				sequenceCounter -= 1;
				if (sequenceCounter < 0) { sequenceCounter = clips.Count - 1; }
				return clips[sequenceCounter];
			}

			//Backup: Return first clip.
			return clips[0];
		}

		/// <summary>
		/// Gets the selected audio clip pitch.
		/// </summary>
		public float GetPitch()
		{
			// The float Range includes both ends, so minPitch equal to maxPitch gives a fixed
			// pitch.
			return UnityEngine.Random.Range(minPitch, maxPitch);
		}

		/// <summary>
		/// Gets the selected audio volume.
		/// </summary>
		public float GetVolume()
		{
			// Returns maxVolume as a fixed value rather than a random draw.
			return maxVolume;
		}

		/// <summary>
		/// Gets an audio clip at a specific spot in the set.
		/// </summary>
		public AudioClip GetClip(int i)
		{
			return clips[i];
		}

		/// <summary>
		/// Gets all audio clips.
		/// </summary>
		public List<AudioClip> GetClips()
		{
			return clips;
		}

		/// <summary>
		/// Plays audio clip.
		/// </summary>
		public void Play(float globalVolume = 1, AudioSource src = null)
		{
			//If there is no audio source, play through the audio manager.
			if (src == null && aud == null)
			{
				// Fire-and-forget playback at the handler's position. Example: minVolume 0.8,
				// maxVolume 1 and globalVolume 0.5 give a volume between 0.4 and 0.5.
				AudioManager.PlaySound(GetClip(), transform.position, UnityEngine.Random.Range(minVolume, maxVolume) * globalVolume, UnityEngine.Random.Range(minPitch, maxPitch), spatialBlend, reverbZone: reverbZoneMix, mixerGroup: useCustomMixerGroup ? customMixerGroup : null);
				return;
			}

			//If an audiosource already exists.
			AudioSource source = aud;
			// An explicitly passed source takes precedence over the set's own source.
			if (src != null) { source = src; }

			//Check for sound interruption.
			if (preventInterrupt)
			{
				// With preventInterrupt, a call made while the source is still playing is dropped
				// instead of restarting the clip.
				if (source.isPlaying)
				{
					return;
				}
			}

			//Play sound.
			source.clip = clips[UnityEngine.Random.Range(0, clips.Count)];
			// Volume and pitch are drawn again on every play, so repeated plays vary within the
			// min and max ranges.
			source.volume = UnityEngine.Random.Range(minVolume, maxVolume) * globalVolume;
			source.pitch = UnityEngine.Random.Range(minPitch, maxPitch);
			source.loop = loop;
			source.Play();

			if (useSubtitles)
			{
				// The clip's name is the lookup key for the subtitle line, so clip names must
				// match the localization entries.
				CL_UIManager.ShowSubtitle(CL_LocalizationManager.currentLocalization.GetAnnouncementLine(source.clip.name));
			}
		}

		/// <summary>
		/// Play spatial audio at a point in space.
		/// </summary>
		public void Play(float globalVolume, Vector3 pos)
		{
			AudioManager.PlaySound(GetClip(), pos, UnityEngine.Random.Range(minVolume, maxVolume) * globalVolume, UnityEngine.Random.Range(minPitch, maxPitch), spatialBlend, reverbZone: reverbZoneMix, mixerGroup: useCustomMixerGroup ? customMixerGroup : null);
		}

		/// <summary>
		/// Plays audio clip.
		/// </summary>
		public void PlaySound(float globalVolume, AudioClip clip)
		{
			// A null clip stops the set's own source, so this case needs aud to be assigned.
			if (clip == null) { aud.Stop(); return; }
			// If the set has its own audio source, use it.
			if (aud != null)
			{
				AudioSource src = aud;
				//Play sound.
				src.clip = clip;
				src.volume = UnityEngine.Random.Range(minVolume, maxVolume) * globalVolume;
				src.pitch = UnityEngine.Random.Range(minPitch, maxPitch);
				src.spatialBlend = spatialBlend;
				src.loop = loop;
				src.Play();
			}
			//Play through the audio manager.
			else
			{
				AudioManager.PlaySound(clip, transform.position, UnityEngine.Random.Range(minVolume, maxVolume) * globalVolume, UnityEngine.Random.Range(minPitch, maxPitch), spatialBlend, reverbZone: reverbZoneMix, mixerGroup: useCustomMixerGroup ? customMixerGroup : null);
			}

			if (useSubtitles)
			{
				CL_UIManager.ShowSubtitle(CL_LocalizationManager.currentLocalization.GetAnnouncementLine(clip.name));
			}
		}

		/// <summary>
		/// Plays the audio clip at a point in space.
		/// </summary>
		public void PlayAtPoint(float globalVolume, Vector3 pos, AudioSource src = null)
		{
			// This path is always fully 3D (spatialBlend 1) with no custom mixer group, whatever
			// the set's settings are.
			AudioManager.PlaySound(GetClip(), pos, UnityEngine.Random.Range(minVolume, maxVolume) * globalVolume, UnityEngine.Random.Range(minPitch, maxPitch), 1, reverbZone: reverbZoneMix, mixerGroup: null);
		}

		/// <summary>
		/// Stop the audiosource.
		/// </summary>
		public void StopSound()
		{
			aud.Stop();
		}

		/// <summary>
		/// Sets the AudioClipSet's audio source.
		/// </summary>
		public void SetAudiosource(AudioSource a)
		{
			aud = a;
		}

		/// <summary>
		/// Sets the AudioClipSet's volume.
		/// </summary>
		public void SetVolume(float v)
		{
			aud.volume = v;
		}

		/// <summary>
		/// Gets the AudioClipSet's current volume.
		/// </summary>
		public float GetCurrentVolume()
		{
			return aud.volume;
		}

		/// <summary>
		/// Gradually change the volume of the audio source. Frame dependent.
		/// </summary>
		public void FadeSound(float target, float delta, bool autoStop = true)
		{
			//error if no audiosource.
			if (aud == null)
			{
				Debug.LogError("Audio Clip " + name + " Is missing an audio source, for fading.");
				return;
			}

			//Get audio source.
			AudioSource src = aud;

			//Determine clip.
			src.clip = clips[0];

			//Determine audio playing.
			if (autoStop)
			{
				// With autoStop, the source is stopped only once it is already silent and the
				// target is 0. Any other call starts a stopped source.
				if (src.volume == 0 && target == 0)
				{
					src.Stop();
				}
				else if (!src.isPlaying)
				{
					src.Play();
				}
			}

			//Lerp volume to target.
			src.volume = Mathf.Lerp(src.volume, target, delta);
		}

		/// <summary>
		/// Gradually change the volume of the audio source. Frame dependent.
		/// </summary>
		public void FadeIn(float delta, bool autoStop = true)
		{
			//error if no audiosource.
			if (aud == null)
			{
				Debug.LogError("Audio Clip " + name + " Is missing an audio source, for fading.");
				return;
			}

			//Get audio source.
			AudioSource src = aud;

			//Determine clip.
			src.clip = clips[0];

			if (autoStop)
			{
				// Volume eases toward maxVolume by delta on each call. With delta 0.1, starting at
				// 0 with maxVolume 1, it goes 0.1 and then 0.19.
				if (!src.isPlaying)
				{
					src.Play();
				}
			}

			//Lerp volume to target.
			src.volume = Mathf.Lerp(src.volume, maxVolume, delta);
		}
	}
}
