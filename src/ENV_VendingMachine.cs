/*
 * Runs a vending machine that sells purchases for the game's roach count. Buttons are filled with
 * purchases and tinted by stock and affordability, and buying spawns objects at spawnSpot and
 * deducts the price. Update polls the roach count, turns it into digits and eases the counter
 * wheels toward them. Options are generated in Start unless SetSaveInfo has already restored them
 * and set hasGenerated. Saves store each button's purchase name and availability, and disk saves
 * are refused.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using DarkTonic.MasterAudio;

public class ENV_VendingMachine : MonoBehaviour, Seedable, SaveableObject
{
    /// <summary>
    /// This is used as the save id, and an empty value makes CanSave return false.
    /// </summary>
    public string vendorId;
    public bool singlePurchase = true;
    public bool randomGeneration = true;
    public Transform spawnSpot;
    /// <summary>
    /// When set, buttons are filled by cycling purchaseList in order and chance is ignored.
    /// </summary>
    public bool fillFromPurchaseListInOrder;

    public bool ignoreRequirements;
    /// <summary>
    /// GenerateOptions removes locked entries from this list itself, and SetSaveInfo matches saved
    /// names only against the entries that remain.
    /// </summary>
    public List<Purchase> purchaseList;

    /// <summary>
    /// Counter i shows digit i of the roach count, least significant first.
    /// </summary>
    public Transform[] counters;
    public VendingButton[] buttons;
    public Color availableColor;
    public Color outColor;
    public Color unaffordableColor;

    private int lastRoaches;
    private int[] digits;
    private UT_AudioClipHandler clipHandler;


    // Seedable
    private int localSeed;
    private bool hasGenerated; // Used for when vendor is loaded before running seed function
    // Start is called before the first frame update
    void Start()
    {
        if(transform.lossyScale.x < 0)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
        clipHandler = GetComponent<UT_AudioClipHandler>();
        lastRoaches = 0;


        // SetSaveInfo may run before Start, and regenerating here would overwrite the restored
        // buttons. With randomGeneration off, buttons keep their assigned purchases.
        if (!hasGenerated)
        {
            if (randomGeneration)
            {
                GenerateOptions();
            }

            UpdateButtons();
        }
    }

    private void OnEnable()
    {
        digits = GetDigits(CL_GameManager.roaches);
        UpdateButtons();
    }

    // Update is called once per frame
    void Update()
    {
        // The roach count is polled each frame, so changes made elsewhere still refresh the digits
        // and button tints.
        if (lastRoaches != CL_GameManager.roaches)
        {
            digits = GetDigits(CL_GameManager.roaches);
            UpdateButtons();
            lastRoaches = CL_GameManager.roaches;
        }

        RollCounters();
    }

    void RegenerateOptions()
    {
        GenerateOptions();
        UpdateButtons();
    }

    void GenerateOptions()
    {
        List<Purchase> purchases = new List<Purchase>();

        // Checks what items are unlocked
        if (!ignoreRequirements)
        {
            // The list is walked backwards so RemoveAt does not skip entries. Entries without an
            // itemObject are always kept. Other entries need the required tag, if one is set, and
            // an unlocked item.
            for (int i = purchaseList.Count - 1; i >= 0; i--)
            {
                if (purchaseList[i].itemObject != null)
                {
                    if(purchaseList[i].requiredItemTag != "" && !Inventory.instance.HasItemWithTag(purchaseList[i].requiredItemTag))
                    {
                        purchaseList.RemoveAt(i);
                        continue;
                    }
                    
                    if (!purchaseList[i].itemObject.itemData.IsUnlocked())
                    {
                        purchaseList.RemoveAt(i);
                        continue;
                    }
                }
            }
        }
        

        int iterate = 0;

        // This loops until every button has a purchase, and duplicates are allowed. In random mode
        // each candidate is accepted with probability chance. In order mode with three buttons and
        // entries A and B, the buttons get A, B, A.
        while (purchases.Count < buttons.Length)
        {
            Purchase p = null;

            if (fillFromPurchaseListInOrder)
            {
                p = purchaseList[iterate];
                iterate++;

                if(iterate >= purchaseList.Count)
                {
                    iterate = 0;
                }
            }
            else
            {
                p = purchaseList[Random.Range(0, purchaseList.Count)];
            }

            if (fillFromPurchaseListInOrder || Random.value < p.chance)
            {
                purchases.Add(p);
                // The newly accepted purchase goes to the next unfilled button in array order.
                buttons[purchases.Count - 1].purchase = p;
            }
        }

        hasGenerated = true;
    }
    /// <summary>
    /// Tint priority is sold out, then unaffordable, then available. The price is drawn as that
    /// many dots, so a price of 3 shows "..." and a price of zero or less shows nothing.
    /// </summary>
    void UpdateButtons()
    {
        foreach (var button in buttons)
        {
            button.sprite.sprite = button.purchase.purchaseSprite;

            if (!button.available)
            {
                button.sprite.color = outColor;
            }
            else if (button.purchase.price > CL_GameManager.roaches)
            {
                button.sprite.color = unaffordableColor;
            }
            else
            {
                button.sprite.color = availableColor;
            }

            string costString = "";

            for (int i = 0; i < button.purchase.price; i++)
            {
                costString += ".";
            }

            button.text.text = costString;
        }
    }

    public void AddRoaches(int i)
    {
        CL_GameManager.AddRoaches(i);

        clipHandler.PlaySound("vending:kaching");

        digits = GetDigits(CL_GameManager.roaches);
        UpdateButtons();
    }

    /// <summary>
    /// Each wheel turns -36 degrees per digit, spreading ten digits over a full turn. Missing high
    /// digits count as 0, so 42 on three wheels shows 2, 4, 0. The ticker sounds every frame while
    /// a wheel is more than 10 degrees off its target.
    /// </summary>
    void RollCounters()
    {
        if (digits == null)
        {
            digits = new int[3];
        }
        for (int i = 0; i < counters.Length; i++)
        {
            var counter = counters[i];
            var circlePos = 0;

            if (digits.Length > i)
            {
                circlePos = digits[i] * -36;
            }

            if (Quaternion.Angle(Quaternion.Euler(circlePos, 0, 0), counter.localRotation) > 10)
            {
                clipHandler.PlaySound("vending:ticker");
            }

            // Lerping by deltaTime * 8 each frame gives an exponential ease toward the target
            // angle.
            counter.localRotation = Quaternion.Lerp(counter.localRotation, Quaternion.Euler(circlePos, 0, 0), Time.deltaTime * 8f);
        }
    }

    /// <summary>
    /// Digits come out least significant first: 305 gives [5,0,3]. A count of zero or less gives an
    /// empty array, so every wheel goes to 0.
    /// </summary>
    int[] GetDigits(int number)
    {
        var digitList = new List<int>();

        while (number > 0)
        {
            digitList.Add(number % 10);

            number /= 10;
        }

        return digitList.ToArray();
    }

    public void Buy(int i)
    {
        // The purchase is denied when the button is sold out or the price exceeds the current
        // roaches.
        if (!buttons[i].available || buttons[i].purchase.price > CL_GameManager.roaches)
        {
            clipHandler.PlaySound("vending:deny");
            return;
        }
        else
        {
            if (singlePurchase)
            {
                buttons[i].available = false;
            }

            List<GameObject> toSpawn = new List<GameObject>();

            // spawnAssets takes precedence, and the item object's own GameObject is used only when
            // spawnAssets is null or empty.
            if(buttons[i].purchase.spawnAssets == null || buttons[i].purchase.spawnAssets.Count == 0)
            {
                toSpawn.Add(buttons[i].purchase.itemObject.gameObject);
            }
            else
            {
                toSpawn = buttons[i].purchase.spawnAssets;
            }

            foreach (var item in toSpawn)
            {
                // Each object is spawned under the machine's parent. If it has a Rigidbody, it is
                // made non-kinematic and launched forward at 5 units per second.
                var newRb = Instantiate(item, spawnSpot.position, spawnSpot.rotation, transform.parent).GetComponent<Rigidbody>();
                if (newRb != null)
                {
                    newRb.isKinematic = false;
                    newRb.velocity = spawnSpot.forward * 5f;
                }
            }

            // Charging goes through AddRoaches with a negative price, which also refreshes the
            // digits and plays the kaching sound.
            AddRoaches(-buttons[i].purchase.price);

            clipHandler.PlaySound("vending:approve");

            UpdateButtons();
        }


    }

    [System.Serializable]
    public class Purchase
    {
        public string name;
        public Item_Object itemObject;
        public List<GameObject> spawnAssets;
        public int price;
        public Sprite purchaseSprite;
        public string requiredItemTag;
        public bool ignoreUnlocked;
        /// <summary>
        /// In random mode this is the chance that a drawn entry is accepted for a button.
        /// </summary>
        public float chance = 1f;
    }

    [System.Serializable]
    public class VendingButton
    {
        public SpriteRenderer sprite;
        public TMP_Text text;
        public Purchase purchase;
        public bool available;
    }

    [System.Serializable]
    public class VendingPurchaseData
    {
        public bool available;
        public string name;
    }

    [System.Serializable]
    public class VendorSaveData
    {
        public VendingPurchaseData[] purchaseData;
    }

    public void SetSeed(int seed)
    {
        localSeed = seed;
    }

    /// <summary>
    /// Only the first flag is read, and a disk save type refuses saving.
    /// </summary>
    public bool CanSave(string[] flags = null)
    {
        if (flags != null)
        {
            Debug.Log("Vendor Flag: " + flags[0]);
            if (flags[0] == "savetype:disk")
            {
                return false;
            }
        }

        return vendorId != "";
    }

    /// <summary>
    /// The save data is serialised as JSON with one entry per button, in button order, holding its
    /// purchase name and availability.
    /// </summary>
    public SaveableInfo GetSaveInfo()
    {
        SaveableInfo info = new SaveableInfo();

        info.id = vendorId;

        VendorSaveData data = new VendorSaveData();
        data.purchaseData = new VendingPurchaseData[buttons.Length];

        for (int i = 0; i < buttons.Length; i++)
        {
            data.purchaseData[i] = new VendingPurchaseData();
            data.purchaseData[i].available = buttons[i].available;
            data.purchaseData[i].name = buttons[i].purchase.name;
        }

        info.data = JsonUtility.ToJson(data);

        return info;
    }

    public void SetSaveInfo(SaveableInfo info)
    {
        VendorSaveData data = JsonUtility.FromJson<VendorSaveData>(info.data);
        VendingPurchaseData[] purchaseData = data.purchaseData;

        // Save data with a different button count is ignored, leaving the buttons unchanged.
        if(data.purchaseData.Length != buttons.Length)
        {
            return;
        }

        for (int i = 0; i < buttons.Length; i++)
        {
            foreach (var newPurchase in purchaseList)
            {
                // If no remaining purchase matches the saved name, the button keeps its current
                // purchase but still takes the saved availability.
                if(purchaseData[i].name == newPurchase.name)
                {
                    buttons[i].purchase = newPurchase;
                    break;
                }
            }
            buttons[i].available = purchaseData[i].available;
        }

        // Setting this stops Start from regenerating over the restored state.
        hasGenerated = true;

        UpdateButtons();
    }

    public string GetSaveID()
    {
        return vendorId;
    }
}
