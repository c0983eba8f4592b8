/*
 * Sends playScrawl to one of the game manager's UI headers, chosen by type, and can also play
 * playEffect on this object's AudioSource. Start finds the manager through the scene object named
 * "GameManager", so Play depends on Start having run.
 */
using UnityEngine;

public class UT_ScrawlEffect : MonoBehaviour
{
    CL_GameManager gMan;
    AudioSource aud;
    public AudioClip playEffect;

    public enum ScrawlType
    {
        header, ascentHeader, highscoreHeader, tip, descriptor
    }
    public ScrawlType type;
    [TextArea]
    public string playScrawl;

    void Start()
    {
        gMan = GameObject.Find("GameManager").GetComponent<CL_GameManager>();
        aud = GetComponent<AudioSource>();
    }

    public void Play()
    {
        // An empty string skips the text step, but the sound below can still play.
        if (playScrawl != "")
        {
            if (type == ScrawlType.header)
            {
                gMan.uiMan.header.ShowText(playScrawl);
            }
            else if (type == ScrawlType.ascentHeader)
            {
                gMan.uiMan.ascentHeader.ShowText(playScrawl);
            }
            else if (type == ScrawlType.highscoreHeader)
            {
                gMan.uiMan.highscoreHeader.ShowText(playScrawl);
            }
            else if (type == ScrawlType.tip)
            {
                gMan.uiMan.tipHeader.ShowText(playScrawl);
            }
        }

        if (playEffect != null)
        {
            aud.clip = playEffect;
            aud.Play();
        }
    }
}
