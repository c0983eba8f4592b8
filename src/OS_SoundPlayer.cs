/*
 * Plays a named OS sound on enable when playOnAwake is set, or on demand. It adds the "os:" prefix
 * and does nothing before any manager has been enabled.
 */
using UnityEngine;

public class OS_SoundPlayer : MonoBehaviour
{
    public string soundName;
    public bool loop;
    public bool playOnAwake;

    private void OnEnable()
    {
        if (playOnAwake)
            Play();
    }

    public void Play()
    {
        if(OS_Manager.soundPlayer == null)
        {
            return;
        }
        OS_Manager.soundPlayer.PlaySound("os:"+soundName);
    }
}
