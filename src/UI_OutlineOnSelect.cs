/*
 * Recolors the Outline on this object when the EventSystem selects, submits or deselects it, using
 * three colors set in the Inspector.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class UI_OutlineOnSelect : MonoBehaviour, ISelectHandler, ISubmitHandler, IDeselectHandler
{
    private Outline outline;
    private Color outlineColor;
    public Color selectColor;
    public Color submitColor;
    public Color deselectColor;


    // Start is called before the first frame update
    void Start()
    {
        // The Outline is cached in Start, so a select event that arrives before this object's
        // first frame finds no Outline yet.
        outline = GetComponent<Outline>();
        outlineColor = outline.effectColor;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnSelect(BaseEventData eventData)
    {
        outline.effectColor = selectColor;
    }

    public void OnSubmit(BaseEventData eventData)
    {
        outline.effectColor = submitColor;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        outline.effectColor = deselectColor;
    }

    /// <summary>
    /// Changes only the alpha of the current outline color and keeps its RGB; does nothing when no
    /// Outline was found.
    /// </summary>
    private void SetOutlineAlpha(float alpha)
    {
        if (outline == null)
        {
            return;
        }
        Color curColor = outline.effectColor;
        curColor.a = alpha;
        outline.effectColor = curColor;
    }
}
