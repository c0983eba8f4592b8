using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts down from timerLength and shows the time as mm:ss, but only after RunTimer is called.
/// </summary>
public class Event_HerDomain : MonoBehaviour
{
    public TMP_Text timerText;
    public float timerLength = 60*30f;
    float timer;

    bool timerIsRunning;
    float eventTimer;

    // Start is called before the first frame update
    void Start()
    {
        timer = timerLength;
    }

    // Update is called once per frame
    void Update()
    {
        if (timerIsRunning)
        {
            timer -= Time.deltaTime;
            var t = System.TimeSpan.FromSeconds(timer);

            // mm wraps at 60 minutes, so hours are lost: 3700 seconds shows as 01:40.
            timerText.text = t.ToString(@"mm\:ss");
        }
    }

    public void RunTimer()
    {
        timerIsRunning = true;
    }
}
