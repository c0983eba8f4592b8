/*
 * Runs a save screen inside an in-game computer window: each open shows the first menu, lists disk
 * save counts per computer and builds one card per inserted disk. ChangeMenu and UpdateSaveText
 * work as a pair, each switch rebuilding text and cards and then steering between the "reformat"
 * and "nodisks" panels by disk count. StartReformat, after confirmation, turns every inserted disk
 * into save capacity for this computer, wipes the disks and starts PurchaseSequence, a timed run
 * of windows, fades and player healing during which busy blocks ChangeMenu and StartReformat.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

public class App_SavePage : MonoBehaviour
{
    public Button purchaseButton;
    public TMP_Text floppyText;
    public Transform diskCardParent;
    public App_SavePage_DiskCard cardPrefab;
    /// <summary>
    /// ChangeMenu matches names here; OnOpen shows the first entry, so at least one is required.
    /// </summary>
    public List<Menu> menus;

    public OS_Window fulfillmentWindow;
    public OS_Window scanWindow;
    public OS_Window scanFinishWindow;

    /// <summary>
    /// Cards currently built for inserted disks; UpdateSaveText destroys and rebuilds them on each
    /// call.
    /// </summary>
    private List<App_SavePage_DiskCard> diskCards = new List<App_SavePage_DiskCard>();

    public GameObject noDisksDetected;
    public AudioClip finishMindscanSound;
    private OS_Window window;
    private string currentMenu = "main";
    private bool busy = false;

    [System.Serializable]
    public class Menu
    {
        public string name;
        public GameObject windowObject;
        public Selectable firstSelect;
    }

    void Awake()
    {
        window = GetComponent<OS_Window>();
        // Subscribing here means every open, not only the first, resets the panel and refreshes
        // the save listing.
        window.openAction += OnOpen;
        
    }

    void OnOpen()
    {
        Debug.Log("Opened!");
        ChangeMenu(menus[0].name);
        UpdateSaveText();
        CheckIronKnuckle();
    }

    void CheckIronKnuckle()
    {
        // Competitive setting: the message's only button, Quit, calls CloseApp.
        if (SettingsManager.settings.g_competitive)
        {
            Message_Manager.Message_Packet message_Packet_IK = new Message_Manager.Message_Packet();
            message_Packet_IK.type = "default";
            message_Packet_IK.closeText = "Quit";
            message_Packet_IK.closeFunction = window.CloseApp;
            message_Packet_IK.message = "You are playing in IRON KNUCKLE mode. Saves are not available.";
            message_Packet_IK.screenPos = new Vector2(0, 0);
            window.os.messageManager.CreateMessage(message_Packet_IK);
        }
    }

    void UpdateSaveText()
    {
        List<CL_SaveManager.SaveState> floppies = CL_SaveManager.GetAllSaveStatesByType(CL_SaveManager.SaveState.SaveType.disk);
        string baseText = "SAVES | <mspace=5>";

        int externalAmounts = 0;
        string externalText = "";

        if (floppies.Count > 0)
        {
            foreach (CL_SaveManager.SaveState saveState in floppies)
            {
                if (window.os.worldInterface != null)
                {
                    // Saves belonging to this computer go straight into the main text; others are
                    // collected separately. Nothing is added when worldInterface is null, leaving
                    // only the prefix.
                    if (saveState.id == window.os.worldInterface.computerID)
                    {
                        baseText += $"{saveState.id}:<color=red>{saveState.amount}</color> ";
                    }
                    else
                    {
                        externalText += $"{saveState.id}:<color=red>{saveState.amount}</color> ";
                        externalAmounts += saveState.amount;
                    }
                }
            }
            // Other computers' entries appear only when their amounts add above zero; if all are 0
            // they are left out.
            if (externalAmounts > 0)
            {
                baseText += externalText;
            }
        }
        else
        {
            baseText += "NO BACKUP DATA FOUND";
        }
        floppyText.text = baseText;

        //Populate disks here
        if (diskCards.Count > 0)
        {
            for (int i = diskCards.Count - 1; i >= 0; i--)
            {
                Destroy(diskCards[i].gameObject);
            }
            diskCards.Clear();
        }

        List<Item> disks = OS_Manager.activeComputer.GetDiskController().GetDisks();

        foreach (Item item in disks)
        {
            App_SavePage_DiskCard newCard = Instantiate(cardPrefab, diskCardParent);
            string name = "Untitled Disk";
            int capacity = 1;

            // Each data string is read as key:value and the text between the first and second
            // colon is taken; e.g. "capacity:3" gives 3. Missing keys keep "Untitled Disk" and
            // capacity 1.
            foreach (string data in item.data)
            {
                if (data.Contains("name:"))
                {
                    name = data.Split(':')[1];
                }
                else if (data.Contains("capacity:"))
                {
                    capacity = int.Parse(data.Split(':')[1]);
                }
            }

            newCard.Initialize(name, capacity);

            diskCards.Add(newCard);
        }

        // Keeps the panel consistent with the hardware: with no disks the reformat panel is
        // swapped for nodisks, and back again once a disk appears.
        if (disks.Count == 0)
        {
            if (currentMenu == "reformat") { ChangeMenu("nodisks"); }
        }
        else
        {
            if (currentMenu == "nodisks") { ChangeMenu("reformat"); }
        }
    }

    public void AddSave(int capacity = 1)
    {
        // Records a disk-type save for this computer's ID with the given capacity, then saves the
        // session and refreshes the listing.
        CL_SaveManager.CreateOrUpdateSaveState(window.os.worldInterface.computerID, "disk", CL_SaveManager.SaveState.SaveType.disk, capacity, true);
        CL_SaveManager.instance.SaveSession(false, false, true, "diskbackup", true);
        UpdateSaveText();
    }

    public void LoadSave()
    {
        // The computer OS is deactivated before the disk save stored under this computer's ID is
        // loaded.
        window.os.Deactivate();

        CL_SaveManager.LoadSave(CL_SaveManager.GetSaveStateByID(window.os.worldInterface.computerID, CL_SaveManager.SaveState.SaveType.disk), null);
    }

    public void StartReformat()
    {
        if (busy || SettingsManager.settings.g_competitive)
        {
            return;
        }
        // The disk list is captured now, so the closures below work on the disks present when the
        // prompt opened.
        List<Item> disks = window.os.GetDiskController().GetDisks();
        Message_Manager.Message_Packet message_Packet_Proceed = new Message_Manager.Message_Packet();
        message_Packet_Proceed.type = "default";
        message_Packet_Proceed.closeText = "Proceed";
        message_Packet_Proceed.aText = "Cancel";
        message_Packet_Proceed.closeFunction = delegate
        {
            Message_Manager.Message_Packet message_Packet_Loading = new Message_Manager.Message_Packet();
            message_Packet_Loading.type = "loading";
            message_Packet_Loading.closeText = "OK";
            message_Packet_Loading.message = "Reformatting..";
            message_Packet_Loading.screenPos = new Vector2(0, 0);
            message_Packet_Loading.data = new List<string> { "0.25" };
            // Runs when the loading message closes: each captured disk adds a save with its own
            // capacity, e.g. disks of capacity 1 and 3 give AddSave(1) and AddSave(3), then the
            // disks are wiped.
            message_Packet_Loading.closeFunction = () =>
            {
                foreach (Item item in disks)
                {
                    int capacity = 1;
                    foreach (string data in item.data)
                    {
                        if (data.Contains("capacity:"))
                        {
                            capacity = int.Parse(data.Split(':')[1]);
                        }
                    }
                    AddSave(capacity);
                }
                window.os.GetDiskController().WipeDisks();
                // StartCoroutine runs PurchaseSequence up to its first yield, so busy is already
                // true and the ChangeMenu below returns at once; the coroutine switches to main
                // itself once it clears busy.
                StartCoroutine(PurchaseSequence());
                ChangeMenu("main");
            };
            window.os.messageManager.CreateMessage(message_Packet_Loading);
        };
        // Empty handler, so choosing Cancel runs none of the reformat steps.
        void Cancel()
        {

        }
        message_Packet_Proceed.optionAFunction = Cancel;
        message_Packet_Proceed.message = "This will erase all data on these disks. Proceed?";
        message_Packet_Proceed.screenPos = new Vector2(0, 0);
        window.os.messageManager.CreateMessage(message_Packet_Proceed);
    }

    public void ChangeMenu(string menuName)
    {
        if (busy) { return; } //Softlock prevention

        foreach (Menu menu in menus)
        {
            menu.windowObject.SetActive(menu.name == menuName);
            if (menu.name == menuName && menu.firstSelect != null)
            {
                menu.firstSelect.Select();
            }
        }

        currentMenu = menuName;
        UpdateSaveText();

        List<Item> disks = OS_Manager.activeComputer.GetDiskController().GetDisks();

        if (disks.Count == 0)
        {
            if (currentMenu == "reformat") { ChangeMenu("nodisks"); }
        }
        else
        {
            if (currentMenu == "nodisks") { ChangeMenu("reformat"); }
        }
    }

    IEnumerator PurchaseSequence()
    {
        busy = true;
        yield return new WaitForSeconds(0.5f);

        window.os.audioClipHandler.PlaySound("os:error");

        // Polled each frame until destroyed; a destroyed Unity object compares equal to null.
        OS_Window purchaseWindow = window.os.CreateAppWindow(fulfillmentWindow, $"{window.id}-purchase");
        while (purchaseWindow != null)
        {
            yield return null;
        }

        window.os.audioClipHandler.PlaySound("save:startscan");

        OS_Window scan = window.os.CreateAppWindow(scanWindow, $"{window.id}-purchase");
        CL_CameraControl.Shake(0.005f);
        CL_UIManager.instance.reviveGroup.gameObject.SetActive(true);

        AudioSource reviveAudio = CL_UIManager.instance.reviveGroup.GetComponent<AudioSource>();

        // Fades the revive overlay and its audio in at 0.2 per unscaled second until alpha reaches
        // 0.5, about 2.5 seconds from zero.
        while (CL_UIManager.instance.reviveGroup.alpha < 0.5f)
        {
            CL_UIManager.instance.reviveGroup.alpha += Time.unscaledDeltaTime * 0.2f;
            reviveAudio.volume += Time.unscaledDeltaTime * 0.2f;
            yield return null;
        }
        yield return new WaitForSeconds(3.5f);

        CL_CameraControl.Shake(0.005f);
        OS_Window scanFinish = window.os.CreateAppWindow(scanFinishWindow, $"{window.id}-scanFinish");

        scan.QuitApp();

        // Once the scan finishes the local player is set to health 1 and given a decaying buff
        // pair, each capped at 0.5 and lost at rate 0.05.
        CL_GameManager.gMan.localPlayer.health = 1f;

        BuffContainer buffContainer = new BuffContainer();
        buffContainer.loseOverTime = true;
        buffContainer.loseRate = 0.05f;
        buffContainer.buffs = new List<BuffContainer.Buff>();
        buffContainer.buffs.Add(new BuffContainer.Buff { id = "roided", maxAmount = 0.5f });
        buffContainer.buffs.Add(new BuffContainer.Buff { id = "pilled", maxAmount = 0.5f });
        buffContainer.SetMultiplier(1);
        buffContainer.Initialize();
        CL_GameManager.gMan.localPlayer.curBuffs.AddBuff(buffContainer);

        // Fade out runs at 0.5 per second, so from alpha 0.5 it takes about one second.
        while (CL_UIManager.instance.reviveGroup.alpha > 0)
        {
            CL_UIManager.instance.reviveGroup.alpha -= Time.unscaledDeltaTime * 0.5f;
            reviveAudio.volume -= Time.unscaledDeltaTime * 0.5f;
            yield return null;
        }
        CL_UIManager.instance.reviveGroup.gameObject.SetActive(false);
        window.os.audioClipHandler.PlaySound("save:endscan");

        while (scanFinish != null)
        {
            yield return null;
        }

        CL_CameraControl.Shake(0.005f);
        window.os.audioClipHandler.PlaySound("os:error");
        UpdateSaveText();

        // Cleared before the final wait so the ChangeMenu below is not blocked.
        busy = false;

        yield return new WaitForSeconds(0.5f);
        CL_UIManager.instance.reviveGroup.gameObject.SetActive(false);
        ChangeMenu("main");
    }
}
