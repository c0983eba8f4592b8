/*
 * Plays one clip at the object's position through AudioManager in Start, using the inspector
 * volume, pitch and spatial blend values.
 */
using UnityEngine;

public class UT_PlaySoundOnStart : MonoBehaviour
{
    public AudioClip clip;
    [Range(0, 1)]
    public float volume = 1;
    [Range(0, 1)]
    public float spacialBlend = 1;
    [Range(-3, 3)]
    public float pitch = 1;
    public bool runOnce = true;
    private bool hasRun;

    private void Start()
    {
        PlaySound();
    }
    private void PlaySound()
    {
        // With runOnce set, any call after the first returns without playing.
        if (hasRun && runOnce)
        {
            return;
        }
        hasRun = true;

        AudioManager.PlaySound(clip, transform.position, volume, pitch, spacialBlend, false);
    }
}
