/*
 * Shows the frame rate in the attached TMP text, refreshed four times a second. Tab toggles
 * between showing and hiding it.
 */
using UnityEngine;
using TMPro;


public class UT_Framerate : MonoBehaviour
{
    TMP_Text counter;
    float updateTime = 0;

    public bool hidden = true;

    private void Start()
    {
        counter = GetComponent<TMP_Text>();
    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            hidden = !hidden;
        }

        updateTime -= Time.deltaTime;

        // The text is rewritten at most once every 0.25 s, so a Tab toggle shows up at the next
        // refresh.
        if (updateTime > 0) return;
        updateTime = 0.25f;

        if (hidden)
        {
            counter.text = "";
            return;
        }

        // Unscaled delta keeps the reading independent of Time.timeScale. For example, 0.02 s
        // gives 50 FPS.
        float display = Mathf.RoundToInt(1 / Time.unscaledDeltaTime);
        counter.text = display.ToString() + " FPS";
    }
}
