/*
 * Counts down a random delay between randomMin and randomMax and fires runEvent when it runs out.
 * When repeat is set, it starts again with a new random delay. It is frozen while the game is
 * paused.
 */
using UnityEngine;
using UnityEngine.Events;

public class UT_RandomTimer : MonoBehaviour
{
    public float randomMin, randomMax = 1;
    float timer;
    public bool repeat = true, runOnAwake;
    bool running;

    public UnityEvent runEvent;

    private void Awake()
    {
        if (runOnAwake)
        {
            running = true;
        }
        timer = Random.Range(randomMin, randomMax);
    }

    void Update()
    {
        if (CL_GameManager.gMan.isPaused)
        {
            return;
        }
        if (!running)
        {
            return;
        }
        timer -= Time.deltaTime;
        if (timer <= 0)
        {
            // With repeat on, a new delay is drawn before the event fires. Otherwise the timer
            // stops at or below zero, so a later Play() without reset fires on the next unpaused
            // frame.
            if (repeat)
            {
                Play(true);
            }
            else
            {
                running = false;
            }
            runEvent.Invoke();
        }
    }

    public void Play(bool reset = false)
    {
        running = true;
        if (reset)
        {
            Reset();
        }
    }

    public void Pause()
    {
        running = false;
    }

    public void Reset()
    {
        timer = Random.Range(randomMin, randomMax);
    }
}
