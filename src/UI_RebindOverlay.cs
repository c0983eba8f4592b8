using UnityEngine;

public class UI_RebindOverlay : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Reacts to the frame Cancel is released, not pressed.
        if (InputManager.GetButton("Cancel").Up)
        {
        }
    }
}
