/*
 * Drives one perk card in the shop. Initialize fills it from a perk, and pointer and navigation
 * events are forwarded to the owning page's SelectCard and SubmitCard. The page then calls the
 * visual methods to highlight, dim, disable, lock or mark the card bought. Three flags gate this:
 * active is cleared by DisableCard, locked is set by LockCard, and canSubmit is recomputed by
 * UpdateCard from whether the player has enough roaches. While any flag blocks, input and the
 * select, deselect and submit visuals do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;

public class App_PerkPage_Card : MonoBehaviour, ISelectHandler, ISubmitHandler, IPointerClickHandler
{
    public Perk perk;

    Button button;
    App_PerkPage perkPage;
    /// <summary>
    /// Cleared only by DisableCard and never set back to true.
    /// </summary>
    bool active = true;
    Tooltip tooltip;

    /// <summary>
    /// Recomputed by UpdateCard. It is false when the card is inactive, locked or unaffordable.
    /// </summary>
    bool canSubmit = true;
    public TMP_Text titleText;
    public TMP_Text costText;
    public Transform costRoot;
    public Transform purchasedText;
    bool locked = false;

    public Image cardArt;
    public Image frameArt;
    public Outline outline;
    void Update()
    {
    }

    public void Initialize(App_PerkPage page, Perk p)
    {
        button = GetComponent<Button>();
        tooltip = GetComponent<Tooltip>();

        purchasedText.gameObject.SetActive(false);

        perkPage = page;
        perk = p;

        tooltip.tip = perk.title + "\n<color=\"grey\">" + perk.description + "</color>"; 

        cardArt.sprite = perk.perkCard;
        frameArt.sprite = perk.perkFrame;

        titleText.text = perk.title;

        UpdateCard();
    }

    public void CheckCost()
    {
        if (locked)
            return;

        if (!active)
            return;

        // Free perks hide the cost display entirely rather than showing 0.
        if (perk.cost > 0)
        {
            costText.text = perk.cost.ToString();
        }
        else
        {
            costRoot.gameObject.SetActive(false);
        }
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if (locked)
            return;

        if (!active)
            return;


        if (!canSubmit)
            return;

        Submit();
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (locked)
            return;

        if (!active)
            return;

        if (!canSubmit)
            return;

        Select();
    }

    public void Select()
    {
        if (locked)
            return;

        if (!active)
			return;

        if (!canSubmit)
            return;

        OS_Manager.activeComputer.audioClipHandler.PlaySound("perk:highlight");
        perkPage.SelectCard(this);
    }

    public void Submit()
    {
        if(locked)
            return;

        if (!active)
			return;

		if (!canSubmit)
			return;

		OS_Manager.activeComputer.audioClipHandler.PlaySound("perk:select");
        perkPage.SubmitCard(this);
	}

    public void OnPointerClick(PointerEventData eventData)
    {

        if (locked)
            return;

        if (!active)
			return;

		if (!canSubmit)
			return;

		Submit();
	}

    public void SubmitCard()
    {

        if (locked)
            return;

        if (!active)
			return;

		if (!canSubmit)
			return;

		cardArt.color = Color.white;
        frameArt.color = Color.white;
        titleText.color = Color.red;
        outline.effectColor = Color.red;
        // DOComplete finishes any running tweens first, so repeated clicks do not stack punches
        // and scales.
        transform.DOComplete();
        transform.DOScale(1, 0.2f);
        transform.DOPunchRotation(new Vector3(0, 0, 1), 0.5f, 10);
        transform.DOPunchScale(Vector3.one * 0.05f, 0.2f, 10);
    }

    public void SelectCard()
    {

        if (locked)
            return;

        if (!active)
			return;

		if (!canSubmit)
			return;

		cardArt.color = Color.white;
        frameArt.color = Color.white;
        titleText.color = Color.white;
        outline.effectColor = Color.clear;
        transform.DOComplete();
        transform.DOScale(1, 0.2f);
        transform.DOPunchRotation(new Vector3(0, 0, 1), 0.5f, 10);

    }

    public void DeselectCard()
    {

        if (locked)
            return;

        if (!active)
			return;

		if (!canSubmit)
			return;

		// Dimmed cards shrink to 0.95, while selected and submitted cards return to full size.
		cardArt.color = Color.grey;
        frameArt.color = Color.grey;
        outline.effectColor = Color.clear;
        transform.DOComplete();
        titleText.color = Color.grey;
        transform.DOScale(0.95f, 0.2f);
    }

    public void DisableCard()
    {
        active = false;
        titleText.color = Color.red;
        transform.DOComplete();
        cardArt.color = Color.red;
        frameArt.color = Color.red;
    }

    public void LockCard()
    {
        locked = true;
        transform.DOComplete();

        transform.DOScale(1f, 0.2f);
    }

    /// <summary>
    /// Not gated by the flags. The page checks CanAfford before calling it.
    /// </summary>
    public void BuyCard()
    {
        purchasedText.gameObject.SetActive(true);
        purchasedText.localScale = Vector3.zero;
        transform.DOComplete();
        purchasedText.DOScale(1f, 0.5f);
        transform.DOPunchRotation(new Vector3(0, 0, 2), 0.5f, 10);
        CL_GameManager.AddRoaches(-perk.cost);
    }


    public void UpdateCard()
    {
		// Called before the checks below, though CheckCost itself does nothing once the card is
		// inactive or locked.
		CheckCost();

        if (!active)
        {
            canSubmit = false;
            return;
        }

        if (locked)
        {
            canSubmit = false;
            return;
        }

        // With 4 roaches, a 5-roach card turns red and refuses input. This method does not undo
        // the red tint when roaches rise; only a later select or deselect call does.
        if (CL_GameManager.roaches < perk.cost)
		{
			cardArt.color = Color.red;
			frameArt.color = Color.red;
			titleText.color = Color.red;
			canSubmit = false;
		}
        else
        {
            canSubmit = true;
        }
    }

    public bool CanAfford()
    {
        // Uses the same comparison as UpdateCard, so equal roaches and cost count as affordable.
        return CL_GameManager.roaches >= perk.cost;
    }
}
