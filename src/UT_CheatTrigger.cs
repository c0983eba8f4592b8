/*
 * Polls the console's cheat flag every frame and fires hasCheatedEvent once, on the first frame
 * cheating is seen.
 */
using UnityEngine;
using UnityEngine.Events;

public class UT_CheatTrigger : MonoBehaviour
{
    bool hasDetectedCheats;

    public UnityEvent hasCheatedEvent;

    void Update()
    {
        if (!hasDetectedCheats && CommandConsole.hasCheated)
        {
            hasDetectedCheats = true;
            hasCheatedEvent.Invoke();
        }
    }
}
