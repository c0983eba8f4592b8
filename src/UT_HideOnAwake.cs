/*
 * Deactivates its own GameObject as soon as it awakes.
 */
using UnityEngine;

public class UT_HideOnAwake : MonoBehaviour
{
    private void Awake()
    {
        gameObject.SetActive(false);
    }
}
