using System.Collections.Generic;
using UnityEngine;

public class UT_Null : MonoBehaviour
{
    /// <summary>
    /// Static hooks shared by every instance. Instances that wake before a handler subscribes are
    /// missed.
    /// </summary>
    public static System.Action<UT_Null> _OnAwake;

    public static System.Action<UT_Null> _OnDestroy;

    public string id;
    public List<string> data;

    // Start is called before the first frame update
    void Awake()
    {
	_OnAwake?.Invoke(this);
    }

    private void OnDestroy()
    {
	_OnDestroy?.Invoke(this);
    }
}
