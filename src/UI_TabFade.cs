/*
 * Fades an Image, or a TMP_Text when the object has no Image, toward maximum opacity while Tab is
 * held and back toward minimum otherwise. An optional delay holds off the fade-out, and the
 * setters change both targets.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_TabFade : MonoBehaviour
{
    Image sprite;
    TMP_Text text;


    public float delayTime = 0f;
    float speed = 6;
    float maxOpacity = 1;
    float minOpacity = 0;

    // Start is called before the first frame update
    void Start()
    {
        sprite = this.gameObject.GetComponent<Image>();
        text = this.gameObject.GetComponent<TMP_Text>();
    }

    // Update is called once per frame
    void Update()
    {
        // The delay counts down in scaled time. Until it reaches zero the element does not fade
        // out, although holding Tab still fades it in.
        if(delayTime > 0)
        {
            delayTime -= Time.deltaTime;
        }
        if (sprite)
        {
            if (Input.GetKey(KeyCode.Tab))
            {
                Color curColor = sprite.color;
                // Eases by deltaTime times speed each frame. At 60 fps that is 0.1, so alpha
                // starting at 0 goes to 0.1, then 0.19, toward the maximum.
                curColor.a = Mathf.Lerp(curColor.a, maxOpacity, Time.deltaTime * speed);
                sprite.color = curColor;
            }
            else if (delayTime <= 0)
            {
                Color curColor = sprite.color;
                curColor.a = Mathf.Lerp(curColor.a, minOpacity, Time.deltaTime * speed);
                sprite.color = curColor;
            }
        }
        else if (text)
        {
            if (Input.GetKey(KeyCode.Tab))
            {
                Color curColor = text.color ;
                curColor.a = Mathf.Lerp(curColor.a, maxOpacity, Time.deltaTime * speed);
                text.color = curColor;
            }
            else if (delayTime <= 0)
            {
                Color curColor = text.color;
                curColor.a = Mathf.Lerp(curColor.a, minOpacity, Time.deltaTime * speed);
                text.color = curColor;
            }
        }
    }

    public void SetMinimumOpacity(float f)
    {
        minOpacity = f;
    }

    public void SetMaximumOpacity(float f)
    {
        maxOpacity = f;
    }
}
