using TMPro;
using UnityEngine;

public class EX_TextHandler : MonoBehaviour
{
    public TextMeshProUGUI text;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Every frame, logs the index of the word under the mouse, or -1 when there is none.
        Debug.Log(TMP_TextUtilities.FindIntersectingWord(text, Input.mousePosition, Camera.main));
    }
}
