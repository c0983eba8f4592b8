using UnityEngine;

public class UT_SaveChecker : MonoBehaviour
{
    public CL_SaveManager.SaveState.SaveType saveType;
    public string saveId;
    public UnityEngine.Events.UnityEvent trueEvent;
    public UnityEngine.Events.UnityEvent falseEvent;
    public bool CheckEverySecond;
    private float checkTime;

    private void Update()
    {
        // checkTime starts at 0, so Check runs on the first frame and then, if CheckEverySecond is set,
        // about once a second, firing one event each time.
        if(checkTime <= 0)
        {
            // Reset time
            checkTime = 1;

            // Make the check
            Check();
        }

        // Subtract time
        if (CheckEverySecond) checkTime -= Time.deltaTime;
    }

    public void Check()
    {
        // Only tests whether a save state with this id and type exists.
        bool valid = CL_SaveManager.GetSaveStateByID(saveId, saveType) != null;

        if (valid == true)
        {
            trueEvent.Invoke();
        }

        else
        {
            falseEvent.Invoke();
        }
    }
}
