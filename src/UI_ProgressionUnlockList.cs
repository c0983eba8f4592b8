/*
 * Lists the popups gathered this session in a panel. Start builds a fixed pool of cards from a
 * prefab. ShowMenu opens the panel through UI_LerpOpen and fills the cards. Check opens the panel
 * only when there is something to show.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UI_ProgressionUnlockList : MonoBehaviour
{
    public UI_ProgressionPopup unlockPopupAsset;
    public Transform unlockListRoot;
    private UI_LerpOpen lerpOpen;
    public int numOfCardsToGenerate = 8;
    private List<UI_ProgressionPopup> popupCards;

    public UnityEvent onShow;
    public UnityEvent onHide;

    void Start()
    {
        lerpOpen = GetComponent<UI_LerpOpen>();
        Initialize();
    }

    void Initialize()
    {
        popupCards = new List<UI_ProgressionPopup>();
        // The pool size is fixed here; ShowMenu never adds cards.
        for (int i = 0; i < numOfCardsToGenerate; i++)
        {
            UI_ProgressionPopup newCard = Instantiate(unlockPopupAsset, unlockListRoot);
            popupCards.Add(newCard);
        }
    }

    public void ShowMenu()
    {
        lerpOpen.Show();

        for (int i = 0; i < popupCards.Count; i++)
        {
            // With 8 cards and 3 session popups, cards 0 to 2 are filled and cards 3 to 7 are
            // hidden. Popups past the card count are not shown.
            if (CL_ProgressionManager.sessionPopups.Count > i)
            {
                popupCards[i].gameObject.SetActive(true);
                popupCards[i].UpdateInformation(CL_ProgressionManager.sessionPopups[i].icon, CL_ProgressionManager.sessionPopups[i].title, CL_ProgressionManager.sessionPopups[i].desc);
            }
            else
            {
                popupCards[i].gameObject.SetActive(false);
            }
        }

        onShow.Invoke();
    }

    public void HideMenu()
    {
        lerpOpen.Hide();
        onHide.Invoke();
    }

    internal void Check()
    {
        if(CL_ProgressionManager.sessionPopups.Count > 0)
        {
            ShowMenu();
        }
    }
}
