/*
 * Keeps a running count and tests it against an ordered list of objectives. Each objective shows
 * its progress in the objective viewer, raises events and headers, and reports whether its target
 * is reached. The loop stops at the first incomplete objective, so a later objective is shown and
 * checked only once all earlier ones are done.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CH_ChallengeCounter : MonoBehaviour
{
    public int counter = 0;

    public List<ObjectiveCounter> objectives;

    private void Start()
    {
        // The first check uses the starting counter; at 0 it shows the first objective without
        // firing progress events.
        CheckCounter();
    }

    public void AddToCounter(int i)
    {
        counter += i;

        CheckCounter();
    }

    public void CheckCounter()
    {
        foreach(ObjectiveCounter o in objectives)
        {
            if(!o.CheckCompletion(counter))
            {
                return;
            }
        }
    }

    [System.Serializable]
    public class ObjectiveCounter
    {
        public string objectiveTitle;
        public string objectiveDesc;
        public string progressHeaderDesc;
        public string finishedHeaderDesc;
        public int targetAmount;
        public UnityEvent counterSuccessEvent;
        public UnityEvent counterProgressEvent;
        private bool hasCompleted = false;
        /// <summary>
        /// Starts at -1 so the first check always refreshes the display, even for a count of 0.
        /// </summary>
        private int currentCounter = -1;
        public int bonusScore = 0;
        public int extraScore = 0;


        public bool CheckCompletion(int i)
        {
            string s = GetDescString(objectiveDesc, i);

            string color = "yellow";

            // The success event fires once; hasCompleted blocks repeats and also stops later
            // progress updates.
            if(i >= targetAmount && !hasCompleted)
            {
                hasCompleted = true;
                counterSuccessEvent.Invoke();
                color = "green";
                UI_ObjectiveViewer.CreateOrUpdateObjective(objectiveTitle, objectiveTitle ?? "" , "<color=" + color + ">" + s + "</color>", true);
                if (finishedHeaderDesc != "")
                {
                    var header = GetDescString(finishedHeaderDesc, i);
                    CL_UIManager.instance.ascentHeader.ShowText(header);
                }
                UI_ObjectiveViewer.PlayEarnSound();
            }
            if (!hasCompleted && i != currentCounter)
            {
                UI_ObjectiveViewer.CreateOrUpdateObjective(objectiveTitle, objectiveTitle ?? "", "<color=" + color + ">" + s + "</color>", true);
        

                // A count of 0 refreshes the text but shows no header and fires no progress event.
                if (i != 0)
                {
                    if (progressHeaderDesc != "")
                    {
                        var header = GetDescString(progressHeaderDesc, i);
                        CL_UIManager.instance.ascentHeader.ShowText(header);
                    }
                    counterProgressEvent.Invoke();
                }
            }
            currentCounter = i;

            return hasCompleted;
        }

        /// <summary>
        /// Fills {count}, {goal} and {remain}. With targetAmount 5 and i 3, "{count}/{goal},
        /// {remain} left" becomes "3/5, 2 left"; remain goes negative once i passes the goal.
        /// </summary>
        public string GetDescString(string s, int i)
        {
            int remain = targetAmount - i;

            s = s.Replace("{count}", i.ToString()).Replace("{goal}", targetAmount.ToString()).Replace("{remain}", remain.ToString());

            return s;
        }
    }
}
