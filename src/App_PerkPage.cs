/*
 * Runs a perk shop window on an in-game computer. It deals a seeded hand of perk cards and tracks
 * which card is chosen. On purchase it charges roaches and plays either a lever-driven injection
 * sequence or a short unstable one. Start builds the cards once, and OnEnable rebuilds the row of
 * icons for perks the player already owns. Cards call back into SelectCard and SubmitCard, and
 * selectedCard is what PurchaseSelected and both sequences read. A game flag keyed by the computer
 * ID stops that computer from dealing cards again once a perk is bought there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine;

public class App_PerkPage : MonoBehaviour
{
    public PerkPageType perkPageType;
    public enum PerkPageType { regular, unstable }
    public List<Perk> perks;
    public App_PerkPage_Card cardAsset;
    public Transform cardParent;
    public GameObject perksNotAvailableScreen;


    public Image iconAsset;
    public Transform iconParent;

    /// <summary>
    /// Every card dealt by GenerateCards. It stays empty when this computer's perk flag is already
    /// set, which is why Update checks the count before indexing it.
    /// </summary>
    List<App_PerkPage_Card> cards;
    /// <summary>
    /// The card last submitted. Purchases and both sequences act on it, and SelectCard leaves its
    /// highlight untouched.
    /// </summary>
    App_PerkPage_Card selectedCard;

    public Button purchaseButton;
    public OS_Window fulfillmentWindow;

    public int minCards = 1;
    public int maxCards = 3;

    OS_Window window;
    string id;
    OS_Manager os;

    /// <summary>
    /// Roach count seen at the last refresh. A change makes Update recheck affordability on every
    /// card.
    /// </summary>
    int lastRoaches;
    /// <summary>
    /// Set by PurchaseSelected so that later roach changes no longer reshuffle the card highlights.
    /// This includes the deduction made by buying.
    /// </summary>
    bool fullfilled;

    void Start()
    {
        window = GetComponent<OS_Window>();
        id = System.Guid.NewGuid().ToString();

        cards = new List<App_PerkPage_Card>();
        os = window.os;

        lastRoaches = CL_GameManager.roaches;

        GenerateCards();
        CheckIronKnuckle();
    }
    private void OnEnable()
    {
        // On the first activation OnEnable runs before Start, while window is still null. The
        // competitive check is therefore left to Start and only repeats here on later re-enables.
        GenerateIcons();
        if (window != null)
            CheckIronKnuckle();
    }


    void CheckIronKnuckle()
    {
        // In competitive mode the message offers only a Quit button, and PurchaseSelected refuses
        // to buy as well.
        if (SettingsManager.settings.g_competitive)
        {
            Message_Manager.Message_Packet mPack = new Message_Manager.Message_Packet();
            mPack.type = "default";
            mPack.closeText = "Quit";
            mPack.closeFunction = window.CloseApp;
            mPack.message = "You are playing in IRON KNUCKLE mode. No perks for you!";
            mPack.screenPos = new Vector2(0, 0);

            window.os.messageManager.CreateMessage(mPack);

          
        }
    }


    void Update()
    {
        if (!fullfilled)
        {
            // When the balance changes, selection falls back to the first card and each card
            // recomputes whether it is affordable. For example, a 5-roach card turns red when
            // roaches drop from 6 to 4.
            if (lastRoaches != CL_GameManager.roaches && cards.Count > 0)
            {
                selectedCard = cards[0];

                for(int i = 0; i < cards.Count; i++)
                {
                    var card = cards[i];

                    if (i == 0)
                        card.SelectCard();
                    else
                        card.DeselectCard();

                    card.UpdateCard();
                }

                lastRoaches = CL_GameManager.roaches;
            }
        }
    }

    void GenerateCards()
    {
        // A true flag means a perk was already bought on this computer, so no cards are dealt and
        // cards stays empty.
        var game = CL_GameManager.GetGameFlag("recieved-" + os.worldInterface.computerID + "-perk");

        if(game != null)
        {
            if (game.state)
            {
                return;
            }
        }


        // Seeding from the computer makes the same machine deal the same cards each time. A seed
        // of -1 leaves Unity's random state as it is.
        if (os.worldInterface.GetSeed() != -1)
        {
            Random.InitState(os.worldInterface.GetSeed());
        }

        // The int overload of Random.Range excludes its upper bound, hence the +1. With 1 and 3
        // this yields 1, 2 or 3 cards.
        int cardAmount = Random.Range(minCards, maxCards+1);
        List<Perk> possibles = new List<Perk>();

        possibles.AddRange(CL_AssetManager.GetFullCombinedAssetDatabase().perkAssets);

        // Walks backwards so that RemoveAt does not shift entries still to be checked. Only perks
        // from the pool matching this page type remain.
        for(int i = possibles.Count-1; i >= 0; i--)
        {
            if(perkPageType == PerkPageType.regular)
            {
                if (possibles[i].spawnPool != Perk.PerkPool.regular)
                {
                    possibles.RemoveAt(i);
                }
            }
            else if (perkPageType == PerkPageType.unstable)
            {
                if (possibles[i].spawnPool != Perk.PerkPool.unstable)
                {
                    possibles.RemoveAt(i);
                }
            }
        }

        for(int i = 0; i < cardAmount; i++)
        {
            var card = Instantiate(cardAsset, cardParent.position, Quaternion.identity, cardParent).GetComponent<App_PerkPage_Card>();
            bool cardCompatible = false;
            Perk p = null;

            int iterations = 0;

            // Draws up to 100 times. If no draw fits, the last drawn perk is used anyway.
            while (!cardCompatible && iterations < 100)
            {
                iterations++;
                p = possibles[Random.Range(0, possibles.Count)];

                if (!p.CanSpawn())
                {
                    Debug.Log("Found perk which can't spawn." + p.name);
                    continue;
                }
                else
                {

                    // Unstable pages accept any spawnable perk, whatever it costs.
                    if (perkPageType == PerkPageType.unstable)
                    {
                        cardCompatible = true;
                        continue;
                    }

                    // On regular pages every card but the last must be free and the last must cost
                    // something. With three cards, the first two cost 0 and the third is paid; a
                    // single card must be paid.
                    if (i < cardAmount-1)
                    {
                        if (p.cost == 0)
                        {
                            cardCompatible = true;
                            continue;
                        }
                    }
                    else
                    {
                        if (p.cost > 0)
                        {
                            cardCompatible = true;
                            continue;
                        }
                    }
                }
            }

            // Removing the pick keeps a perk from appearing twice on one page.
            possibles.Remove(p);


            // Works on a copy so that the cost changes below do not alter the shared perk asset.
            p = Instantiate(p);

            int costAdd = 0;

            // Above an ascent of 2000 the price rises by one for every further 200. At an ascent
            // of 2500 the surcharge is 2, so a 3-roach perk costs 5. Free perks are raised too,
            // and the result is capped at 99.
            if(CL_GameManager.gMan.GetPlayerAscent() > 2000)
            {
                costAdd = Mathf.RoundToInt((CL_GameManager.gMan.GetPlayerAscent() - 2000) / 200);
            }

            p.cost += costAdd;
            p.cost = Mathf.Min(p.cost, 99);

            card.Initialize(this, p);
            cards.Add(card);
        }

        // The first card starts submitted, so a selection exists before the player clicks
        // anything.
        SubmitCard(cards[0]);
    }


    void GenerateIcons()
    {
        // Clears the icons from the previous build. Destroy takes effect at the end of the frame.
        foreach (Transform transform in iconParent.transform)
        {
            GameObject.Destroy(transform.gameObject);
        }

        var perks = CL_GameManager.gMan.localPlayer.perks;

        if (perks.Count == 0)
        {
            return;
        }

        for(int i = 0; i < perks.Count; i++)
        {
            Image img = Instantiate(iconAsset, iconParent.position, Quaternion.identity, iconParent);
            img.sprite = perks[i].icon;
            img.GetComponent<Tooltip>().tip = perks[i].title + "\n<color=\"grey\">" + perks[i].description + "</color>";

            // A count label appears only for stacks above one, for example x3.
            if(perks[i].GetStackAmount() > 1)
            {
                img.GetComponentInChildren<TMP_Text>().text = string.Format("x{0}", perks[i].GetStackAmount());
            }
        }
    }


    public void SelectCard(App_PerkPage_Card selection)
    {
        // Hovering highlights the hovered card and dims the rest. The submitted card's look is
        // left alone so the committed choice stays visible.
        foreach(App_PerkPage_Card card in cards)
        {
            if(card != selection)
            {
                if(card != selectedCard)
                {
                    card.DeselectCard();

                }
            }
            else
            {
                if(card != selectedCard)
                {
                    card.SelectCard();
                }
            }

            card.UpdateCard();
        }
    }

    public void SubmitCard(App_PerkPage_Card selection)
    {
        // Commits one card: it gets the submitted look and becomes selectedCard, and all the
        // others are dimmed.
        foreach (App_PerkPage_Card card in cards)
        {
            if (card != selection)
            {
                card.DeselectCard();
            }
            else
            {
                card.SubmitCard();
                selectedCard = selection;
            }

   
            card.UpdateCard();
        }
    }

    public void PurchaseSelected()
    {
        // With no selection, in competitive mode, or with too few roaches, the purchase ends with
        // no effect.
        if (selectedCard == null || SettingsManager.settings.g_competitive)
            return;

        if (!selectedCard.CanAfford())
        {
            return;
        }

        // Set before BuyCard deducts roaches so that Update does not react to that drop.
        fullfilled = true;

        // The other cards are disabled and every card is locked, so later clicks and highlight
        // calls on them do nothing.
        foreach (App_PerkPage_Card card in cards)
        {
            if (card != selectedCard)
            {
                card.DisableCard();
            }
            else
            {
                card.BuyCard();
            }

            card.LockCard();
            card.UpdateCard();
        }

        purchaseButton.interactable = false;
        // An empty computer ID skips the flag, so such a computer will deal cards again.
        if(os.worldInterface.computerID != "")
        {
            CL_GameManager.SetGameFlag("recieved-" + os.worldInterface.computerID + "-perk", true);
        }
        

        if(perkPageType == PerkPageType.regular)
        {
            StartCoroutine(StandardPurchaseSequence());
            os.audioClipHandler.PlaySound("perk:buy");
        }
        else if (perkPageType == PerkPageType.unstable)
        {
            StartCoroutine(UnstablePurchaseSequence());
        }
    }


    IEnumerator StandardPurchaseSequence()
    {
        os.audioClipHandler.PlaySound("os:error");

        // Unity treats a destroyed object as null, so this loop waits until the fulfilment window
        // has been closed.
        var confirm = os.CreateAppWindow(fulfillmentWindow, window.id + "-purchase");

        while (confirm != null)
        {
            yield return null;
        }

        os.cameraControl.EndTakeover();

        // Input to the computer stops, and the next loop waits for the camera takeover to finish
        // before the player gets control.
        os.SetInteractable(false);

        while(os.cameraControl.isTakingOver)
        {

            yield return null;
        }

        // The player cannot move but can look around. hands[0] is pinned and hands[1] is freed,
        // and only the 'Injection-Lever' interaction is whitelisted.
        ENT_Player.playerObject.Lock();
        ENT_Player.playerObject.UnlockCamera();

        ENT_Player.playerObject.hands[0].SetLocked(true);
        ENT_Player.playerObject.hands[1].SetLocked(false);
        os.canControl = false;

        os.worldInterface.lever.SetInteractable(true);
        ENT_Player.playerObject.SetInteractWhitelist(new List<string>() {"Injection-Lever"});
        
        // Each frame until the lever is pulled, hands[0] is held at its rest position with the
        // normal sprite at 0.8 scale.
        while(!os.worldInterface.systemData.leverPulled)
        {
            ENT_Player.playerObject.hands[0].MoveTo(os.worldInterface.handPositions[0].position);
            ENT_Player.playerObject.hands[0].SetSprite(ENT_Player.playerObject.hands[0].normalSprite);
            ENT_Player.playerObject.hands[0].handModel.transform.localScale = Vector3.one * 0.8f;
            yield return null;
        }
        Debug.Log(os.worldInterface.systemData.leverPulled);
        ENT_Player.playerObject.hands[1].SetLocked(true);


        // Half a second of the grab pose on the lever before the injection fires.
        float timer = 0;

        while(timer < 0.5f)
        {
            ENT_Player.playerObject.hands[0].MoveTo(os.worldInterface.handPositions[0].position);
            ENT_Player.playerObject.hands[0].SetSprite(ENT_Player.playerObject.hands[0].normalSprite);
            ENT_Player.playerObject.hands[0].handModel.transform.localScale = Vector3.one * 0.8f;
            ENT_Player.playerObject.hands[1].MoveTo(os.worldInterface.lever.transform.GetChild(0).transform.position);
            ENT_Player.playerObject.hands[1].SetSprite(ENT_Player.playerObject.hands[0].grabSprite);
            ENT_Player.playerObject.hands[1].handModel.transform.localScale = Vector3.one * 0.8f;
            timer += Time.deltaTime;
            yield return null;
        }

        // The lever is switched off and reset and the whitelist is lifted, so the lever cannot be
        // pulled again.
        os.worldInterface.lever.SetInteractable(false);
        os.worldInterface.lever.SetState(false);

        ENT_Player.playerObject.StopInteractWhitelist();


        window.os.audioClipHandler.PlaySound("perk:inject");

        // The injection deals 5 nonlethal damage, sets the grip strength of hands[0] to 0.5, and
        // gives the player a fresh copy of the chosen perk.
        CL_GameManager.gMan.localPlayer.Damage(5, "nonlethal");
        CL_GameManager.gMan.localPlayer.hands[0].SetGripStrength(0.5f);
        CL_GameManager.gMan.localPlayer.AddPerk(Instantiate(selectedCard.perk), 1);

        // A 'pilled' buff capped at 0.5 that decays at a rate of 0.05. It is built now but only
        // applied after the animation.
        BuffContainer newBuff = new BuffContainer();
        newBuff.loseOverTime = true;
        newBuff.loseRate = 0.05f;
        newBuff.buffs = new List<BuffContainer.Buff>();
        newBuff.buffs.Add(new BuffContainer.Buff() { id = "pilled", maxAmount = 0.5f });
        newBuff.SetMultiplier(1);
        newBuff.Initialize();


        os.worldInterface.GetEventController().PlayEvent("injector-plunge");

        CL_UIManager.instance.SetVignette("bloodied", 1f);


        // Two more half-second phases follow: hands[0] opens, then returns to normal, while
        // hands[1] stays on the lever.
        timer = 0;

        while (timer < 0.5f)
        {
            ENT_Player.playerObject.hands[0].MoveTo(os.worldInterface.handPositions[0].position);
            ENT_Player.playerObject.hands[0].SetSprite(ENT_Player.playerObject.hands[0].openSprite);
            ENT_Player.playerObject.hands[0].handModel.transform.localScale = Vector3.one * 0.8f;
            ENT_Player.playerObject.hands[1].MoveTo(os.worldInterface.lever.transform.GetChild(0).transform.position);
            ENT_Player.playerObject.hands[1].SetSprite(ENT_Player.playerObject.hands[0].grabSprite);
            ENT_Player.playerObject.hands[1].handModel.transform.localScale = Vector3.one * 0.8f;
            yield return null;
            timer += Time.deltaTime;
        }

        timer = 0;

        while (timer < 0.5f)
        {
            ENT_Player.playerObject.hands[0].MoveTo(os.worldInterface.handPositions[0].position);
            ENT_Player.playerObject.hands[0].SetSprite(ENT_Player.playerObject.hands[0].normalSprite);
            ENT_Player.playerObject.hands[0].handModel.transform.localScale = Vector3.one * 0.8f;
            ENT_Player.playerObject.hands[1].MoveTo(os.worldInterface.lever.transform.GetChild(0).transform.position);
            ENT_Player.playerObject.hands[1].SetSprite(ENT_Player.playerObject.hands[0].grabSprite);
            ENT_Player.playerObject.hands[1].handModel.transform.localScale = Vector3.one * 0.8f;
            timer += Time.deltaTime;
            yield return null;
        }

        ENT_Player.playerObject.hands[0].SetLocked(false);
        ENT_Player.playerObject.hands[1].SetLocked(false);

        CL_GameManager.gMan.localPlayer.curBuffs.AddBuff(newBuff);

        // Rebuilds the icon row so the new perk shows.
        GenerateIcons();

        yield return new WaitForSeconds(0.5f);

        CL_UIManager.instance.SetVignetteTarget("bloodied", 0f);

        CL_AchievementManager.SetAchievementValue("ACH_GETPERK", true);

        os.Deactivate();

    }



    /// <summary>
    /// Skips the fulfilment window and the lever. After two short pauses it grants the perk and the
    /// same buff at once, then re-enables input to the computer and calls Deactivate.
    /// </summary>
    IEnumerator UnstablePurchaseSequence()
    {
        ///Fullfill the perk
        

        os.SetInteractable(false);

        yield return new WaitForSeconds(0.1f);

        os.audioClipHandler.PlaySound("os:error");
        CL_AchievementManager.SetAchievementValue("ACH_GETUNSTABLEPERK", true);


        yield return new WaitForSeconds(0.1f);

        window.os.audioClipHandler.PlaySound("perk:unstable-inject");
        CL_GameManager.gMan.localPlayer.AddPerk(Instantiate(selectedCard.perk), 1);

        BuffContainer newBuff = new BuffContainer();
        newBuff.loseOverTime = true;
        newBuff.loseRate = 0.05f;
        newBuff.buffs = new List<BuffContainer.Buff>();
        newBuff.buffs.Add(new BuffContainer.Buff() { id = "pilled", maxAmount = 0.5f });
        newBuff.SetMultiplier(1);
        newBuff.Initialize();


        os.worldInterface.GetEventController().PlayEvent("buy-perk");

        CL_UIManager.instance.SetVignette("bloodied", 1f);

        CL_GameManager.gMan.localPlayer.curBuffs.AddBuff(newBuff);

        GenerateIcons();

        yield return new WaitForSeconds(0.5f);
        CL_UIManager.instance.SetVignetteTarget("bloodied", 0f);

        os.SetInteractable(true);

        os.Deactivate();
    }

}
