/*
 * Creates or updates a UI objective identified by objectiveID, either on Start or when called from
 * events. Each update method stores the field it changes, so later calls resend the latest title
 * and description together.
 */
using UnityEngine;

public class UT_ObjectiveController : MonoBehaviour
{
    public bool createObjectiveOnStart;
    public string objectiveID;
    public string objectiveTitle;
    public string objectiveDesc;


    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        if (createObjectiveOnStart)
        {
            CreateObjective();
        }
    }
    public void CreateObjective()
    {
        UI_ObjectiveViewer.CreateOrUpdateObjective(objectiveID, objectiveTitle, objectiveDesc, true);
    }
    public void UpdateObjectiveDescription(string s)
    {
        objectiveDesc = s;
        UI_ObjectiveViewer.CreateOrUpdateObjective(objectiveID, objectiveTitle, s, true);
    }
    public void UpdateObjectiveTitle(string s)
    {
        objectiveTitle = s;
        UI_ObjectiveViewer.CreateOrUpdateObjective(objectiveID, s, objectiveDesc, true);
    }
    public void PlayEarnSound()
    {
        UI_ObjectiveViewer.PlayEarnSound();
    }
}
