/*
 * Copies a target Image's color every frame onto this object's Image, its TMP_Text, or both.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_CopyColor : MonoBehaviour
{
    public Image targetImage;
    private Image curImage;
    private TMP_Text curText;
    void Start()
    {
        curImage = GetComponent<Image>();
        curText = GetComponent<TMP_Text>();
    }

    void Update()
    {
        // Either component may be missing; only the ones found in Start are updated.
        if (curImage != null)
        {
            curImage.color = targetImage.color;
        }
        if (curText != null)
        {
            curText.color = targetImage.color;
        }
    }
}
