/*
 * Plays a random clip at a point near the player camera on initialization. When repeat is set, it
 * plays again every repeatTime seconds from Update.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class SessionEventModule_AudioPlayer : SessionEventModule
{
    public List<AudioClip> clips;
    public bool randomDirection;
    public Vector3 relativePositionToPlayerCamera;
    public float spatialBlend = 1;
    public float volume = 1;
    public float distanceFromPlayer = 1;
    public bool repeat;
    public float repeatTime;
    float timer;

    public override void Initialize(SessionEvent s)
    {
        base.Initialize(s);
        Activate();
    }

    public override void Activate()
    {
        PlaySound();
        // Resetting the countdown here makes the first repeat come repeatTime after the initial
        // play.
        timer = repeatTime;
        base.Activate();
    }

    public override void Update()
    {
        base.Update();
        if (repeat) {
            timer -= Time.deltaTime;
            if(timer <= 0) {
                timer = repeatTime;
                PlaySound();
            }
        }
    }

    public void PlaySound()
    {
        Transform t = ENT_Player.playerObject.cam.transform;
        Vector3 position = t.position;
        // Random mode places the sound distanceFromPlayer units away in any direction. Otherwise
        // the offset is read in camera space, so it turns with the view.
        if (randomDirection) {
            position += Random.onUnitSphere * distanceFromPlayer;
        } else {
            position += t.TransformVector(relativePositionToPlayerCamera);
        }
        AudioManager.PlaySound(clips[Random.Range(0, clips.Count)], position, volume, 1, spatialBlend);
    }
}
