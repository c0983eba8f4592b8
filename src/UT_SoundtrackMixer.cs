/*
 * Plays several looping clips together, one AudioSource per clip, and in DistanceBlend mode fades
 * each clip by the distance to a target. Start creates the sources, Play and Pause start and stop
 * all of them, and Update changes volumes only while playing. In Standard mode nothing changes the
 * volumes after setup. In DistanceBlend mode SetBlendTarget must be given a transform before Play,
 * since the blend reads target every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class UT_SoundtrackMixer : MonoBehaviour
{
    public List<AudioClip> clips = new List<AudioClip>();


    [SerializeField]
    private MixType type = MixType.Standard;

    [SerializeField]
    private AudioMixerGroup mixer;

    [SerializeField]
    private float blendDistance =1;

    [SerializeField]
    private float soundDistance = 15;

    [SerializeField]
    private float volume = 1;

    private Transform target;

    List<AudioSource> auds = new List<AudioSource>();


    private bool running = false;

    // Start is called before the first frame update
    void Start()
    {

        // Add an audio source for each part of the soundtrack
        for(int i=0;i< clips.Count; i++)
        {
            // The sources exist only after Start; a Play call made earlier finds an empty list and
            // starts nothing.
            auds.Add(gameObject.AddComponent<AudioSource>());
            auds[i].loop = true;
            auds[i].bypassReverbZones = true;
            auds[i].outputAudioMixerGroup = mixer;
            auds[i].clip = clips[i];

            auds[i].playOnAwake = false;
        }

    }

    // Update is called once per frame
    void Update()
    {
        if (!running)
        {
            return;
        }
        if(type == MixType.DistanceBlend)
        {
            DistanceBlend();
        }
    }

    private void DistanceBlend()
    {
        float distance = Vector3.Distance(target.position, transform.position);

        float blendRadius = 1- Mathf.Clamp01(distance / blendDistance);


        for (int i = 0; i < clips.Count; i++)
        {
            // Clip i fades out at soundDistance·i/count; with 3 clips and soundDistance 15 the
            // radii are 0, 5 and 10, so clip 0 is silent at any positive distance.
            float fadeRadius = soundDistance * ((float)i / (float)clips.Count);

            // Volume falls linearly from full at the center to zero at the radius; at distance 4,
            // clip 1 gets (5-4)/5 = 0.2 and clip 2 gets 0.6, each multiplied by volume.
            float blend = (fadeRadius - distance) / fadeRadius;
            if(distance > fadeRadius)
            {
                blend = 0;
            }

            auds[i].volume = blend * volume;
        }

    }

    public void SetBlendTarget(Transform t)
    {
        target = t;
    }

    public void Play()
    {
        running = true;
        foreach(AudioSource a in auds)
        {
            a.Play();
        }

    }

    public void Pause()
    {
        running = false;
        foreach (AudioSource a in auds)
        {
            a.Pause();
        }
    }

    private enum MixType
    {
        Standard,
        DistanceBlend,
    }

}
