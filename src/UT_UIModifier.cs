using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Febucci.UI;
using DarkMachine.UI;

public class UT_UIModifier : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {


    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Forwards f to the shared status bar through FX_ProgressBar.
    /// </summary>
    public void SetStatusBarProgress(float f)
    {
        FX_ProgressBar.SetBarValue(f);
    }

}
