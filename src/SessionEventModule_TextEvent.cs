/*
 * Session event module that shows one line of text on a UI header chosen by type, once at
 * Initialize and again on each Activate.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SessionEventModule_TextEvent : SessionEventModule
{
    public enum ScrawlType
    {
        header,
        ascentHeader,
        highscoreHeader,
        tip,
        descriptor,
    }

    public ScrawlType type;

    public bool randomLines;
    [TextArea]
    public string playScrawl;

    [TextArea]
    public List<string> lines;

    public override void Initialize(SessionEvent s)
    {
        base.Initialize(s);
        Activate();
    }

    public void Play()
    {
        string scrawlText = playScrawl;

        // With randomLines set, the fixed playScrawl is ignored and one entry of lines is picked,
        // with an index from 0 to Count-1.
        if (randomLines)
            scrawlText = lines[UnityEngine.Random.Range(0, lines.Count)];

        // An empty string shows nothing; descriptor matches no branch below, so it shows nothing
        // either.
        if (scrawlText != "")
        {
            if (type == ScrawlType.header)
            {
                CL_UIManager.instance.header.ShowText(scrawlText);
            }
            else if (type == ScrawlType.ascentHeader)
            {
                CL_UIManager.instance.ascentHeader.ShowText(scrawlText);
            }
            else if (type == ScrawlType.highscoreHeader)
            {
                CL_UIManager.instance.highscoreHeader.ShowText(scrawlText);
            }
            else if (type == ScrawlType.tip)
            {
                CL_UIManager.instance.tipHeader.ShowText(scrawlText);
            }
        }
    }

    public override void Activate()
    {
        base.Activate();
        Play();
    }
}
