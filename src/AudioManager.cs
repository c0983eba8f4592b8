/*
 * Central audio singleton with two parts. Music plays on a fixed set of looping AudioSources added
 * to this object and routed to the soundtrack mixer, with tracks looked up by name in a library
 * built from the music list. One-shot game and UI sounds each borrow a pooled AudioSource made
 * from a prefab and are set up per call; a coroutine returns the source to the queue once its clip
 * length has passed. Awake sets the instance and fills the pool, and Start builds the music
 * channels, so the static methods rely on both having run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Music channels; index 0 is the channel used by the one-argument PlayTrack and by
    /// FadeOutMusic.
    /// </summary>
    private static List<AudioSource> auds = new List<AudioSource>();
    [SerializeField]
    private int audCount = 5;

    public AudioMixer mixer;
    public AudioMixerGroup soundtrackMixer;
    public AudioMixerGroup gameMixer;
    public AudioMixerGroup UIMixer;

    [System.Serializable]
    public class Soundtrack
    {
        public string name;
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
    }

    /// <summary>
    /// Keyed by Soundtrack.name. Start uses Dictionary.Add, so duplicate names throw.
    /// </summary>
    private static Dictionary<string, Soundtrack> musicLibrary = new Dictionary<string, Soundtrack>();
    public List<Soundtrack> music;
    private static float targetMusicVolume = 0;


    public static AudioManager instance;

    [SerializeField] private GameObject audioSourcePrefab; // Prefab for AudioSource
    [SerializeField] private int poolSize = 10; // Initial pool size
    [SerializeField] private Transform poolParent; // Parent for organizing pooled objects
    private Queue<AudioSource> audioSourcePool;

    public List<AudioClip> clips;

    // Start is called before the first frame update
    void Start()
    {
        // The static collections are recreated here, so channels and tracks from an earlier
        // instance are dropped.
        auds = new List<AudioSource>();
        musicLibrary = new Dictionary<string, Soundtrack>();

        for (int i = 0; i < audCount; i++)
        {
            auds.Add(gameObject.AddComponent<AudioSource>());
            auds[i].loop = true;
            auds[i].bypassReverbZones = true;

            auds[i].outputAudioMixerGroup = soundtrackMixer;
        }

        foreach (Soundtrack s in music)
        {
            musicLibrary.Add(s.name, s);
        }

        ResetGameAudioVolume();
    }

    // Ensure a singleton instance
    private void Awake()
    {
        // Later copies destroy their whole GameObject, so only the first AudioManager keeps a
        // pool.
        if (instance == null)
        {
            instance = this;
            InitializePool();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public static void ResetGameAudioVolume()
    {
        // Zero on these exposed mixer parameters means 0 dB, i.e. no attenuation.
        instance.gameMixer.audioMixer.SetFloat("MasterVolume", 0);
        instance.gameMixer.audioMixer.SetFloat("AmbienceVolume", 0);
        instance.gameMixer.audioMixer.SetFloat("EffectsVolume", 0);
    }

    // Initialize the pool with a number of AudioSources
    private void InitializePool()
    {
        audioSourcePool = new Queue<AudioSource>();

        for (int i = 0; i < poolSize; i++)
        {
            GameObject obj = Instantiate(audioSourcePrefab, poolParent);
            AudioSource audioSource = obj.GetComponent<AudioSource>();

            // Pooled sources stay inactive until a caller takes one and activates it.
            obj.SetActive(false); // Start inactive
            audioSourcePool.Enqueue(audioSource);
        }
    }

    // Play sound function
    public static void PlaySound(AudioClip clip, Vector3 position, float volume = 1f, float pitch = 1f, float spacial = 1f, bool bypass = false, float reverbZone = 1, AudioMixerGroup mixerGroup = null)
    {
        // A null clip returns before any source is taken from the pool.
        if (clip == null) return;

        if (instance == null)
        {
            Debug.LogWarning("AudioManager instance not found.");
            return;
        }

        AudioSource audioSource = instance.GetPooledAudioSource(); // Get reference to the AudioManager instance

        audioSource.bypassListenerEffects = bypass;

        audioSource.outputAudioMixerGroup = instance.gameMixer;

        audioSource.transform.position = position; // Set the position of the AudioSource
        audioSource.volume = volume;
        audioSource.pitch = pitch;
        audioSource.clip = clip;
        audioSource.spatialBlend = spacial;
        audioSource.reverbZoneMix = reverbZone;
        // Pooled sources are shared with the UI methods, which set this to true, so it is reset
        // here for game sounds to pause with the listener.
        audioSource.ignoreListenerPause = false;
        audioSource.gameObject.SetActive(true);

        // A supplied mixerGroup replaces the default game mixer.
        if (mixerGroup != null)
        {
            Debug.Log("Playing Sound on special mixer: " + clip.name);
            audioSource.outputAudioMixerGroup = mixerGroup;
        }
        else
        {
            audioSource.outputAudioMixerGroup = instance.gameMixer;
        }

        audioSource.Play();

        // Start the coroutine to return the AudioSource to the pool after playing
        instance.StartCoroutine(instance.ReturnToPoolAfterPlaying(audioSource));
    }

    public static void PlayUISound(AudioClip clip, float volume = 1f, float pitch = 1f)
    {
        if (instance == null)
        {
            Debug.LogWarning("AudioManager instance not found.");
            return;
        }

        AudioSource audioSource = instance.GetPooledAudioSource(); // Get reference to the AudioManager instance

        // UI sounds keep playing while the AudioListener is paused.
        audioSource.ignoreListenerPause = true;

        audioSource.outputAudioMixerGroup = instance.UIMixer;

        audioSource.transform.position = Vector3.zero; // Set the position of the AudioSource
        audioSource.volume = volume;
        audioSource.pitch = pitch;
        audioSource.clip = clip;
        audioSource.spatialBlend = 0;

        audioSource.gameObject.SetActive(true);

        // Play the sound
        audioSource.Play();

        // Start the coroutine to return the AudioSource to the pool after playing
        instance.StartCoroutine(instance.ReturnToPoolAfterPlaying(audioSource));
    }

    public static void PlayUISound(string clipName, float volume = 1f, float pitch = 1f)
    {
        if (instance == null)
        {
            Debug.LogWarning("AudioManager instance not found.");
            return;
        }

        AudioSource audioSource = instance.GetPooledAudioSource(); // Get reference to the AudioManager instance

        audioSource.ignoreListenerPause = true;

        audioSource.outputAudioMixerGroup = instance.UIMixer;

        audioSource.transform.position = Vector3.zero; // Set the position of the AudioSource
        audioSource.volume = volume;
        audioSource.pitch = pitch;
        // Names with no matching clip fall back to the first entry in clips.
        audioSource.clip = instance.GetAudioClip(clipName);
        audioSource.spatialBlend = 0;

        audioSource.gameObject.SetActive(true);

        // Play the sound
        audioSource.Play();

        // Start the coroutine to return the AudioSource to the pool after playing
        instance.StartCoroutine(instance.ReturnToPoolAfterPlaying(audioSource));
    }


    private AudioSource GetPooledAudioSource()
    {
        // When the queue is empty a new instance is created, and it joins the queue when it is
        // returned, so the pool only grows.
        if (audioSourcePool.Count > 0)
        {
            return audioSourcePool.Dequeue();
        }

        // If pool is empty, instantiate a new AudioSource (fallback option)
        GameObject obj = Instantiate(audioSourcePrefab, poolParent);
        return obj.GetComponent<AudioSource>();
    }

    // Coroutine to return the AudioSource to the pool after the clip finishes
    private IEnumerator ReturnToPoolAfterPlaying(AudioSource audioSource)
    {
        // Wait until the audio clip finishes
        yield return new WaitForSeconds(audioSource.clip.length);

        // Reset the AudioSource and return it to the pool
        audioSource.Stop();
        // Runs after WaitForSeconds(clip.length), which follows scaled game time. Clearing the
        // clip and deactivating the object leaves the source ready for the next borrower.
        audioSource.clip = null;
        audioSource.gameObject.SetActive(false);
        audioSourcePool.Enqueue(audioSource);
    }

    /// <summary>
    /// Values go to the exposed mixer parameters unchanged.
    /// </summary>
    public void AdjustVolume(float sVol, float mVol)
    {
        mixer.SetFloat("musicVol", mVol);
        mixer.SetFloat("soundVol", sVol);
    }


    // Static function playtrack
    public static void PlayTrack(string t)
    {
        // Stopping the manager's coroutines ends any running fade. Every channel is then silenced
        // before the named track starts on channel 0 with its library loop and volume. An unknown
        // name throws KeyNotFoundException, and a call with only a name binds to this overload.
        instance.StopCoroutine("FadeOut");
        instance.StopAllCoroutines();

        foreach (AudioSource a in auds)
            a.Stop();

        auds[0].clip = musicLibrary[t].clip;
        auds[0].loop = musicLibrary[t].loop;
        auds[0].volume = musicLibrary[t].volume;
        auds[0].Play();

    }

    // Static function playtrack
    public static void PlayTrack(string t, int a = 0, bool stopAll = true, float volume = 1.0f)
    {
        // Plays on channel a; with stopAll false the other channels keep playing. volume scales
        // the track's own volume, so 0.8 times 0.5 gives 0.4. An index outside the audCount
        // channels throws.
        instance.StopCoroutine("FadeOut");
        instance.StopAllCoroutines();

        if (stopAll)
        {
            foreach (AudioSource aT in auds)
                aT.Stop();
        }


        auds[a].clip = musicLibrary[t].clip;
        auds[a].loop = musicLibrary[t].loop;
        auds[a].volume = musicLibrary[t].volume * volume;
        auds[a].Play();

        CommandConsole.Log("Playing Track: " + t);

    }



    public static void StopMusic()
    {
        instance.StopCoroutine("FadeOut");
        instance.StopAllCoroutines();

        for (int a = 0; a < auds.Count; a++)
            auds[a].Stop();

    }

    public static void FadeOutMusic()
    {
        instance.StopCoroutine("FadeOut");
        instance.StopAllCoroutines();

        // Only channel 0 fades; any other channel keeps its volume.
        instance.StartCoroutine(instance.FadeOut(auds[0]));

    }

    public IEnumerator FadeOut(AudioSource audiosource)
    {

        // Volume drops by real frame time, so from 1 the fade lasts about one second, even when
        // timeScale is 0. Only the volume changes; the source is not stopped.
        while (audiosource.volume > 0)
        {

            audiosource.volume -= Time.unscaledDeltaTime;

            yield return new WaitForEndOfFrame();
        }
    }

    public static void SetMusicVolumeSetting(float f)
    {
        targetMusicVolume = f;
        // Maps f onto -30..0 dB. Mathf.Lerp clamps f, so 0.5 gives -15 dB and anything above 1
        // gives 0 dB.
        instance.soundtrackMixer.audioMixer.SetFloat("MasterVolume", Mathf.Lerp(-30, 0, f));

    }




    /// <summary>
    /// Finds a clip by linear search on its name and returns clips[0] when nothing matches, so
    /// clips must not be empty.
    /// </summary>
    public AudioClip GetAudioClip(string a)
    {
        foreach (AudioClip c in clips)
        {
            if (c.name == a)
            {
                return c;
            }
        }
        return clips[0];
    }
}
