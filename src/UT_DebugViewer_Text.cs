/*
 * Draws a screen-space text label at this object's position plus offset every frame while debug
 * view is on or alwaysShow is set; the setters let events change text, colour and size.
 */
using UnityEngine;




public class UT_DebugViewer_Text : MonoBehaviour
{

    public string text = "Debug Text";
    public float size = 14f;
    public Color color = Color.white;
    public bool alignToCenter = true;
    public Vector3 offset;
    public bool alwaysShow;

    // Update is called once per frame
    void Update()
    {
        if (CL_UIManager.debug || alwaysShow)
        {
            CL_DebugView.draw.Label2D(transform.position + offset, text, size, alignToCenter ? Drawing.LabelAlignment.Center : Drawing.LabelAlignment.BottomLeft, color);
        }
    }

    public void SetText(string t){
        text = t;
    }

    public void SetColor(string c){
        // The out argument always overwrites color, even when the string fails to parse.
        ColorUtility.TryParseHtmlString(c, out color);
    }

    public void SetColor(Color c){
        color = c;
    }

    public void SetSize(float s){
        size = s;
    }


}
