using UnityEngine;

/// <summary>
/// Registers itself as the achievement manager's text target; the most recently started instance
/// replaces earlier ones.
/// </summary>
public class UI_AchievementText : MonoBehaviour
{
    private UT_TextScrawl scrawl;
    
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        scrawl = GetComponent<UT_TextScrawl>();   
        CL_AchievementManager.textInstance = this; 
    }

    private void OnDestroy() {
        // Clears the reference only if it still points here, so destroying an older instance
        // leaves a newer one registered.
        if(CL_AchievementManager.textInstance == this) {
            CL_AchievementManager.textInstance = null;
        }
    }

    public void ShowText(string text) {
        Debug.Log("Showing Text: " + text);
        if(scrawl != null) {
            scrawl.ShowText(text);
        }
    }
}
