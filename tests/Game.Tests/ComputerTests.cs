/*
 * Checks the game's roach economy, perks and in-world computer by building each scene by hand from
 * the game's components, stepping frames with Game.Step and asserting on the state, text and save
 * data that result. Every test calls World.Start first. Prefab parks templates under one inactive
 * root, and Child and Add hang new objects off a parent. ItemPrefab also registers items in the
 * asset database, and Computer assembles a whole OS_Computer_Interface with a four-file desktop.
 * The tests that change competitive mode or the training sector settings put them back in a
 * finally block, since those values outlive a single test.
 */
using System.Collections.Generic;
using System.IO;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Roaches (vending, disk vendor, counters), perks and the in-world computer with its apps.
/// </summary>
public class ComputerTests
{
    /// <summary>
    /// Root for every template object. It is created by the first Prefab call and made again
    /// whenever it is found null.
    /// </summary>
    static GameObject prefabs;

    /// <summary>Prefabs sit active under an inactive root, as the host keeps them.</summary>
    static GameObject Prefab(string name)
    {
        // Templates stay active themselves but sit under an inactive root, so they are not active
        // in the hierarchy. Physics.Live therefore skips their colliders, and they answer no
        // raycast or overlap until a copy is made with Instantiate.
        if (prefabs == null)
        {
            prefabs = new GameObject("TestPrefabs");
            prefabs.SetActive(false);
            // The root is marked to survive scene loads, so the templates under it are not
            // destroyed along with a scene.
            Object.DontDestroyOnLoad(prefabs);
        }
        GameObject go = new GameObject(name);
        go.transform.SetParent(prefabs.transform);
        return go;
    }

    static GameObject Child(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        // Passing false keeps the new object's local position, rotation and scale at their
        // defaults, so it sits exactly on the parent. Callers move it afterwards where a place
        // matters, as with the vendor's spawn spot.
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Makes a child named name and returns the component added to it, as with the vendor buttons'
    /// SpriteRenderer and price TextMeshPro.
    /// </summary>
    static T Add<T>(string name, Transform parent) where T : Component => Child(name, parent).AddComponent<T>();

    /// <summary>
    /// Builds an item template with a Rigidbody, BoxCollider, ObjectTagger and Item_Object. The
    /// name serves as both item and prefab name, and the params are copied into a new data list, so
    /// ItemPrefab("Item_Roach", Item.InteractType.roach, "3") gives the data ["3"].
    /// </summary>
    static Item_Object ItemPrefab(string name, Item.InteractType type = Item.InteractType.none, params string[] data)
    {
        GameObject go = Prefab(name);
        go.AddComponent<Rigidbody>();
        go.AddComponent<BoxCollider>();
        go.AddComponent<ObjectTagger>();
        Item_Object io = go.AddComponent<Item_Object>();
        io.itemData.itemName = name;
        io.itemData.prefabName = name;
        io.itemData.interactType = type;
        io.itemData.data = new List<string>(data);
        // Items are found by prefab name in the asset database, as the built game's are.
        Database.itemPrefabs.Add(go);
        // The refresh runs after each registration. Every call registers anew, so the floppy test,
        // which builds a template per disk, puts Item_Floppy into the database more than once.
        CL_AssetManager.RefreshDatabaseList();
        return io;
    }

    static void SetRoaches(int n)
    {
        // Adds only the difference needed to reach n: with 3 roaches held, SetRoaches(10) adds 7
        // and SetRoaches(1) passes -2.
        CL_GameManager.AddRoaches(n - CL_GameManager.roaches);
    }

    #region Roaches

    /// <summary>
    /// Builds a vending machine whose buttons each start available with an empty Purchase and their
    /// own sprite and price text. The purchases given fill purchaseList in order.
    /// </summary>
    static ENV_VendingMachine Vendor(int buttons, params ENV_VendingMachine.Purchase[] purchases)
    {
        GameObject go = new GameObject("Vendor");
        // The machine stays inactive until the caller is done, so the restore check can apply
        // SetSaveInfo before the machine first runs.
        go.SetActive(false);
        go.AddComponent<UT_AudioClipHandler>();
        ENV_VendingMachine vm = go.AddComponent<ENV_VendingMachine>();
        vm.vendorId = "vendor-1";
        vm.fillFromPurchaseListInOrder = true;
        vm.spawnSpot = Child("Spawn", go.transform).transform;
        // The sale check looks for the spawned item within 1 unit of this point.
        vm.spawnSpot.position = new Vector3(3, 1, 0);
        vm.purchaseList = new List<ENV_VendingMachine.Purchase>(purchases);
        vm.buttons = new ENV_VendingMachine.VendingButton[buttons];
        for (int i = 0; i < buttons; i++)
        {
            vm.buttons[i] = new ENV_VendingMachine.VendingButton { available = true, purchase = new ENV_VendingMachine.Purchase(), sprite = Add<SpriteRenderer>("Button" + i, go.transform), text = Add<TextMeshPro>("Price" + i, go.transform) };
        }
        return vm;
    }

    [Fact]
    public void Roaches_SlotPaysIn_VendorSellsAndChargesAndClosesTheButton_StockSavedAndRestored()
    {
        World.Start();
        Item_Object food = ItemPrefab("Item_Food");
        Item_Object roach = ItemPrefab("Item_Roach", Item.InteractType.roach, "3");
        // Both entries sell the same food template and differ only in price and required tag. The
        // locked entry costs 1, the sale entry costs 2 and has no requirement.
        var locked = new ENV_VendingMachine.Purchase { name = "locked", itemObject = food, price = 1, requiredItemTag = "no-such-tag" };
        var sale = new ENV_VendingMachine.Purchase { name = "food", itemObject = food, price = 2, requiredItemTag = "" };
        ENV_VendingMachine vm = Vendor(2, locked, sale);
        ENV_VendingMachine_Slot slot = new GameObject("Slot").AddComponent<ENV_VendingMachine_Slot>();
        slot.vendingMachine = vm;
        vm.gameObject.SetActive(true);
        // Two frames let the machine fill its buttons from the purchase list before they are read.
        Game.Step(2);

        // Entry 0 needs a tag nobody holds, so both buttons offer the second entry.
        Assert.Same(sale, vm.buttons[0].purchase);
        Assert.Same(sale, vm.buttons[1].purchase);
        // A price of 2 is expected to show as the label "..", not as the digit 2.
        Assert.Equal("..", vm.buttons[0].text.text);

        // A roach item hands its data to the slot, as Item_Interactor does.
        ((Clickable)slot).Interact(ENT_Player.playerObject, roach.itemData.data);
        // The roach item's data entry "3" is expected to raise the count to 3.
        Assert.Equal(3, CL_GameManager.roaches);

        vm.Buy(0);
        Game.Step(2);
        // The food costs 2, so 3 - 2 leaves 1 roach, and the sold button is no longer available.
        Assert.Equal(1, CL_GameManager.roaches);
        Assert.False(vm.buttons[0].available);
        // StartsWith leaves room for a suffix on the spawned copy's name. The item must land
        // within 1 unit of (3, 1, 0).
        Assert.Contains(Object.FindObjectsOfType<Item_Object>(), o => o.name.StartsWith("Item_Food") && Vector3.Distance(o.transform.position, new Vector3(3, 1, 0)) < 1f);
        // Too poor for the second button: nothing changes.
        vm.Buy(1);
        Assert.Equal(1, CL_GameManager.roaches);
        Assert.True(vm.buttons[1].available);

        // Save data is taken from the live machine after the sale, so it carries which buttons are
        // sold.
        SaveableInfo info = vm.GetSaveInfo();
        // A save of the disk type is expected to leave the vending machine out.
        Assert.False(vm.CanSave(new[] { "savetype:disk" }));
        ENV_VendingMachine restored = Vendor(2, locked, sale);
        // The save is applied while the new machine is still inactive. Once the machine starts,
        // button 0 still gets the sale entry but stays sold, and button 1 stays open.
        restored.SetSaveInfo(info);
        restored.gameObject.SetActive(true);
        Game.Step(2);
        Assert.Same(sale, restored.buttons[0].purchase);
        Assert.False(restored.buttons[0].available);
        Assert.True(restored.buttons[1].available);
    }

    [Fact]
    public void Roaches_DiskVendorSellsOncePerStation_ByFlag()
    {
        World.Start();
        Item_Object disk = ItemPrefab("Item_Floppy");
        // Each call builds a fresh vendor with the same id d1 and activates it separately, so the
        // second vendor can only learn of the sale through the game flag.
        ENV_Vendor_Disk Station()
        {
            GameObject go = new GameObject("DiskVendor");
            go.SetActive(false);
            ENV_Vendor_Disk v = go.AddComponent<ENV_Vendor_Disk>();
            v.purchaseObject = disk;
            v.cost = 4;
            v.id = "d1";
            v.purchaseSprite = Add<SpriteRenderer>("Sprite", go.transform);
            v.costText = Add<TextMeshPro>("Cost", go.transform);
            v.purchaseButton = Add<CL_Button>("Button", go.transform);
            v.diskSpawn = Child("DiskSpawn", go.transform).transform;
            go.SetActive(true);
            return v;
        }
        ENV_Vendor_Disk vendor = Station();
        Game.Step(2);
        // With 0 roaches, the label shows the cost and the bank side by side.
        Assert.Equal("Cost:4 Bank:0", vendor.costText.text);

        // Buying with 0 of the 4 roaches needed changes nothing and sets no flag.
        vendor.Purchase();
        Assert.Equal(0, CL_GameManager.roaches);
        Assert.Null(CL_GameManager.GetGameFlag("boughtdisk-d1-station"));

        SetRoaches(6);
        Game.Step(2);
        // With 6 roaches, the purchase button becomes active.
        Assert.True(vendor.purchaseButton.active);
        vendor.purchaseButton.activeEvent.AddListener(vendor.Purchase);
        // Wiring Purchase to the button's activeEvent and invoking it acts as a press of the
        // button.
        vendor.purchaseButton.activeEvent.Invoke();
        // After 70 frames the sale is done: 6 - 4 leaves 2, the flag named with id d1 is set, the
        // label thanks the buyer and a floppy item exists.
        Game.Step(70);
        Assert.Equal(2, CL_GameManager.roaches);
        Assert.True(CL_GameManager.GetGameFlag("boughtdisk-d1-station").state);
        Assert.Equal("THANK YOU FOR YOUR PURCHASE", vendor.costText.text);
        Assert.Contains(Object.FindObjectsOfType<Item_Object>(), o => o.name.StartsWith("Item_Floppy"));

        // Another vendor of the same station reads the flag and stays sold.
        ENV_Vendor_Disk again = Station();
        Game.Step(2);
        Assert.Equal("THANK YOU FOR YOUR PURCHASE", again.costText.text);
        // The sold state also keeps the second vendor's purchase button off.
        Assert.False(again.purchaseButton.active);
    }

    [Fact]
    public void Roaches_CountersReadersAndTheBank()
    {
        World.Start();
        GameObject go = new GameObject("Counters");
        go.SetActive(false);
        UT_RoachCounter dials = go.AddComponent<UT_RoachCounter>();
        // Two dials, ones first and tens second. The checks below expect -36 degrees about x per
        // digit, so a count of 12 puts the ones dial at -72 and the tens dial at -36.
        dials.counters = new[] { Child("Ones", go.transform).transform, Child("Tens", go.transform).transform };
        TMP_Text text = Add<TextMeshPro>("Text", go.transform);
        // The text counter sits on the TextMeshPro object, whose text is expected to read the
        // count.
        text.gameObject.AddComponent<UT_RoachTextCounter>();
        UT_RoachBankReader reader = go.AddComponent<UT_RoachBankReader>();
        int fired = 0;
        // This event fires when the count is greater than 10: a count of 10 leaves it unfired, and
        // 12 fires it exactly once.
        var above = new UT_RoachBankReader.CheckEvent { type = UT_RoachBankReader.CheckEvent.CheckType.greater, checkAmount = 10, succeedEvent = new UnityEngine.Events.UnityEvent() };
        above.succeedEvent.AddListener(() => fired++);
        reader.checkEvents = new List<UT_RoachBankReader.CheckEvent> { above };
        CH_RoachCollector collector = go.AddComponent<CH_RoachCollector>();
        // Reaching 12 roaches meets this target, and the success text is then expected on the
        // console screen.
        collector.bankTarget = 12;
        collector.successText = "BANKED";
        go.SetActive(true);
        Game.Step(2);

        SetRoaches(10);
        Game.Step(2);
        Assert.Equal(0, fired);
        SetRoaches(12);
        // 120 frames give the dials time to turn, and the checks allow 1 degree either way.
        Game.Step(120);
        Assert.Equal("12", text.text);
        Assert.Equal(1, fired);
        Assert.InRange(Quaternion.Angle(Quaternion.Euler(-72, 0, 0), dials.counters[0].localRotation), 0f, 1f);
        Assert.InRange(Quaternion.Angle(Quaternion.Euler(-36, 0, 0), dials.counters[1].localRotation), 0f, 1f);
        Assert.Contains(World.Screen, l => l.Contains("BANKED"));

        // The run's end banks the session's roaches; the bank reader shows them.
        World.Type("kill");
        Assert.Contains("standard-bank", File.ReadAllText(World.DataFile("save.json")));
        TMP_Text bank = new GameObject("Bank").AddComponent<TextMeshPro>();
        // The object is deactivated before the component goes on, so roachBankID is set before the
        // object runs again. The label is then expected to show the 12 banked.
        bank.gameObject.SetActive(false);
        bank.gameObject.AddComponent<UI_RoachBankAmount>().roachBankID = "standard-bank";
        bank.gameObject.SetActive(true);
        Assert.Equal("12", bank.text);
    }

    #endregion

    #region Perks

    /// <summary>
    /// The database is loaded by resource name on each access. The tests add perks, disk data and
    /// item prefabs to it.
    /// </summary>
    static WKAssetDatabase Database => Resources.Load<WKAssetDatabase>("WK_AssetDatabase");

    static Perk NewPerk(string id, int cost = 0, Perk.PerkPool pool = Perk.PerkPool.regular, params PerkModule[] modules)
    {
        // Makes a perk asset in memory with name, id and title all set to id. Modules are appended
        // in the order given.
        Perk perk = ScriptableObject.CreateInstance<Perk>();
        perk.name = perk.id = perk.title = id;
        perk.description = "";
        perk.cost = cost;
        perk.spawnPool = pool;
        perk.modules.AddRange(modules);
        return perk;
    }

    [Fact]
    public void Perks_ListperksAndAddperk_GiveTheDatabasePerk_AndItsIconCountsStacks()
    {
        World.Start();
        // Cheats go on before the perk console commands that follow.
        World.Type("cheats true");

        // The listing shows the id in lower case, addperk takes the short name and GetPerk takes
        // Perk_Placeholder. All three are expected to refer to the same perk.
        Assert.Contains("Perk: perk_placeholder", World.Type("listperks"));
        World.Type("addperk placeholder");
        World.Type("addperk placeholder");

        Perk held = ENT_Player.playerObject.GetPerk("Perk_Placeholder");
        // Adding the perk twice stacks it: there is one perk entry with a stack of 2, shown as
        // "2x" on its icon.
        Assert.Equal(2, held.GetStackAmount());
        Assert.Single(ENT_Player.playerObject.perks);
        UI_Perk_Icon icon = ENT_Player.playerObject.perkIconHolder.GetComponentInChildren<UI_Perk_Icon>();
        Assert.Equal("2x", icon.text.text);

        ENT_Player.playerObject.RemovePerk(held);
        Game.Step(2);
        // This uses == rather than Assert.Null because a destroyed component is still a C#
        // reference but compares equal to null, while Assert.Null checks only the reference.
        Assert.True(icon == null);
    }

    [Fact]
    public void Perks_PerkGiver_ModulesAddItems_SpawnObjects_RemoveItems_AndTheTimerEndsThePerk()
    {
        World.Start();
        Item_Object food = ItemPrefab("Item_Food");
        food.itemData.itemTag = "food";
        GameObject mushroom = Prefab("Mushroom");
        GameObject floor = new GameObject("BigFloor");
        floor.transform.position = ENT_Player.playerObject.transform.position + Vector3.down * 1.5f;
        // A 400 by 400 floor, 1 thick, centred 1.5 below the player, so its top face lies 1 below
        // the player's position. This gives the object spawner, whose hitMask takes all layers,
        // ground under the player.
        floor.AddComponent<BoxCollider>().size = new Vector3(400, 1, 400);

        // The 2-second timer removes the gift perk itself. The test reads the perk's bar 65 frames
        // after giving it (5 + 60) and expects the perk gone after 140 frames (65 + 5 + 70).
        var timer = new PerkModule_RemovalTimer { removeTime = 2f };
        var spawner = new PerkModule_ObjectSpawner { asset = mushroom, hitMask = ~0, minimumDistance = 0, checkStepDistance = 3f };
        Perk gifts = NewPerk("Perk_Gifts", 0, Perk.PerkPool.regular, new PerkModule_ItemAdder { itemsToAdd = new List<Item_Object> { food } }, timer, spawner);
        Perk thief = NewPerk("Perk_Thief", 0, Perk.PerkPool.regular, new PerkModule_ItemRemover { itemTagToRemove = "food" });

        UT_PerkGiver giver = new GameObject("Giver").AddComponent<UT_PerkGiver>();
        giver.perks = new List<Perk> { gifts };
        giver.GivePerksToPlayer();
        Game.Step(5);

        Perk held = ENT_Player.playerObject.GetPerk("Perk_Gifts");
        Assert.Contains(Inventory.instance.bagItems, i => i.itemTag == "food");
        // The item adder is expected to drop out of the perk's modules once it has given its
        // items.
        Assert.DoesNotContain(held.modules, m => m is PerkModule_ItemAdder);
        // Any transform whose name starts with the mushroom template's name shows that the spawner
        // placed one.
        Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Mushroom"));
        Game.Step(60);
        // At 1/60 s a frame, 65 frames are about 1.08 s of the 2 s timer. That makes the bar about
        // 0.46 if it counts what remains or 0.54 if it counts what has elapsed, and both fall
        // inside the accepted range.
        Assert.InRange(held.GetBarValue(), 0.4f, 0.6f);

        giver.perks = new List<Perk> { thief };
        giver.GivePerksToPlayer();
        Game.Step(5);
        Assert.DoesNotContain(Inventory.instance.bagItems, i => i.itemTag == "food");
        // The remover takes food out of the bag, while a food Item_Object is still expected among
        // the scene's objects.
        Assert.Contains(Object.FindObjectsOfType<Item_Object>(), o => o.itemData.itemTag == "food");

        Game.Step(70);
        // At 140 frames the timed gift perk is gone, while the thief perk, which has no timer,
        // stays.
        Assert.False(ENT_Player.playerObject.HasPerk("Perk_Gifts"));
        Assert.True(ENT_Player.playerObject.HasPerk("Perk_Thief"));
    }

    #endregion

    #region The computer

    static Sprite Picture(string name, int size)
    {
        // A sprite with no texture, only a name and a square size. The picture viewer check finds
        // it by name and expects double its 64 size.
        Sprite sprite = Sprite.Create(null, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    static GameObject UI(string name, Transform parent)
    {
        GameObject go = Child(name, parent);
        // The RectTransform is added right after creation, before any UI component goes on the
        // object.
        go.AddComponent<RectTransform>();
        return go;
    }

    static OS_Window Window<T>(string name, out T app) where T : Component
    {
        GameObject go = Prefab(name);
        go.AddComponent<RectTransform>();
        go.AddComponent<CanvasGroup>();
        // The app component T sits on the same object as OS_Window and is handed back through app,
        // so the caller can wire its fields.
        OS_Window window = go.AddComponent<OS_Window>();
        app = go.AddComponent<T>();
        return window;
    }

    static Message MessagePrefab<T>(string name) where T : Message
    {
        GameObject go = Prefab(name);
        go.AddComponent<RectTransform>();
        T m = go.AddComponent<T>();
        m.textObject = Add<Text>("Text", go.transform);
        Button close = Add<Button>("CloseButton", go.transform);
        m.closeText = Add<Text>("Close", close.transform);
        m.optionAText = Add<Text>("A", Add<Button>("AButton", go.transform).transform);
        // The close button takes first selection. Option A's button is the parent of optionAText,
        // which the dialog check looks at to see whether the option is shown.
        m.firstSelect = close;
        if (m is Message_Loading loading)
        {
            loading.loadingBar = Add<Image>("Bar", go.transform);
            loading.loadingBar.material = new Material(Shader.Find("UI/Default"));
        }
        return m;
    }

    static App_PerkPage_Card CardPrefab()
    {
        GameObject go = Prefab("PerkCard");
        go.AddComponent<RectTransform>();
        go.AddComponent<Button>();
        go.AddComponent<Tooltip>();
        App_PerkPage_Card card = go.AddComponent<App_PerkPage_Card>();
        card.titleText = Add<TextMeshProUGUI>("Title", go.transform);
        card.costRoot = UI("CostRoot", go.transform).transform;
        card.costText = Add<TextMeshProUGUI>("Cost", card.costRoot);
        card.purchasedText = UI("Purchased", go.transform).transform;
        card.cardArt = Add<Image>("Art", go.transform);
        card.frameArt = Add<Image>("Frame", go.transform);
        card.outline = go.AddComponent<Outline>();
        return card;
    }

    /// <summary>
    /// An in-world computer as a level places it: OS_Computer_Interface with its OS_Manager prefab
    /// (filesystem, windows, messages, apps) built from the game's classes with the inspector values
    /// the code reads, and a desktop disk holding a document, a picture, a folder and the perk shop.
    /// </summary>
    static OS_Computer_Interface Computer(string id)
    {
        GameObject root = Prefab("OS_Manager");
        GameObject screen = UI("Screen", root.transform);
        // Screen becomes child 0 of the manager root. The click and drag tests rely on this when
        // they add raycasters to it.
        screen.SetActive(false);
        GameObject osRoot = UI("OSRoot", screen.transform);
        // The OS sounds, one speaker playing whichever key was asked for last.
        AudioSource speaker = root.AddComponent<AudioSource>();
        var sets = new List<UT_AudioClipHandler.AudioSet>();
        foreach (string key in new[] { "click", "app-button", "startup" })
        {
            // Each key gets one 1-sample clip named after the key, and all play through the one
            // speaker. The clip left on that speaker therefore names the last sound asked for.
            sets.Add(new UT_AudioClipHandler.AudioSet { name = key, aud = speaker, clips = new List<AudioClip> { AudioClip.Create(key, 1, 1, 1000, false) } });
        }
        root.AddComponent<UT_AudioClipHandler>().groups = new List<UT_AudioClipHandler.AudioGroup> { new UT_AudioClipHandler.AudioGroup { name = "os", audioSets = sets } };
        OS_Filesystem fs = root.AddComponent<OS_Filesystem>();
        OS_Manager os = root.AddComponent<OS_Manager>();
        os.osRoot = osRoot;
        os.audioClipHandler = root.GetComponent<UT_AudioClipHandler>();
        os.computerGroup = osRoot.AddComponent<CanvasGroup>();
        os.renderTexture = new RenderTexture(320, 240, 0);
        os.cursor = UI("Cursor", osRoot.transform).AddComponent<OS_Pointer>();
        os.cursor.gameObject.AddComponent<Image>().raycastTarget = false;
        // The cursor limits of ±160 by ±120 are half the 320 by 240 render texture in each
        // direction.
        os.cursor.minPosition = new Vector2(-160, -120);
        os.cursor.maxPosition = new Vector2(160, 120);
        os.customInputModule = Child("InputModule", root.transform);
        os.customInputModule.AddComponent<EventSystem>();
        // The input module object carries its own EventSystem and starts inactive.
        os.customInputModule.SetActive(false);
        os.appParent = UI("Apps", osRoot.transform).transform;
        os.resources = Child("Resources", root.transform).AddComponent<OS_ResourceManager>();
        os.resources.pictures = new List<Sprite> { Picture("cat", 64) };
        os.messageManager = UI("Messages", osRoot.transform).AddComponent<Message_Manager>();
        // Messages are parented under the message manager itself. The blocker is a separate object
        // that the dialog check expects to be active while a message shows.
        os.messageManager.messageParent = os.messageManager.transform;
        os.messageManager.blocker = UI("Blocker", osRoot.transform).transform;
        os.messageManager.messageTypes = new List<Message_Manager.MessageType>
        {
            new Message_Manager.MessageType { name = "default", messageAsset = MessagePrefab<Message>("Message") },
            new Message_Manager.MessageType { name = "loading", messageAsset = MessagePrefab<Message_Loading>("Message_Loading") },
        };

        // The file icon template is an Image plus an InputField for the name, whose text component
        // is its own child. The rename test edits that field.
        GameObject fileGo = Prefab("OS_File");
        fileGo.AddComponent<RectTransform>();
        fileGo.AddComponent<Image>();
        OS_File file = fileGo.AddComponent<OS_File>();
        file.nameText = Add<InputField>("Name", fileGo.transform);
        file.nameText.textComponent = Add<Text>("Text", file.nameText.transform);
        file.nameTextBackplate = UI("Backplate", fileGo.transform).GetComponent<RectTransform>();
        fs.filePrefab = file;

        // Turns an object into a folder window with a Contents child. It is used for the desktop,
        // which lives in the scene under osRoot, and for the folder app, which is a template.
        OS_Folder FolderWindow(GameObject go)
        {
            go.AddComponent<CanvasGroup>();
            OS_Folder folder = go.AddComponent<OS_Folder>();
            folder.contents = UI("Contents", go.transform);
            return folder;
        }
        fs.desktop = FolderWindow(UI("Desktop", osRoot.transform));
        GameObject folderApp = Prefab("FolderApp");
        folderApp.AddComponent<RectTransform>();
        fs.folderApp = FolderWindow(folderApp);
        // Open and closed icons share one sprite per type.
        Sprite folderIcon = Picture("folder", 16), diskIcon = Picture("disk", 16);
        fs.icons = new List<OS_Filesystem.IconType>
        {
            new OS_Filesystem.IconType { name = "folder", icon = folderIcon, openIcon = folderIcon },
            new OS_Filesystem.IconType { name = "disk", icon = diskIcon, openIcon = diskIcon },
        };

        OS_Window reader = Window("DocumentReader", out App_DocumentReader doc);
        doc.text = Add<TextMeshProUGUI>("Text", reader.transform);
        doc.pageCounter = Add<TextMeshProUGUI>("Pages", reader.transform);
        doc.leftButton = Add<Button>("Left", reader.transform);
        doc.rightButton = Add<Button>("Right", reader.transform);
        OS_Window viewer = Window("PictureViewer", out App_PictureViewer pic);
        pic.image = Add<Image>("Image", viewer.transform);
        // Templates per file type. The floppy check expects mounted files to be new FileInfo
        // objects, not these templates.
        fs.defaultFiletypes = new List<OS_Filesystem.FileInfoDefault>
        {
            new OS_Filesystem.FileInfoDefault { name = "text", info = new OS_Filesystem.FileInfo { name = "", type = OS_Filesystem.FileInfo.fileType.text, windowAsset = reader, data = "", location = "", children = new List<OS_Filesystem.FileInfo>() } },
            new OS_Filesystem.FileInfoDefault { name = "image", info = new OS_Filesystem.FileInfo { name = "", type = OS_Filesystem.FileInfo.fileType.image, windowAsset = viewer, data = "", location = "", children = new List<OS_Filesystem.FileInfo>() } },
            new OS_Filesystem.FileInfoDefault { name = "folder", info = new OS_Filesystem.FileInfo { name = "", type = OS_Filesystem.FileInfo.fileType.folder, windowAsset = fs.folderApp, data = "", location = "", children = new List<OS_Filesystem.FileInfo>() } },
        };

        OS_Window shop = Window("PerkShop", out App_PerkPage page);
        page.cardAsset = CardPrefab();
        page.cardParent = UI("Cards", shop.transform).transform;
        GameObject iconGo = Prefab("PerkIcon");
        iconGo.AddComponent<RectTransform>();
        iconGo.AddComponent<Tooltip>();
        Add<TextMeshProUGUI>("Stacks", iconGo.transform);
        page.iconAsset = iconGo.AddComponent<Image>();
        page.iconParent = UI("Icons", shop.transform).transform;
        page.purchaseButton = Add<Button>("Purchase", shop.transform);
        page.purchaseButton.onClick.AddListener(page.PurchaseSelected);
        // RectTransform fills the T slot because the fulfillment window needs no app of its own,
        // and the out value is discarded.
        page.fulfillmentWindow = Window("Fulfillment", out RectTransform _);

        // The order matters: OpenShop reads perks.exe as files[3], and stuff, files[2], gets a
        // child text file below.
        OS_DiskData desktop = ScriptableObject.CreateInstance<OS_DiskData>();
        desktop.diskName = "Desktop";
        // The "</page>" marker in readme splits it into the pages "one" and "two", and the newline
        // after the marker is not kept.
        desktop.files = new List<OS_Filesystem.FileInfo>
        {
            Info("readme", OS_Filesystem.FileInfo.fileType.text, "one</page>\ntwo"),
            Info("cat.png", OS_Filesystem.FileInfo.fileType.image, "cat"),
            Info("stuff", OS_Filesystem.FileInfo.fileType.folder, ""),
            Info("perks.exe", OS_Filesystem.FileInfo.fileType.program, "", shop),
        };
        desktop.files[2].children.Add(Info("inner", OS_Filesystem.FileInfo.fileType.text, "deep"));

        GameObject pc = new GameObject("Computer");
        pc.SetActive(false);
        // The computer stands one unit in front of the player, with the seat at the player's own
        // position.
        pc.transform.position = ENT_Player.playerObject.transform.position + Vector3.forward;
        pc.AddComponent<AudioSource>();
        pc.AddComponent<UT_EventController>();
        OS_Computer_Interface ci = pc.AddComponent<OS_Computer_Interface>();
        ci.computerID = id;
        ci.managerPrefab = os;
        ci.desktopData = desktop;
        ci.screenTakeover = Child("Takeover", pc.transform).AddComponent<UT_CameraTakeover>();
        ci.handPositions = new[] { Child("LeftHand", pc.transform).transform, Child("RightHand", pc.transform).transform };
        ci.playerPosition = Child("Seat", pc.transform).transform;
        ci.playerPosition.position = ENT_Player.playerObject.transform.position;
        // The lever carries a Grip child and an ObjectTagger. Its toggle's onEvent sets the lever
        // state, which the perk shop test reads back as leverPulled after Interact.
        GameObject lever = Child("Injection-Lever", pc.transform);
        Child("Grip", lever.transform);
        lever.AddComponent<ObjectTagger>();
        ci.lever = lever.AddComponent<CL_ToggleButton>();
        ci.lever.onEvent.AddListener(() => ci.SetLeverState(true));
        // The computer is activated only once every reference is set. The two frames that follow
        // let it start before the caller asks for its manager.
        pc.SetActive(true);
        Game.Step(2);
        return ci;
    }

    /// <summary>
    /// Every file gets the location "Desktop/" and a non-null child list. A custom file type is
    /// used only when a window is passed, as for programs.
    /// </summary>
    static OS_Filesystem.FileInfo Info(string name, OS_Filesystem.FileInfo.fileType type, string data, OS_Window window = null) =>
        new OS_Filesystem.FileInfo { name = name, type = type, data = data, location = "Desktop/", useCustomFiletype = window != null, windowAsset = window, children = new List<OS_Filesystem.FileInfo>() };

    /// <summary>
    /// Finds the desktop entry by name and returns its icon object. A name not on the desktop makes
    /// Find return null, and the member access then throws.
    /// </summary>
    static OS_File Icon(OS_Manager os, string name) =>
        os.GetFilesystem().desktop.subFiles.Find(f => f.name == name).fileObject;

    [Fact]
    public void Computer_ActivateBuildsTheDesktop_FilesOpenTheirApps_DeactivateLogsOff()
    {
        World.Start();
        OS_Computer_Interface ci = Computer("pc1");
        OS_Manager os = ci.GetComputer();
        // The manager copy is expected to be named OSManager, not after the OS_Manager template.
        Assert.Equal("OSManager", os.name);

        ci.ActivateComputer();
        // 30 frames allow for start-up. Afterwards this manager is the active computer, and the
        // icons follow the order of the desktop data.
        Game.Step(30);
        Assert.True(OS_Manager.inUse);
        Assert.Same(os, OS_Manager.activeComputer);
        Assert.True(os.osRoot.activeSelf);
        Assert.Equal(new[] { "readme", "cat.png", "stuff", "perks.exe" }, os.GetFilesystem().desktop.subFiles.ConvertAll(f => f.name));

        // A document opens in the reader, split into pages.
        Icon(os, "readme").OpenFile();
        Game.Step(2);
        App_DocumentReader doc = Object.FindObjectOfType<App_DocumentReader>();
        Assert.Equal("one", doc.text.text);
        // The single page marker gives "Page 1/2". ChangePage(1) then moves forward one page, and
        // the right button hides on the last page.
        Assert.Equal("Page 1/2", doc.pageCounter.text);
        doc.ChangePage(1);
        Assert.Equal("two", doc.text.text);
        Assert.False(doc.rightButton.gameObject.activeSelf);

        // A picture is looked up by name and shown at double size.
        Icon(os, "cat.png").OpenFile();
        Game.Step(2);
        App_PictureViewer pic = Object.FindObjectOfType<App_PictureViewer>();
        Assert.Equal("cat", pic.image.sprite.name);
        // The 64 by 64 picture named "cat" is shown at 128 by 128.
        Assert.Equal(new Vector2(128, 128), pic.GetComponent<RectTransform>().sizeDelta);

        // A folder opens a window filled with its children.
        Icon(os, "stuff").OpenFile();
        Game.Step(2);
        // The folder's window is reached through targetWindow on the FileInfo, and each of its
        // entries must have an icon object.
        OS_Folder folder = Icon(os, "stuff").fileInfo.targetWindow.GetComponent<OS_Folder>();
        Assert.Contains(folder.subFiles, f => f.name == "inner" && f.fileObject != null);

        // Logging off clears inUse and activeComputer and hides osRoot.
        ci.DeactivateComputer();
        Game.Step(2);
        Assert.False(OS_Manager.inUse);
        Assert.Null(OS_Manager.activeComputer);
        Assert.False(os.osRoot.activeSelf);
    }

    [Fact]
    public void Computer_FloppiesMountFoldersFromTheirData_AfterTheLoadingDialog()
    {
        World.Start();
        OS_DiskData asset = ScriptableObject.CreateInstance<OS_DiskData>();
        // Disk data d7 goes into the database so a floppy carrying diskdat:d7 can name it.
        asset.id = "d7";
        asset.diskName = "Archive";
        asset.files = new List<OS_Filesystem.FileInfo> { new OS_Filesystem.FileInfo { name = "log", type = OS_Filesystem.FileInfo.fileType.text, data = "x", location = "", children = new List<OS_Filesystem.FileInfo>() } };
        asset.diskDataSelectors = new List<OS_DiskData.DiskDataSelector> { new OS_DiskData.DiskDataSelector() };
        Database.diskData.Add(asset);
        OS_Computer_Interface ci = Computer("pc2");
        OS_Manager os = ci.GetComputer();
        OS_FloppyReader reader = new GameObject("FloppyReader").AddComponent<OS_FloppyReader>();
        reader.computerInterface = ci;
        ci.ActivateComputer();
        Game.Step(30);

        // Each floppy is a fresh copy of a new template and is inserted one frame after it exists.
        // The copy is expected to be consumed, reading as null 100 frames later.
        Item_Object Floppy(params string[] data)
        {
            Item_Object floppy = Object.Instantiate(ItemPrefab("Item_Floppy", Item.InteractType.usable, data));
            Game.Step(1);
            reader.InsertFloppy(ENT_Player.playerObject, floppy.itemData);
            return floppy;
        }
        Item_Object named = Floppy("name:Backup", "capacity:2", "file:text:note:hello", "file:text:todo:climb");
        Game.Step(100);
        Assert.True(named == null);
        Game.Step(25);
        // Within 125 frames of inserting, a loading message is showing. 70 more frames see the
        // folder mounted.
        Assert.True(os.messageManager.IsShowingMessage());
        Assert.NotNull(Object.FindObjectOfType<Message_Loading>());
        Game.Step(70);

        OS_Filesystem.FileInfo backup = os.GetFilesystem().desktop.subFiles.Find(f => f.name == "Backup");
        Assert.Equal(new[] { "note", "todo" }, backup.children.ConvertAll(f => f.name));
        Assert.Equal(new[] { "hello", "climb" }, backup.children.ConvertAll(f => f.data));
        // The mounted note is expected to be its own FileInfo, not the default text template.
        Assert.NotSame(os.GetFilesystem().GetDefaultFiletype("text"), backup.children[0]);
        // Only the first floppy has been inserted at this point, so there is one disk.
        Assert.Single(os.GetDiskController().GetDisks());

        Floppy("diskdat:d7");
        // 200 frames cover the whole insert, load and mount of the second floppy.
        Game.Step(200);
        OS_Filesystem.FileInfo archive = os.GetFilesystem().desktop.subFiles.Find(f => f.name == "Archive");
        Assert.Equal("log", archive.children[0].name);

        // Opening the mounted folder lists its files; a file in it opens the reader.
        backup.fileObject.OpenFile();
        Game.Step(2);
        backup.children[0].fileObject.OpenFile();
        Game.Step(2);
        Assert.Equal("hello", Object.FindObjectOfType<App_DocumentReader>().text.text);
    }

    static App_PerkPage OpenShop(OS_Computer_Interface ci, App_PerkPage.PerkPageType type)
    {
        OS_Window shop = ci.desktopData.files[3].windowAsset;
        // The page type is set on the template, so the copy opened below carries it.
        shop.GetComponent<App_PerkPage>().perkPageType = type;
        // A fixed seed of 5 makes the same cards appear on each run.
        ci.SetSeed(5);
        ci.ActivateComputer();
        Game.Step(30);
        Icon(ci.GetComputer(), "perks.exe").OpenFile();
        Game.Step(2);
        return Object.FindObjectOfType<App_PerkPage>();
    }

    [Fact]
    public void PerkShop_SellsTheChosenCard_ThroughTheLeverSequence()
    {
        World.Start();
        // A perk costing 3 goes into the database before the computer is built.
        Database.perkAssets.Add(NewPerk("Perk_Paid", 3));
        OS_Computer_Interface ci = Computer("pc3");
        SetRoaches(10);
        // The player holds 10 roaches before the shop opens.
        App_PerkPage page = OpenShop(ci, App_PerkPage.PerkPageType.regular);

        App_PerkPage_Card[] cards = Object.FindObjectsOfType<App_PerkPage_Card>();
        // The last card of a regular page costs roaches; the others are free.
        App_PerkPage_Card paid = System.Array.Find(cards, c => c.perk.id == "Perk_Paid");
        Assert.Equal("3", paid.costText.text);
        paid.Submit();
        page.purchaseButton.onClick.Invoke();
        // 10 - 3 leaves 7, and the flag recieved-pc3-perk carries the computer's id.
        Assert.Equal(7, CL_GameManager.roaches);
        Assert.True(CL_GameManager.GetGameFlag("recieved-pc3-perk").state);

        Game.Step(2);
        System.Array.Find(Object.FindObjectsOfType<OS_Window>(), w => w.name.StartsWith("Fulfillment")).QuitApp();
        Game.Step(10);
        // After the fulfillment window closes, the perk is still not given. It arrives only after
        // the lever is pulled and 180 frames pass, and the player is logged off by then.
        Assert.False(ENT_Player.playerObject.HasPerk("Perk_Paid"));
        ci.lever.Interact();
        Assert.True(ci.systemData.leverPulled);
        Game.Step(180);
        Assert.True(ENT_Player.playerObject.HasPerk("Perk_Paid"));
        Assert.False(OS_Manager.inUse);
    }

    [Fact]
    public void PerkShop_UnstablePerksComeAtOnce_AndCompetitiveModeRefuses()
    {
        World.Start();
        // Three unstable perks, so the unstable page has only these to draw from.
        Database.perkAssets.AddRange(new[] { NewPerk("Perk_Wild", 0, Perk.PerkPool.unstable), NewPerk("Perk_Wilder", 0, Perk.PerkPool.unstable), NewPerk("Perk_Wildest", 0, Perk.PerkPool.unstable) });
        OS_Computer_Interface ci = Computer("pc4");
        App_PerkPage page = OpenShop(ci, App_PerkPage.PerkPageType.unstable);
        App_PerkPage_Card card = Object.FindObjectOfType<App_PerkPage_Card>();
        Assert.All(Object.FindObjectsOfType<App_PerkPage_Card>(), c => Assert.Equal(Perk.PerkPool.unstable, c.perk.spawnPool));
        card.Submit();
        page.purchaseButton.onClick.Invoke();
        Game.Step(60);
        // An unstable perk is given within 60 frames of purchase without the lever, and the
        // computer logs off.
        Assert.True(ENT_Player.playerObject.HasPerk(card.perk.id));
        Assert.False(OS_Manager.inUse);

        OS_Computer_Interface other = Computer("pc5");
        // Competitive mode is switched on only for the second computer and switched back in
        // finally, because the setting outlives the test.
        SettingsManager.settings.g_competitive = true;
        try
        {
            App_PerkPage refused = OpenShop(other, App_PerkPage.PerkPageType.unstable);
            // Opening the shop in competitive mode shows a message. Pressing purchase is then
            // expected to grant nothing, so no recieved-pc5-perk flag exists.
            Assert.True(other.GetComputer().messageManager.IsShowingMessage());
            refused.purchaseButton.onClick.Invoke();
            Game.Step(60);
            Assert.Null(CL_GameManager.GetGameFlag("recieved-pc5-perk"));
        }
        finally
        {
            SettingsManager.settings.g_competitive = false;
        }
    }

    static T Open<T>(OS_Computer_Interface ci, string file, OS_Window window) where T : Component
    {
        // The program file joins the desktop data before activation, so the desktop built on
        // activation includes its icon.
        ci.desktopData.files.Add(Info(file, OS_Filesystem.FileInfo.fileType.program, "", window));
        ci.ActivateComputer();
        Game.Step(30);
        Icon(ci.GetComputer(), file).OpenFile();
        Game.Step(2);
        return Object.FindObjectOfType<T>();
    }

    static void CloseMessage(string text)
    {
        // Takes the first message whose text contains the given part. Closing it with an empty
        // argument and stepping a frame lets it go, and no match leaves m null so the next call
        // throws.
        Message m = System.Array.Find(Object.FindObjectsOfType<Message>(), x => x.textObject.text.Contains(text));
        m.CloseMessage("");
        Game.Step(2);
    }

    [Fact]
    public void SavePage_ListsSaves_ReformatsDisksIntoASave_RunsTheScan_AndLoadsIt()
    {
        World.Start();
        // The save app template, with three menus found by name and child windows for fulfillment,
        // scan and scan finish that the app opens later.
        OS_Window w = Window("SavePage", out App_SavePage page);
        page.floppyText = Add<TextMeshProUGUI>("Saves", w.transform);
        page.diskCardParent = UI("Cards", w.transform).transform;
        GameObject cardGo = Prefab("DiskCard");
        page.cardPrefab = cardGo.AddComponent<App_SavePage_DiskCard>();
        page.cardPrefab.text = Add<TextMeshProUGUI>("Text", cardGo.transform);
        page.menus = new List<App_SavePage.Menu>();
        foreach (string m in new[] { "main", "reformat", "nodisks" })
        {
            page.menus.Add(new App_SavePage.Menu { name = m, windowObject = UI(m, w.transform) });
        }
        page.fulfillmentWindow = Window("SaveFulfillment", out RectTransform _);
        page.scanWindow = Window("Scan", out App_SavePage_Scan scan);
        scan.image = Add<Image>("Image", scan.transform);
        scan.foreground = Add<Image>("Foreground", scan.transform);
        scan.crosshair = UI("Crosshair", scan.transform).transform;
        // Two scan pictures and one foreground. The test only needs the scan image to receive some
        // sprite.
        scan.sprites = new List<Sprite> { Picture("brain", 8), Picture("skull", 8) };
        scan.foregroundSprites = new List<Sprite> { Picture("lines", 8) };
        page.scanFinishWindow = Window("ScanFinish", out RectTransform _);
        OS_Computer_Interface ci = Computer("pc6");
        OS_Manager os = ci.GetComputer();

        // page now refers to the running copy, and the fields set above came with it from the
        // template.
        page = Open<App_SavePage>(ci, "backup.exe", w);
        // With no saves yet, the save line reads NO BACKUP DATA FOUND.
        Assert.Equal("SAVES | <mspace=5>NO BACKUP DATA FOUND", page.floppyText.text);
        Assert.True(page.menus[0].windowObject.activeSelf);
        // Without disks the reformat menu gives way to "nodisks".
        page.ChangeMenu("reformat");
        // menus[2] is the nodisks menu.
        Assert.True(page.menus[2].windowObject.activeSelf);

        Item_Object floppy = Object.Instantiate(ItemPrefab("Item_Floppy", Item.InteractType.usable, "name:Backup", "capacity:2"));
        // The floppy is loaded straight into the manager rather than through a reader. After 120
        // frames the "Disk mounted" message is closed.
        os.LoadFloppy(floppy.itemData);
        Game.Step(120);
        CloseMessage("Disk mounted");
        page.ChangeMenu("nodisks");
        // With a disk mounted, asking for nodisks lands on menus[1], the reformat menu.
        Assert.True(page.menus[1].windowObject.activeSelf);
        // The card shows the disk's name and its capacity of 2 from the data.
        Assert.Equal("Backup\nCapacity: 2x", Object.FindObjectOfType<App_SavePage_DiskCard>().text.text);

        // Proceed, the reformat loads, the disk becomes a save of its capacity and is wiped.
        page.StartReformat();
        Game.Step(2);
        // Closing the "erase all data" warning goes ahead with the reformat.
        CloseMessage("erase all data");
        Game.Step(30);
        // The save for pc6 holds 2, the disk's capacity. The disk is gone from the controller, and
        // its folder is gone from the desktop.
        Assert.Equal(2, CL_SaveManager.GetSaveStateByID("pc6", CL_SaveManager.SaveState.SaveType.disk).amount);
        Assert.Equal("SAVES | <mspace=5>pc6:<color=red>2</color> ", page.floppyText.text);
        Assert.Empty(os.GetDiskController().GetDisks());
        Assert.DoesNotContain(os.GetFilesystem().desktop.subFiles, f => f.name == "Backup");

        // The fulfillment window, then the scan under the revive overlay; it heals and buffs.
        Game.Step(30);
        OS_Window Find(string name) => System.Array.Find(Object.FindObjectsOfType<OS_Window>(), x => x.name.StartsWith(name));
        Find("SaveFulfillment").QuitApp();
        // Health is lowered before the scan so that its healing shows.
        ENT_Player.playerObject.health = 0.3f;
        Game.Step(60);
        Assert.True(CL_UIManager.instance.reviveGroup.gameObject.activeSelf);
        Assert.NotNull(Object.FindObjectOfType<App_SavePage_Scan>().image.sprite);
        // 420 frames let the scan heal the player to full and give the roided buff. 90 more frames
        // and the revive overlay is off.
        Game.Step(420);
        Assert.True(ENT_Player.playerObject.health >= 1f);
        Assert.True(ENT_Player.playerObject.curBuffs.GetBuff("roided") > 0);
        Game.Step(90);
        Assert.False(CL_UIManager.instance.reviveGroup.gameObject.activeSelf);
        Find("ScanFinish").QuitApp();
        Game.Step(60);
        Assert.True(page.menus[0].windowObject.activeSelf);

        // Loading the computer's disk save logs off and uses one of its lives.
        page.LoadSave();
        Game.Step(300);
        Assert.False(OS_Manager.inUse);
        Assert.Equal(1, CL_SaveManager.GetNumberOfDiskLives());
        Assert.Contains(World.Screen, l => l.Contains("Life Lost. 1 Life Remaining."));
    }

    [Fact]
    public void TrainingControls_TogglesSetTheSectorAndItsFlags_RaceLocksHazards_AZoneStaysOn()
    {
        World.Start();
        // Set before opening so the app reads a flood speed of 0.4 into its slider. It is reset to
        // null in finally.
        GamemodeModule_Training.sectorSettings = new GamemodeModule_Training.SectorSettings { floodSpeed = 0.4f };
        OS_Window w = Window("TrainingControls", out App_TrainingSectorControls app);
        app.floodSpeedSlider = Add<DarkMachine.UI.SubmitSlider>("FloodSpeed", w.transform);
        // Nine toggles by id, each with a label and linked to the app, which is expected to index
        // them in toggleList by id.
        foreach (string id in new[] { "modeStandard", "modeRace", "zoneClimbing", "zoneItems", "zoneMastery", "hazardBarnacles", "hazardFlood", "hazardDrones", "hazardTurrets" })
        {
            Toggle t = Add<Toggle>(id, w.transform);
            Add<TextMeshProUGUI>("Label", t.transform);
            App_TrainingSectorControls_Toggle toggle = t.gameObject.AddComponent<App_TrainingSectorControls_Toggle>();
            toggle.id = id;
            toggle.app = app;
        }
        try
        {
            app = Open<App_TrainingSectorControls>(Computer("pc7"), "training.exe", w);
            // T finds a toggle by id, and Click sends it a left pointer click.
            Toggle T(string id) => app.toggleList[id].GetToggle();
            void Click(string id) => T(id).OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
            // settings is read once. The asserts on it below hold only because the app changes
            // this same object.
            GamemodeModule_Training.SectorSettings settings = GamemodeModule_Training.GetSectorSettings();
            Assert.Equal(0.4f, app.floodSpeedSlider.value);
            Assert.True(T("modeStandard").isOn && T("zoneItems").isOn && !T("modeRace").isOn);

            Click("hazardFlood");
            // Turning flood on unlocks the flood speed slider and sets the hazardFlood flag.
            Assert.True(settings.hazardFlood && app.floodSpeedSlider.interactable);
            Assert.True(CL_GameManager.GetGameFlag("hazardFlood").state);
            // Drones stay locked without their achievement.
            Assert.False(T("hazardDrones").interactable);

            // Race clears and locks every hazard, and the standard mode unchecks.
            Click("modeRace");
            Assert.True(settings.race && T("modeRace").isOn && !T("modeStandard").isOn);
            Assert.False(settings.hazardFlood || T("hazardFlood").isOn || T("hazardFlood").interactable || app.floodSpeedSlider.interactable);
            // A locked toggle's label turns grey, and a click on it then changes nothing.
            Assert.Equal(Color.grey, T("hazardFlood").GetComponentInChildren<TMP_Text>().color);
            Click("hazardFlood");
            Assert.False(settings.hazardFlood);
            Assert.True(CL_GameManager.GetGameFlag("race").state);

            // Turning every zone off leaves climbing on.
            Click("zoneClimbing");
            Click("zoneItems");
            Click("zoneMastery");
            // Turning off the last zone would leave none, so climbing is expected to come back on.
            Assert.True(settings.zoneClimbing && T("zoneClimbing").isOn);
            Assert.False(settings.zoneItems || settings.zoneMastery);

            Click("modeStandard");
            Assert.False(settings.race);
            // Back in standard mode, the hazards unlock again.
            Assert.True(T("hazardBarnacles").interactable);
        }
        finally
        {
            GamemodeModule_Training.sectorSettings = null;
        }
    }

    static void Press(string action)
    {
        // Holds the action pressed for one frame and released for the next, which counts as a
        // single press.
        UnityEngine.InputSystem.InputAction a = InputManager.GetPlayerInput().actions.FindAction(action);
        a.StubSetPressed(true);
        Game.Step(1);
        a.StubSetPressed(false);
        Game.Step(1);
    }

    [Fact]
    public void Floppy_FirePressedHoldingItAtTheReader_InsertsIt_AndTheComputerMountsIt()
    {
        World.Start();
        OS_Computer_Interface ci = Computer("pc8");
        // The floppy template is tagged Item and Prop, has a prop component and a hand item for
        // holding it, and has an interactor that acts on objects tagged FloppyReader.
        Item_Object prefab = ItemPrefab("Item_Floppy", Item.InteractType.usable, "name:Backup", "file:text:note:hello");
        prefab.GetComponent<ObjectTagger>().tags.AddRange(new[] { "Item", "Prop" });
        // The physics here reduces this to a box reaching 0.15 either side of the item's position.
        prefab.GetComponent<BoxCollider>().size = Vector3.one * 0.3f;
        prefab.gameObject.AddComponent<CL_Prop>();
        GameObject hand = Prefab("Item_Floppy_Hand");
        hand.AddComponent<ViewSway>();
        prefab.itemData.handItemAsset = hand.AddComponent<HandItem>();
        prefab.itemData.interactor = ScriptableObject.CreateInstance<Item_Interactor_Floppy>();
        prefab.itemData.interactor.interactionTag = "FloppyReader";
        // The point is 0.45 up and 1 forward of the player. The copy's gravity is off, so it stays
        // at that point.
        Vector3 ahead = ENT_Player.playerObject.transform.position + new Vector3(0, 0.45f, 1f);
        Object.Instantiate(prefab, ahead, Quaternion.identity).GetComponent<Rigidbody>().useGravity = false;
        Game.Step(2);
        Press("Fire1");
        // Fire1 picks the item up into the first hand.
        Assert.Equal("Item_Floppy", Inventory.instance.itemHands[0].currentItem.itemName);

        GameObject slot = new GameObject("FloppyReader");
        slot.transform.position = ahead;
        // The reader goes where the item was, now that the item is held. It gets a matching 0.3
        // box and the Button and FloppyReader tags.
        slot.AddComponent<BoxCollider>().size = Vector3.one * 0.3f;
        slot.AddComponent<ObjectTagger>().tags.AddRange(new[] { "Button", "FloppyReader" });
        OS_FloppyReader reader = slot.AddComponent<OS_FloppyReader>();
        reader.computerInterface = ci;
        Game.Step(2);
        // The hand's interact prompt shows once the tagged reader is in front of the player.
        Assert.True(ENT_Player.playerObject.hands[0].uiInteract.gameObject.activeSelf);
        Press("Fire1");
        Assert.Null(Inventory.instance.itemHands[0].currentItem);
        Assert.True(reader.hasBeenPressed);
        // 100 frames later the disk is queued in the controller, though the computer is not in
        // use.
        Game.Step(100);
        Assert.Single(ci.GetComputer().GetDiskController().disks);

        // The queued disk mounts once the computer is in use.
        ci.ActivateComputer();
        // Activating the computer mounts the queued disk within 200 frames.
        Game.Step(200);
        OS_Filesystem.FileInfo backup = ci.GetComputer().GetFilesystem().desktop.subFiles.Find(f => f.name == "Backup");
        Assert.Equal("hello", backup.children[0].data);
    }

    /// <summary>Scene content answering the OS event system's clicks.</summary>
    class ClickTarget : MonoBehaviour, OSPointerClickHandler
    {
        /// <summary>
        /// Records buttons in the order the OS event system delivered them.
        /// </summary>
        public List<PointerEventData.InputButton> clicks = new List<PointerEventData.InputButton>();
        public void OSPointerClick(PointerEventData e) => clicks.Add(e.button);
    }

    [Fact]
    public void Clicks_OSEventSystemReachesTheFrontGraphicsHandler_AndADoubleClickOpensAFile()
    {
        World.Start();
        OS_Computer_Interface ci = Computer("pc9");
        OS_Manager os = ci.GetComputer();
        ci.ActivateComputer();
        Game.Step(30);
        // Child 0 is Screen, the first child Computer makes under the manager root. The raycaster
        // and both event systems go on it.
        GameObject screen = os.transform.GetChild(0).gameObject;
        screen.AddComponent<GraphicRaycaster>();
        screen.AddComponent<EventSystem>();
        OS_EventSystem events = screen.AddComponent<OS_EventSystem>();
        // The OS pointer is the cursor, which Click moves.
        events.pointer = os.cursor.transform;
        GameObject targets = UI("Targets", os.osRoot.transform);
        ClickTarget Target(string name, float x)
        {
            GameObject go = UI(name, targets.transform);
            go.AddComponent<Image>();
            go.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, 0);
            return go.AddComponent<ClickTarget>();
        }
        // Front is made after Back, 40 units to its right. A click at x=30 is expected to reach
        // only Front, and one at x=-30 only Back.
        ClickTarget back = Target("Back", 0), front = Target("Front", 40);
        // Moves the cursor, then presses and releases the key one frame apart.
        void Click(float x, KeyCode key)
        {
            os.cursor.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, 0);
            Game.Step(1);
            Input.StubPressKey(key);
            Game.Step(1);
            Input.StubReleaseKey(key);
            Game.Step(1);
        }
        Click(30, KeyCode.Mouse0);
        Click(30, KeyCode.Mouse1);
        Click(-30, KeyCode.Mouse0);
        Assert.Equal(new[] { PointerEventData.InputButton.Left, PointerEventData.InputButton.Right }, front.clicks);
        Assert.Equal(new[] { PointerEventData.InputButton.Left }, back.clicks);

        // The computer's own input module: two left clicks within half a second open a file.
        OS_File readme = Icon(os, "readme");
        var left = new PointerEventData(null) { button = PointerEventData.InputButton.Left };
        readme.OnPointerClick(left);
        // At 1/60 s a frame, 40 frames are about 0.67 s, too late for a double click. The 10
        // frames before the third click are about 0.17 s.
        Game.Step(40);
        readme.OnPointerClick(left);
        Assert.False(readme.open);
        Game.Step(10);
        readme.OnPointerClick(left);
        Assert.True(readme.open);
        Assert.NotNull(Object.FindObjectOfType<App_DocumentReader>());
    }

    [Fact]
    public void Files_RenamedThroughTheirNameField_AndDraggedIntoAFolderWindow()
    {
        World.Start();
        OS_Computer_Interface ci = Computer("pc10");
        OS_Manager os = ci.GetComputer();
        ci.ActivateComputer();
        Game.Step(30);
        OS_File readme = Icon(os, "readme");
        Changeable_Text rename = readme.nameText.gameObject.AddComponent<Changeable_Text>();
        rename.updateEvent = new UnityEngine.Events.UnityEvent<string>();
        // The rename field's update event writes back through SetText.
        rename.updateEvent.AddListener(readme.SetText);
        Game.Step(1);
        rename.SetEditable();
        Assert.True(readme.nameText.interactable);
        readme.nameText.text = "notes";
        rename.UpdateText();
        // The file's info takes the new name, the object is renamed to the name plus _File, and
        // editing closes.
        Assert.Equal("notes", readme.fileInfo.name);
        Assert.Equal("notes_File", readme.name);
        Assert.False(readme.nameText.interactable);

        // A folder window (tagged Folder, on the OS layer) under the pointer takes the dragged file.
        os.transform.GetChild(0).gameObject.AddComponent<GraphicRaycaster>();
        Icon(os, "stuff").OpenFile();
        Game.Step(2);
        OS_Folder folder = Icon(os, "stuff").fileInfo.targetWindow.GetComponent<OS_Folder>();
        folder.gameObject.AddComponent<Image>();
        folder.tag = "Folder";
        // Layer OS is 13 in the layer table. The drop target also needs an Image and the tag
        // Folder.
        folder.gameObject.layer = LayerMask.NameToLayer("OS");
        // The folder window and the drag both sit at (500, 500), so the drop lands on the folder.
        folder.transform.position = new Vector3(500, 500, 0);
        var drag = new PointerEventData(null) { position = new Vector2(500, 500) };
        readme.OnBeginDrag(drag);
        readme.OnDrag(drag);
        readme.OnEndDrag(drag);
        Assert.Contains(readme.fileInfo, folder.subFiles);
        Assert.DoesNotContain(readme.fileInfo, os.GetFilesystem().desktop.subFiles);
        Assert.Equal("Desktop/stuff/", readme.fileInfo.location);
        Assert.Same(folder.contents.transform, readme.transform.parent);
        // The moved file is placed at a y of -20 or below inside the folder.
        Assert.True(readme.fileInfo.position.y <= -20);
    }

    [Fact]
    public void Dialogs_Tooltips_ContextMenus_SoundKeys_Cursor_AndTheAsciiGrid()
    {
        World.Start();
        OS_Computer_Interface ci = Computer("pc11");
        OS_Manager os = ci.GetComputer();
        ci.ActivateComputer();
        Game.Step(30);
        // All OS sounds share one speaker, so the click set's AudioSource holds whichever clip
        // played last, named after its key.
        string Heard() => os.audioClipHandler.GetGroup("os").GetSet("click").aud.clip.name;
        Transform root = os.osRoot.transform;

        // A dialog blocks the desktop until its second option answers it.
        int answered = 0;
        // A type name not among messageTypes still gets a dialog, with the blocker and option A
        // shown.
        os.messageManager.CreateMessage(new Message_Manager.Message_Packet { type = "none-such", message = "Delete?", closeText = "Yes", aText = "No", optionAFunction = () => answered++ });
        Message m = Object.FindObjectOfType<Message>();
        Assert.True(os.messageManager.blocker.gameObject.activeSelf && m.optionAText.transform.parent.gameObject.activeSelf);
        m.OptionA("");
        Game.Step(1);
        Assert.Equal(1, answered);
        Assert.False(os.messageManager.IsShowingMessage() || os.messageManager.blocker.gameObject.activeSelf);
        // Answering the dialog plays the app-button sound.
        Assert.Equal("app-button", Heard());

        // A tooltip shows after resting half a second and hides on leaving.
        Tooltip_Manager tips = UI("Tips", root).AddComponent<Tooltip_Manager>();
        tips.tipText = Add<TextMeshProUGUI>("Text", tips.transform);
        tips.tipWindow = UI("Window", tips.transform).GetComponent<RectTransform>();
        Tooltip tip = Icon(os, "readme").gameObject.AddComponent<Tooltip>();
        tip.tip = "A document";
        Game.Step(1);
        tip.OnPointerEnter(null);
        // At 1/60 s a frame, 20 frames are 0.33 s, under the half second, and 40 frames are 0.67
        // s, over it.
        Game.Step(20);
        Assert.False(tips.tipWindow.gameObject.activeSelf);
        Game.Step(20);
        Assert.True(tips.tipWindow.gameObject.activeSelf);
        Assert.Equal("A document", tips.tipText.text);
        tip.OnPointerExit(null);
        Assert.False(tips.tipWindow.gameObject.activeSelf);

        // A right click opens the context menu; an option runs its event and closes the menu.
        ContextMenu_Manager menus = UI("Menus", root).AddComponent<ContextMenu_Manager>();
        menus.contextMenu = UI("Menu", menus.transform).GetComponent<RectTransform>();
        menus.contextOptionPrefab = Prefab("Option").AddComponent<Button>();
        Add<Text>("Label", menus.contextOptionPrefab.transform);
        ContextMenu context = Icon(os, "stuff").gameObject.AddComponent<ContextMenu>();
        var open = new UnityEngine.Events.UnityEvent();
        open.AddListener(() => answered++);
        context.options = new List<ContextMenu.ContextOption> { new ContextMenu.ContextOption { text = "Open", clickEvent = open } };
        Game.Step(1);
        var click = new PointerEventData(null) { button = PointerEventData.InputButton.Left };
        context.OnPointerClick(click);
        // A left click opens nothing; only the right button opens the menu.
        Assert.False(menus.contextMenu.gameObject.activeSelf);
        click.button = PointerEventData.InputButton.Right;
        context.OnPointerClick(click);
        Button option = menus.contextMenu.GetComponentInChildren<Button>();
        Assert.Equal("Open", option.GetComponentInChildren<Text>().text);
        option.onClick.Invoke();
        Assert.Equal(2, answered);
        Assert.False(menus.contextMenu.gameObject.activeSelf);

        // Sound keys: a sound player's name under "os:", a button's press.
        OS_SoundPlayer player = UI("Startup", root).AddComponent<OS_SoundPlayer>();
        player.soundName = "startup";
        // The player's name "startup" is expected to play as that same key in the os group.
        player.Play();
        Assert.Equal("startup", Heard());
        Button button = Add<Button>("Button", root);
        button.gameObject.AddComponent<OS_ButtonAudio>();
        button.onClick.Invoke();
        Assert.Equal("app-button", Heard());

        // The game view swaps the cursor for crosshairs while the pointer is over it.
        os.crosshairTexture = Picture("crosshairs", 8);
        UI_Camera view = Add<UI_Camera>("GameView", root);
        Game.Step(1);
        view.OnPointerEnter(null);
        // Over the game view the cursor image is the crosshair sprite, and leaving clears
        // mouseOver.
        Assert.Same(os.crosshairTexture, os.cursor.GetImage().sprite);
        view.OnPointerExit(null);
        Assert.False(UI_Camera.mouseOver);
        CloseOnMouseExit popup = Add<CloseOnMouseExit>("Popup", root);
        popup.OnPointerExit(null);
        // Leaving the popup hides it.
        Assert.False(popup.gameObject.activeSelf);

        AsciiGrid grid = UI("Grid", root).AddComponent<AsciiGrid>();
        // The grid's size and text object are set while it is inactive. The component stays
        // disabled after the object is active again, and the calls below write to it directly.
        grid.enabled = false;
        grid.gameObject.SetActive(false);
        grid.width = 4;
        grid.height = 2;
        grid.asciiText = Add<TextMeshProUGUI>("Text", grid.transform);
        grid.gameObject.SetActive(true);
        grid.AddString(1, 0, "abcdef");
        grid.FillRect(3, 1, 2, 1, '#');
        grid.SetChar(9, 0, '!');
        // Text running past the 4 columns is dropped, not wrapped, so row 0 reads " abc". SetChar
        // at column 9 is outside the grid and changes nothing.
        Assert.Equal(" abc" + System.Environment.NewLine + "  ##", grid.asciiText.text);
    }

    #endregion
}
