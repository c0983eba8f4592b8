/*
 * Moves its object to last sibling every frame, so it draws above its siblings.
 */
using UnityEngine;

public class UI_KeepOnTop : MonoBehaviour
{
    void Update()
    {
        transform.SetAsLastSibling();
    }
}
