/*
 * Draws a perk's icon on a SpriteRenderer, drives a shader fill from the perk's bar value and
 * shows its stack count, and destroys itself once the perk ends.
 */
using UnityEngine;
using TMPro;

public class UI_Perk_Icon : MonoBehaviour
{
    private Perk perk;
    private Material mat;
    public TMP_Text text;

    public void SetPerk(Perk p)
    {
        perk = p;
        SpriteRenderer renderer = GetComponent<SpriteRenderer>();
        // Renderer.material gives this renderer its own material instance, so each icon's fill
        // amount is separate.
        mat = renderer.material;
        renderer.sprite = perk.icon;
    }

    /// <summary>
    /// SetPerk must run before the first Update, or the null perk check destroys the icon at once.
    /// </summary>
    void Update()
    {
        if (perk == null || !perk.IsActive())
        {
            Destroy(gameObject);
            return;
        }

        mat.SetFloat("_Amount", perk.GetBarValue());

        if(perk.GetStackAmount() > 1)
        {
            text.text = perk.GetStackAmount().ToString() + "x";
        }
        else
        {
            text.text = "";
        }
    }
}
