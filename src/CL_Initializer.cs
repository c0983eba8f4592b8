/*
 * Builds the asset manager in Awake, ordered early to precede other scripts.
 */
using UnityEngine;

[DefaultExecutionOrder(-2000)]
public class CL_Initializer : MonoBehaviour
{
    private void Awake()
    {
        CL_AssetManager.InitializeAssetManager();
    }
}
