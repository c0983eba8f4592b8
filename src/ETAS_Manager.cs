using UnityEngine;

public class ETAS_Manager : MonoBehaviour
{
    /// <summary>
    /// Static and shared by all instances; whichever instance updates last sets it.
    /// </summary>
    static bool onTop;

    public static bool isOnTop { get { return onTop; } }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        onTop = IsOnTop();
    }

    bool IsOnTop()
    {
        // True when this object is the last sibling, which Unity UI draws on top, or when it has
        // no parent.
        return transform.parent != null ? transform.GetSiblingIndex() == transform.parent.childCount - 1 : true;
    }
}
