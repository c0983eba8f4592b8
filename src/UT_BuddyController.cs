/*
 * Finds a buddy on a given transform and forwards hangout-spot and event requests to it.
 */
using UnityEngine;

public class UT_BuddyController : MonoBehaviour
{
    DEN_Buddy buddy;
    public DEN_Buddy.BuddyEvent buddyEvent;

    public void SetBuddy(Transform t)
    {
        // SetBuddy must run before the other two methods; if the transform has no DEN_Buddy, buddy
        // stays null and both do nothing.
        buddy = t.GetComponent<DEN_Buddy>();
    }
    public void SetBuddyHangoutSpot(Transform t)
    {
        if (buddy == null)
        {
            return;
        }
        buddy.SetHangoutSpot(t.position);
    }

    public void PlayBuddyEvent()
    {
        if (buddy == null)
        {
            return;
        }
        buddy.PlayEvent(buddyEvent);
    }

}
