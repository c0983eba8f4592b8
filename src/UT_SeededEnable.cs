/*
 * Deactivates its own GameObject on enable unless WorldLoader reports a custom seed.
 */
using UnityEngine;

public class UT_SeededEnable : MonoBehaviour
{
    private void OnEnable()
    {
        CheckStatus();
    }

    public void CheckStatus()
    {
        if (!WorldLoader.customSeed)
        {
            gameObject.SetActive(false);
        }
    }
}
