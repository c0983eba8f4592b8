/*
 * Evaluates a two-input AND, or NAND when nand is set, and fires trueEvent or falseEvent each time
 * an input is set or Check is called.
 */
using UnityEngine;
using UnityEngine.Events;

public class UT_Gate_And : MonoBehaviour
{
    public bool inputA, inputB;

    [Header("Settings")]
    public bool nand;

    public UnityEvent trueEvent;
    public UnityEvent falseEvent;

    public void SetA(bool b)
    {
        inputA = b;
        // Re-evaluates immediately, so one of the two events fires on every set, even if the
        // result has not changed.
        Check();
    }
    public void SetB(bool b)
    {
        inputB = b;
        Check();
    }

    public void Check()
    {
        if(!nand)
        {
            if(inputA && inputB)
            {
                trueEvent.Invoke();
            }
            else
            {
                falseEvent.Invoke();
            }
        }
        else
        {
            // NAND is true unless both inputs are true. For example, A true and B false fires
            // trueEvent here, but falseEvent in AND mode.
            if(!inputA || !inputB)
            {
                trueEvent.Invoke();
            }
            else
            {
                falseEvent.Invoke();
            }
        }
    }
}
