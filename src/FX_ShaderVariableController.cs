/*
 * Each frame, including in the editor, writes the object's world position into the
 * _ObjectWorldPosition vector of the RawImage's material.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class FX_ShaderVariableController : MonoBehaviour
{
    #region Declarations
    private RawImage rendererComponent;
    #endregion

    #region Main
    private void Start()
    {
        rendererComponent = GetComponent<RawImage>();
    }

    [ExecuteInEditMode]
    private void Update()
    {
        rendererComponent.material.SetVector("_ObjectWorldPosition", transform.position);
    }
    #endregion
}
