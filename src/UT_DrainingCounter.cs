/*
 * A counter whose value drains at drainSpeed per second and can lock or reset on reaching
 * maxCount.
 */
using UnityEngine;

public class UT_DrainingCounter : UT_Counter
{
    public float drainSpeed = 1;

    float curCount = 0;
    private bool locked = false;

    public bool lockAtMax = true;
    public bool resetAtMax = false;

    private void Update()
    {
        count = Mathf.RoundToInt(curCount);
        if (!locked && curCount > 0)
        {
            curCount -= Time.deltaTime * drainSpeed;
        }
    }

    public override void AddCount(int i)
    {
        if (locked) return;
        base.AddCount(i);

        if (count >= maxCount)
        {
            if (lockAtMax && !resetAtMax)
            {
                locked = true;
            }

            if (resetAtMax)
            {
                curCount = 0;
                Reset();
            }
        }

        // curCount restarts from the capped integer count, which drops any fraction already
        // drained.
        curCount = count;
    }
}
