/*
 * Searches the inventory for an item with searchTag and fires searchSuccess or searchFail. It can
 * poll once a second until the item is found.
 */
using UnityEngine;
using UnityEngine.Events;

public class UT_ItemDetector : MonoBehaviour
{
    public bool active = true;
    public string searchTag;
    public UnityEvent searchSuccess;
    public UnityEvent searchFail;

    public bool runContinuouslyUntilFound;
    public bool checkInHand;

    float checkTime;
    bool hasFoundItem;

    private void Update()
    {
        if(!active) { return; }

        // checkTime starts at 0, so the first active frame searches at once and then every second
        // until a success.
        if(runContinuouslyUntilFound && !hasFoundItem)
        {
            checkTime -= Time.deltaTime;
            if (checkTime <= 0)
            {
                Search();
                checkTime = 1;
            }
        }
    }
    public void Search()
    {
        // checkInHand is passed through to the inventory search. Each failed search fires
        // searchFail, including each poll.
        if (Inventory.instance.HasItemWithTag(searchTag, checkInHand))
        {
            searchSuccess.Invoke();
            hasFoundItem = true;
        }
        else
        {
            searchFail.Invoke();
        }
    }
    public void SetActive(bool b)
    {
        active = b;
    }
}
