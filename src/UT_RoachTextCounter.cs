/*
 * Shows the game manager's roach count in a TextMeshPro text, rewriting it only when the count
 * changes.
 */
using TMPro;
using UnityEngine;

public class UT_RoachTextCounter : MonoBehaviour
{
    private TMP_Text text;
    private int lastRoaches;

    private void Start()
    {
        text = GetComponent<TMP_Text>();

        // Written here because lastRoaches starts at 0, so Update would never write a starting
        // count of zero.
        text.text = CL_GameManager.roaches.ToString();
    }

    // Update is called once per frame
    private void Update()
    {
        if(CL_GameManager.roaches != lastRoaches)
        {
            text.text = CL_GameManager.roaches.ToString();

            lastRoaches = CL_GameManager.roaches;
        }
    }
}
