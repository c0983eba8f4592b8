using UnityEngine;

public class UT_PlaySoundOnProximity : MonoBehaviour
{
    public bool playOnce = true;

    AudioSource aud;

    // Start is called before the first frame update
    void Start()
    {
        // Looks for the AudioSource on this same GameObject only.
        aud = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
