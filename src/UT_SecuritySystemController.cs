using UnityEngine;

/// <summary>
/// Holds no state and does nothing in Start or Update.
/// </summary>
public class UT_SecuritySystemController : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
