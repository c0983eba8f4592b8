/*
 * Each time this component is enabled, sets another object's active state from a game condition,
 * and invertCheck flips the result.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_SafeToggle : MonoBehaviour
{
    public enum SafeToggleType{
        onSafe,
        onHasSession
    }
    public SafeToggleType type;
    public GameObject toggleObject;
    public bool invertCheck; 

    void OnEnable()
    {
        if(type == SafeToggleType.onSafe)
        {
            toggleObject.SetActive(CL_GameManager.IsSafe() ? !invertCheck : invertCheck);
        }
        else
        {
            bool hasSession = CL_SaveManager.GetMostRecentSaveStateWithFlag("session", true) != null;
            bool hasDisk = CL_SaveManager.GetMostRecentSaveStateWithFlag("disk", true) != null;
            Debug.Log("Safe Toggle: " + toggleObject + " : " + ((hasSession || hasDisk) ? !invertCheck : invertCheck) + " Has Session: " + hasSession);
            // A save with either the session or the disk flag counts. For example, no session, one
            // disk save and invertCheck off make the object active.
            toggleObject.SetActive((hasSession || hasDisk) ? !invertCheck : invertCheck);
            
        }
    }
}
