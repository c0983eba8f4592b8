/*
 * Forwards song play, stop and fade-out requests to static AudioManager calls, through instance
 * methods that scene objects can call.
 */
using UnityEngine;

public class UT_SoundtrackController : MonoBehaviour
{

    public void PlaySong(string songName)
    {
        AudioManager.PlayTrack(songName);
    }
    public void StopMusic()
    {
        AudioManager.StopMusic();
    }
    public void FadeOut()
    {
        AudioManager.FadeOutMusic();
    }
}
