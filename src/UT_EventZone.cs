/*
 * Defines a UnityEvent that carries a Transform, and a zone that reacts when colliders whose tag
 * is in triggerTags enter, stay in or leave its trigger. Entering and leaving can show header
 * text, play a clip on this object's AudioSource and invoke events with the other collider's
 * transform. Entry can also send a named message to that object. With runOnce, the first matching
 * exit blocks all later callbacks, and SetActive pauses or resumes them.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class TransformEvent : UnityEvent<Transform>
{
}

/// <summary>
/// Used to trigger events when entering a certain zone.
/// </summary>
public class UT_EventZone : MonoBehaviour
{
    CL_GameManager gMan;
    AudioSource aud;
    public AudioClip enterEffect;
    public AudioClip exitEffect;


    public bool active = true;
    public string[] triggerTags = new string[] { "Player" };
    public string enterScrawl;
    public string exitScrawl;
    public bool runOnce;
    bool hasRun;
    public string triggerMessage;

    public TransformEvent enterEvent;
    public TransformEvent exitEvent;
    public TransformEvent stayEvent;

    public bool pathfinderZone;

    void Start()
    {
        // Finds the object named GameManager, which must exist here, to reach the header used for
        // enter and exit text.
        gMan = GameObject.Find("GameManager").GetComponent<CL_GameManager>();
        aud = GetComponent<AudioSource>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (hasRun) { return; }
        if (!active) { return; }

        foreach(string tag in triggerTags)
        {
            if (other.tag == tag)
            {
                if (enterScrawl != "")
                {
                    gMan.uiMan.header.ShowText(enterScrawl);
                }

                if (enterEffect != null)
                {
                    // An AudioSource must be on this object whenever enterEffect or exitEffect is
                    // set, since aud comes from GetComponent in Start.
                    aud.clip = enterEffect;
                    aud.Play();
                }

                enterEvent.Invoke(other.transform);

                // SendMessage calls a method of this name on the entering object's components;
                // with default options, Unity logs an error if none has it.
                if (triggerMessage != null && triggerMessage != "")
                {
                    other.gameObject.SendMessage(triggerMessage);
                }
            }
        }             
    }

    void OnTriggerExit(Collider other)
    {
        if (hasRun) { return; }
		if (!active) { return; }

        foreach (string tag in triggerTags)
        {
            if (other.tag == tag)
            {
                if (exitScrawl != "")
                {
                    gMan.uiMan.header.ShowText(exitScrawl);
                }
                if (exitEffect != null)
                {
                    aud.clip = exitEffect;
                    aud.Play();
                }

                // hasRun is set on exit rather than on entry, so a runOnce zone still reports the
                // first enter, the stays and the exit, and then ignores everything after.
                if (runOnce) { hasRun = true; }

                exitEvent.Invoke(other.transform);
            }
        }        
    }

    void OnTriggerStay(Collider other)
    {
        if (hasRun) { return; }
        if (!active) { return; }

        foreach (string tag in triggerTags)
        {
            if (other.tag == tag)
            {
                stayEvent.Invoke(other.transform);
            }
        }
    }

    public void SetActive(bool b)
    {
		active = b;
	}
}
