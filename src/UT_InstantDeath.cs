/*
 * Kills a GameEntity entering this trigger when its collider's tag matches an entry in
 * triggerTags, passing type to Kill.
 */
using Febucci.UI.Core.Parsing;
using UnityEngine;

public class UT_InstantDeath : MonoBehaviour
{
    public string[] triggerTags = new string[] { "Player" };
    public string type;

    private void OnTriggerEnter(Collider other)
    {
        // The loop keeps going after a match, so a tag listed twice calls Kill twice.
        foreach (string item in triggerTags)
        {
            if (other.tag == item)
            {
                GameEntity d = other.GetComponent<GameEntity>();
                if (d != null)
                {
                    d.Kill(type);
                }
            }
        }
    }
}
