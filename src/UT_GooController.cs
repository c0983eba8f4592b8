/*
 * Forwards UnityEvent calls to the single DEN_DeathFloor instance. Each method does nothing when
 * no instance exists.
 */
using UnityEngine;

public class UT_GooController : MonoBehaviour
{
    public float raiseOverTimeMultiplier = 1;
    public void SetSpeedMult(float s = 1)
    {
        if (DEN_DeathFloor.instance == null) { return; }

        DEN_DeathFloor.instance.SetSpeedMultiplier(s);
    }
    public void SetSpeed(float s)
    {
        if (DEN_DeathFloor.instance == null) { return; }

        DEN_DeathFloor.instance.SetSpeed(s);
    }
    public void SetHeightRelativeToController(float h)
    {
        if (DEN_DeathFloor.instance == null) { return; }

        // Passes this controller's transform so the height is measured from it.
        DEN_DeathFloor.instance.SetHeightRelativeToTransform(h, transform);
    }
    public void MoveToTransformHeight(Transform t)
    {
        if (DEN_DeathFloor.instance == null) { return; }

        DEN_DeathFloor.instance.MoveToHeightOfTransform(t);
    }
    public void RaiseOverTime(float amount)
    {
        if(DEN_DeathFloor.instance == null) { return; }

        // The amount is scaled first. For example, 5 with a multiplier of 2 raises the floor by
        // 10.
        DEN_DeathFloor.instance.RaiseOverTime(amount * raiseOverTimeMultiplier);
    }
    public void SetHeight(float h)
    {
        if (DEN_DeathFloor.instance == null) { return; }

        DEN_DeathFloor.instance.SetHeight(h);
    }
    public void SetSpeedIncreaseMultiplier(float m)
    {
        if (DEN_DeathFloor.instance == null) { return; }

        DEN_DeathFloor.instance.SetSpeedIncreaseMultiplier(m);
    }
    public void AdjustSpeed(float s)
    {
        if (DEN_DeathFloor.instance == null) { return; }

        DEN_DeathFloor.instance.AdjustSpeed(s);
    }
    public void SetTargetVolume(float v)
    {
        if (DEN_DeathFloor.instance == null) { return; }

        DEN_DeathFloor.instance.SetTargetVolume(v);
    }
    public void SetActive(bool b)
    {
        if (DEN_DeathFloor.instance == null) { return; }

        DEN_DeathFloor.instance.SetActive(b);
    }
    public void DestroyMass()
    {
        if(DEN_DeathFloor.instance == null) { return; }

        Destroy(DEN_DeathFloor.instance.gameObject);
        // Destroy takes effect at the end of the frame. Clearing the static reference right away
        // makes every later null check in the same frame see no floor.
        DEN_DeathFloor.instance = null;
    }
}
