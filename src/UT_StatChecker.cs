/*
 * Reads an integer statistic from the session or from the totals and compares it with
 * evaluationInteger. Each Check invokes exactly one of trueEvent and falseEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class UT_StatChecker : MonoBehaviour
{
    public bool session = true;
    public string statName;

    public Evaluation evaluation;
    public int evaluationInteger;

    public UnityEvent trueEvent;
    public UnityEvent falseEvent;

    public void Check()
    {
        int v=0;
        if (session)
        {
            v = StatManager.GetStatisticInt(StatManager.sessionStats, statName);
        }
        else
        {
            v = StatManager.GetTotalStatisticInt(statName);
        }
        if (evaluation == Evaluation.equals)
        {
            if(v == evaluationInteger)
            {
                trueEvent.Invoke();
            }
            else
            {
                falseEvent.Invoke();
            }
        }
        else if(evaluation == Evaluation.greaterThan)
        {
            // The comparison is strict: greaterThan with 3 and a value of 3 takes falseEvent.
            if (v > evaluationInteger)
            {
                trueEvent.Invoke();
            }
            else
            {
                falseEvent.Invoke();
            }
        }
        else if (evaluation == Evaluation.lesserThan)
        {
            if (v < evaluationInteger)
            {
                trueEvent.Invoke();
            }
            else
            {
                falseEvent.Invoke();
            }
        }
    }

    /// <summary>
    /// Unity stores enum fields by their numeric value, so reordering these members changes the
    /// comparison that saved components use.
    /// </summary>
    public enum Evaluation
    {
        equals,
        lesserThan,
        greaterThan
    }
}
