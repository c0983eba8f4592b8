/*
 * Lets any GameObject carry a list of free-form string tags through an ObjectTagger component.
 * Static helpers report whether an object has any of a given set of tags.
 */
using System.Collections.Generic;
using UnityEngine;

/*
 * The object tagger allows you to tag any arbitrary object so it's recognized specifically in colliders
 * 
 */
public class ObjectTagger : MonoBehaviour
{
    public List<string> tags = new();

    public bool HasTag(string t)
    {
        return tags.Contains(t);
    }

    /// <summary>
    /// Returns true on the first tag found; an empty array gives false.
    /// </summary>
    public bool HasTagInList(string[] strings)
    {
        foreach(var check in strings)
        {
            if(tags.Contains(check))
            {
                return true;
            }
        }

        return false;
    }

    public static bool TagCheck(GameObject checkObject, string[] triggerTags)
    {
        // Objects without an ObjectTagger component never match.
        var tagger = checkObject.GetComponent<ObjectTagger>();

        if(tagger != null && tagger.HasTagInList(triggerTags))
        {
            return true;
        }

        return false;
    }

    public static bool TagCheck(GameObject checkObject, string tag)
    {
        return TagCheck(checkObject, new string[] { tag });
    }

    public static bool TagCheck(GameObject checkObject, string[] triggerTags, out ObjectTagger tagger)
    {
        // tagger is set even when false is returned: it is null if the object has no ObjectTagger,
        // or the component itself when none of the tags matched.
        tagger = checkObject.GetComponent<ObjectTagger>();

        if (tagger != null && tagger.HasTagInList(triggerTags))
        {
            return true;
        }

        return false;
    }
}
