/*
 * Runs an in-world computer that the player can take control of. Activate starts a coroutine that
 * initializes the filesystem once, claims the static activeComputer and inUse flags, and swaps the
 * standard input module for this computer's own event system. It then takes over the camera, eases
 * the player to the seat position and processes any pending floppy, while Deactivate undoes the
 * switch. While active, Update moves a software cursor and limits interaction to the desktop or
 * the frontmost app window. App windows are tracked by string id in a list and a dictionary kept
 * in step, and the nested DiskController turns inserted floppies into desktop folders built from
 * their data strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class OS_Manager : MonoBehaviour
{
    #region variables
    /// <summary>
    /// Static, so every computer shares it. It becomes true one frame after activation starts and
    /// false in Deactivate, and Update does nothing while it is false.
    /// </summary>
    public static bool inUse = false;
    /// <summary>
    /// Cleared by Deactivate and OnDestroy only when it still points at this instance, so one
    /// computer never erases another's claim.
    /// </summary>
    public static OS_Manager activeComputer;

    public UnityEvent activateEvent;

    DiskController diskController;

    public Message_Manager messageManager;
    public OS_ResourceManager resources;
    public Transform appParent;

    public GameObject customInputModule;
    public GameObject osRoot;
    EventSystem computerEventSystem;

    public UnityEngine.UI.Selectable exitButton;

    public CanvasGroup computerGroup;
    OS_Filesystem filesystem;

    public UT_AudioClipHandler audioClipHandler;
    /// <summary>
    /// Static copy of the most recently enabled manager's audioClipHandler. Windows, OS_SoundPlayer
    /// and the disk sequence call PlaySound on it with "os:" keys.
    /// </summary>
    public static UT_AudioClipHandler soundPlayer;

    public RenderTexture renderTexture;

    public OS_Pointer cursor;
    public Sprite cursorTexture;
    public Sprite crosshairTexture;

    public Sprite handTexture;
    public Sprite fingerTexture;
    public Sprite magnifyingGlasstexture;
    /// <summary>
    /// Anchored (canvas-space) position of the software cursor, read by tooltips and held items.
    /// mouseRealPosition holds its transform position instead.
    /// </summary>
    public static Vector2 mousePosition;
    public static Vector2 mouseRealPosition;
    Vector2 lastMousePosition;
    /// <summary>
    /// Gates cursor movement in Update. Activation sets it true and Deactivate sets it false.
    /// </summary>
    public static bool mouseEnabled = true;

    /// <summary>
    /// Mirrors apps by id. CreateAppWindow and QuitAppWindow change both together so the two never
    /// disagree.
    /// </summary>
    Dictionary<string, Application> appDict;
    public bool canControl = false;

    public List<Application> apps;
    public class Application
	{
        public string id;
        public OS_Window app;
	}

    /// <summary>
    /// Only pointer and crosshairs change the sprite. The other values leave the current image as
    /// it is.
    /// </summary>
    public enum cursorType
	{
        pointer, finger, hand, magnifyingGlass, crosshairs
	}

    public UT_CameraTakeover cameraControl;
    public OS_Computer_Interface worldInterface;

    public CursorMode cursorMode = CursorMode.ForceSoftware;
    public float cursorFixDivisor = 2f;
    #endregion

    #region setup
    private void OnEnable()
    {
        soundPlayer = audioClipHandler;
    }

    private void OnDisable()
	{
    }

    private void OnDestroy()
    {
        if(OS_Manager.activeComputer == this)
            OS_Manager.activeComputer = null;
    }

    /// <summary>
    /// The cursor is initialized before SetCursorImage uses it, and osRoot starts hidden until
    /// ActivateComputer shows it. The event system comes from customInputModule, which activation
    /// and deactivation toggle.
    /// </summary>
    private void Awake()
    {
        cursor.Initialize(this);

        diskController = new DiskController();
        diskController.Initialize(this);

        SetCursorImage(cursorType.pointer);
        apps = new List<Application>();
        appDict = new Dictionary<string, Application>();

        filesystem = GetComponent<OS_Filesystem>();

        osRoot.SetActive(false);

        computerEventSystem = customInputModule.GetComponent<EventSystem>();
    }

    /// <summary>
    /// Set by the first ActivateComputer after the filesystem is initialized. Update returns early
    /// until then, and Deactivate never resets it.
    /// </summary>
    private bool hasInitialized = false;
    #endregion

    private void Update()
	{
        if (!hasInitialized)
            return;

        if (!OS_Manager.inUse || !canControl)
            return;

        SetDesktopInteractable();
        CheckAppSelectability();
        Cursor.visible = false;

        // With a gamepad the cursor drifts toward the selected control plus a wobble offset. Each
        // axis of the offset is a sine or cosine of unscaled time, so the offset times 5 is at
        // most 5 units per axis. The cursor covers deltaTime*10 of the gap each frame, about 17%
        // at 60 fps.
        if (InputManager.IsGamepad())
        {
            mousePosition = cursor.GetImage().rectTransform.anchoredPosition;
            Vector3 offset = new Vector3(Mathf.Sin(Time.unscaledTime), Mathf.Cos(Time.unscaledTime * 1.23f), 0);

            if(mouseEnabled)
            {
                if (computerEventSystem.currentSelectedGameObject != null)
                    cursor.transform.position = Vector3.Lerp(cursor.transform.position, computerEventSystem.currentSelectedGameObject.transform.position + (offset * 5f), Time.deltaTime * 10f);
            }

            lastMousePosition = mousePosition;
            mouseRealPosition = cursor.transform.position;
        }
		else
		{
            mousePosition = cursor.GetImage().rectTransform.anchoredPosition;

            if(mouseEnabled)
                cursor.transform.position += new Vector3(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"), 0) * 5f;

            lastMousePosition = mousePosition;
            mouseRealPosition = cursor.transform.position;
        }

        if (canControl)
        {
            // Each hand goes to the handPositions entry with the same index, so handPositions
            // needs at least as many entries as the player has hands. Scale eases toward 0.8, and
            // Deactivate restores it to 1.
            for(int i = 0; i < ENT_Player.playerObject.hands.Length; i++)
			{
                ENT_Player.playerObject.hands[i].MoveTo(worldInterface.handPositions[i].position);
                ENT_Player.playerObject.hands[i].handModel.localScale = Vector3.Lerp(ENT_Player.playerObject.hands[i].handModel.localScale, Vector3.one * 0.8f, Time.deltaTime * 5f);
                ENT_Player.playerObject.hands[i].SetSprite(ENT_Player.playerObject.hands[i].grabSprite);
            }
        }
    }

    #region window/app management
    /// <summary>
    /// Returns the registered window if the id already exists, so repeated calls with one id never
    /// make a second window. Otherwise it instantiates under appParent, initializes it, registers
    /// it in both collections and stores the id on it.
    /// </summary>
    public OS_Window CreateAppWindow(OS_Window appAsset, string id)
    {
        if (!appDict.ContainsKey(id))
        {
            OS_Window app = Instantiate(appAsset, appParent.position, Quaternion.identity, appParent).GetComponent<OS_Window>();
            app.Initialize(this);

            Application application = new Application();
            application.id = id;
            application.app = app;

            apps.Add(application);
            appDict.Add(id, application);

            app.SetID(id);
            return app;
        }
        return appDict[id].app;
    }

    /// <summary>
    /// Only hides the window, which stays registered, so a later CreateAppWindow with the same id
    /// returns this instance. SetDesktopInteractable ignores it while it is inactive.
    /// </summary>
    public void CloseAppWindow(OS_Window app, string id)
    {
        app.gameObject.SetActive(false);
    }

    /// <summary>
    /// Unregisters the id if present and destroys the object whether or not the id was known.
    /// </summary>
    public void QuitAppWindow(OS_Window app, string id)
    {
        if (appDict.ContainsKey(id))
        {
            apps.Remove(appDict[id]);
            appDict.Remove(id);
        }
        Destroy(app.gameObject);
    }
    #endregion

    #region this

    /// <summary>
    /// A showing message disables the desktop and exit button. With a gamepad, any active app
    /// window does the same. With a mouse, an open window only disables the exit button's
    /// UI_CloseButtonOnBack component.
    /// </summary>
    public void SetDesktopInteractable()
	{
        bool notInteractable = false;
        bool blockEscBack = false;

        if (messageManager.showingMessage)
            notInteractable = true;

        if (apps.Count > 0)
        {
            foreach (Application app in apps)
            {
                if (app.app.gameObject.activeInHierarchy)
                {
                    if (InputManager.IsGamepad())
                        notInteractable = true;

                    blockEscBack = true;
                    break;
                }
            }
        }

        if (exitButton != null)
        {
            exitButton.interactable = !notInteractable;
            exitButton.GetComponent<UI_CloseButtonOnBack>().enabled = !blockEscBack;
        }
        filesystem.desktop.GetComponent<CanvasGroup>().interactable = !notInteractable;
    }
	/// <summary>
	/// Makes every app child non-interactable, then re-enables only the last active one in sibling
	/// order, which is drawn on top. For children A (active), B (inactive), C (active), only C ends
	/// interactable, and none do while a message shows.
	/// </summary>
	private void CheckAppSelectability()
	{
        if (appParent.childCount == 0)
            return;

        CanvasGroup activeApp = null;
        for (int i = 0; i < appParent.childCount; i++)
		{
            CanvasGroup canvasGroup = appParent.GetChild(i).GetComponent<CanvasGroup>();
            if (canvasGroup != null)
            {
                if (messageManager.showingMessage)
                    canvasGroup.interactable = false;
                else
                {
                    canvasGroup.interactable = false;

                    if (canvasGroup.gameObject.activeInHierarchy)
                        activeApp = canvasGroup;
                }
            }
        }

        if (activeApp != null && !messageManager.showingMessage)
            activeApp.interactable = true;
    }
    #endregion

    #region cursor setting

    public void SetCursorImage(cursorType t)
	{
        switch (t)
        {
            case cursorType.pointer:
                cursor.SetSprite(cursorTexture);
                break;
            case cursorType.crosshairs:
                cursor.SetSprite(crosshairTexture);
                break;
            case cursorType.finger:
            case cursorType.hand:
            case cursorType.magnifyingGlass:
                break;
        }
    }
    #endregion

    #region activation
    public void Activate()
    {
        StartCoroutine(ActivateComputer());
    }

    public void SetInteractable(bool activate)
    {
        computerGroup.interactable = activate;
    }

    public void DeactivateEventSystem()
    {
        computerEventSystem.enabled = false;
    }

    public void ActivateEventSystem()
    {
        computerEventSystem.enabled = true;
    }

    /// <summary>
    /// The control flags are set after a one-frame yield, so Update skips its computer logic on the
    /// frame activation begins. The disk check and input map switch wait until the player reaches
    /// the seat.
    /// </summary>
    IEnumerator ActivateComputer()
    {
        if (!hasInitialized)
        {
            GetComponent<OS_Filesystem>().Initialize(this);
            hasInitialized = true;
        }

        activeComputer = this;
        // Makes the player release whatever it holds before control passes to the computer.
        ENT_Player.playerObject.LetGo();

        yield return null;

        canControl = true;
        OS_Manager.inUse = true;
        mouseEnabled = true;

        customInputModule.SetActive(true);
        computerEventSystem.enabled = true;
        CL_UIManager.instance.standardInputModule.SetActive(false);
        transform.GetChild(0).gameObject.SetActive(true);
        activateEvent.Invoke();

        CL_UIManager.instance.SetCrosshairVisibility(false);

        osRoot.SetActive(true);
        osRoot.transform.rotation = Quaternion.identity;
        cameraControl.TakeoverCamera();

        SetInteractable(true);

        // Each frame covers deltaTime*5 of the remaining distance, about 8% at 60 fps, and the
        // loop ends within 0.1 units. Only the seat's y angle is used, so the player stays
        // upright.
        while (Vector3.Distance(ENT_Player.playerObject.transform.position, worldInterface.playerPosition.position) > 0.1f)
        {
            ENT_Player.playerObject.transform.position = Vector3.Lerp(ENT_Player.playerObject.transform.position, worldInterface.playerPosition.position, Time.deltaTime * 5f);
            Quaternion keepUpright = Quaternion.Euler(0, worldInterface.playerPosition.rotation.eulerAngles.y, 0);
            ENT_Player.playerObject.transform.rotation = Quaternion.Lerp(ENT_Player.playerObject.transform.rotation, keepUpright, Time.deltaTime * 5f);

            yield return null;
        }

        // Floppies inserted while the computer is not under control only set newDiskLoaded, so
        // they are processed here once the player is seated.
        if(diskController != null)
		{
            if (diskController.newDiskLoaded)
            {
                StartCoroutine(diskController.DiskLoadSequence());
            }
        }
        InputManager.ActivateMap(1);
    }

    /// <summary>
    /// Snaps the player to the seat, restores the standard input module and crosshair, and releases
    /// the render texture. It then resets hand scale, ends the camera takeover, plays the logoff
    /// sound and freezes player input for a frame.
    /// </summary>
    public void Deactivate()
    {
        ENT_Player.playerObject.transform.position = worldInterface.playerPosition.position;

        OS_Manager.inUse = false;
        mouseEnabled = false;
        canControl = false;
        customInputModule.SetActive(false);
        CL_UIManager.instance.standardInputModule.SetActive(true);
        transform.GetChild(0).gameObject.SetActive(false);

        renderTexture.Release();

        if (OS_Manager.activeComputer == this)
            OS_Manager.activeComputer = null;

        CL_UIManager.instance.SetCrosshairVisibility(true);

        foreach (var item in ENT_Player.playerObject.hands)
            item.handModel.localScale = Vector3.one * 1f;

        osRoot.SetActive(false);
        cameraControl.EndTakeover();
        soundPlayer.PlaySound("os:logoff");
        ENT_Player.playerObject.FreezeInputForFrame();
    }
    #endregion

    public static OS_Manager GetCurrentOS()
	{
        return OS_Manager.activeComputer;
	}
    public OS_Filesystem GetFilesystem()
    {
        return this.filesystem;
    }

    #region disks/wiping

    public void LoadFloppy(Item floppy)
    {
        diskController.LoadDisk(floppy);
    }

    public DiskController GetDiskController()
    {
        return this.diskController;
    }

    /// <summary>
    /// disks holds every inserted floppy, loadedDisks those already turned into folders, and
    /// diskFolders the folders created, which WipeDisks removes.
    /// </summary>
    public class DiskController
    {
        OS_Manager os = null;
        List<Item> loadedDisks = new List<Item>();

        public bool newDiskLoaded = false;

        public List<Item> disks;

        List<OS_File> diskFolders = new List<OS_File>();
        bool isLoadingDisks = false;

        public void Initialize(OS_Manager o)
		{
            os = o;
            disks = new List<Item>();
            loadedDisks = new List<Item>();
        }

        /// <summary>
        /// Starts the load sequence right away only while the computer is under control. Otherwise
        /// ActivateComputer starts it after seating.
        /// </summary>
        public void LoadDisk(Item floppy)
		{
            disks.Add(floppy);
            newDiskLoaded = true;

            if (os.canControl)
                os.StartCoroutine(DiskLoadSequence());
        }

        public List<Item> GetDisks()
		{
            return loadedDisks;
		}

        /// <summary>
        /// isLoadingDisks makes overlapping starts exit at once. It disables the computer, waits
        /// 0.5 s, and shows a loading message with a floppy sound. When that message reference is
        /// null it re-enables input, posts a mounted notice and builds the folders.
        /// </summary>
        public IEnumerator DiskLoadSequence()
		{
            if (isLoadingDisks)
                yield break;
            isLoadingDisks = true;

            os.SetInteractable(false);
            yield return new WaitForSeconds(0.5f);
            // A disk inserted during the wait has its flag cleared here but is still built,
            // because CreateDiskContents walks the whole disks list.
            newDiskLoaded = false;

            Message_Manager.Message_Packet intro = new Message_Manager.Message_Packet();
            intro.type = "loading";
            intro.closeText = "OK";
            intro.message = "New disk detected. Loading..";
            intro.screenPos = new Vector2(0, 0);
            intro.data = new List<string>() { "1" };

            Message message = os.messageManager.CreateMessage(intro);
            OS_Manager.soundPlayer.PlaySound("os:floppy-load");

            while(message != null)
                yield return null;

            os.SetInteractable(true);

            intro = new Message_Manager.Message_Packet();
            intro.type = "default";
            intro.closeText = "OK";
            intro.message = "Disk mounted on desktop.";
            intro.screenPos = new Vector2(0, 0);
            message = os.messageManager.CreateMessage(intro);

            isLoadingDisks = false;
            CreateDiskContents();
		}

        /// <summary>
        /// Disks already in loadedDisks are skipped, so each floppy yields its folder once. Icon y
        /// is -Repeat(50*(i+2), 300): i=0 gives -100, i=3 gives -250, and i=4 wraps to 0.
        /// </summary>
        private void CreateDiskContents()
		{
            for (int i = 0; i < disks.Count; i++)
            {
                Item disk = disks[i];
                if (!loadedDisks.Contains(disk))
                {
                    loadedDisks.Add(disk);
                    Vector2 iconPos = new Vector2();
                    iconPos.x = -60;
                    iconPos.y = -Mathf.Repeat(50 * (i + 2), 300);
                    OS_File newFolder = null;

                    // "diskdat:<key>" disks load a disk data asset by key and copy its file list
                    // into a new folder.
                    if (disk.data[0].Contains("diskdat:"))
                    {
                        OS_DiskData data = GameObject.Instantiate(CL_AssetManager.GetDiskDataAsset(disk.data[0].Split(':')[1], ""));
                        data.Initialize();
                        newFolder = os.filesystem.desktop.NewFolder(iconPos, data.GetDiskName(), os.filesystem.GetIcon("disk"), false);
                        newFolder.fileInfo.children = new List<OS_Filesystem.FileInfo>();
                        newFolder.fileInfo.children.AddRange(data.GetFiles());
                    }

                    // "name:<label>" disks make a folder named by the label and fill it from
                    // "file:<type>:<name>:<data>" entries. Each entry copies the filesystem's
                    // default file for that type.
                    if (disk.data[0].Contains("name:"))
                    {
                        string output = "Disk " + i;
                        output = disk.data[0].Split(':')[1];

                        newFolder = os.filesystem.desktop.NewFolder(iconPos, output, os.filesystem.GetIcon("disk"), false);

                        if (newFolder.fileInfo.children == null)
                            newFolder.fileInfo.children = new List<OS_Filesystem.FileInfo>();

                        int childCount = 0;
                        foreach (string str in disk.data)
                        {
                            if (str.Contains(":"))
                            {
                                // A file entry needs at least four colon-separated parts, and
                                // anything after a fourth colon is not kept.
                                string[] command = str.Split(":");
                                if (command[0] == "file")
                                {
                                    childCount++;

                                    string fileType = command[1];
                                    string fileName = command[2];
                                    string fileData = command[3];

                                    OS_Filesystem.FileInfo newFile = ObjectExtensions.Copy(os.GetFilesystem().GetDefaultFiletype(fileType));
                                    newFile.name = fileName;
                                    newFile.data = fileData;
                                    Vector2 pos = new Vector2();
                                    // Child x is -Repeat(70*n, 300): the first file sits at -70,
                                    // the fourth at -280, and the fifth wraps to -50.
                                    pos.x = -Mathf.Repeat(70 * (childCount), 300);
                                    pos.y = -25;
                                    newFile.position = pos;

                                    newFolder.fileInfo.children.Add(newFile);
                                }
                            }
                        }
                    }
                    diskFolders.Add(newFolder);
                }
            }
        }

        /// <summary>
        /// Walks the folders backward, closing and deleting each non-null one. It then clears all
        /// three lists, so the same items could be loaded again.
        /// </summary>
        internal void WipeDisks()
        {
            Debug.Log(diskFolders.Count);

            for (int i = diskFolders.Count - 1; i >= 0;  i--)
            {
                if (diskFolders[i] != null)
                {
                    Debug.Log("Removing this/Test");
                    diskFolders[i].CloseFileRecursive();
                    diskFolders[i].DeleteFile();
                }
            }
            diskFolders.Clear();
            loadedDisks.Clear();
            disks.Clear();
        }
    }

    /// <summary>
    /// Returns the static flag, which is shared by all computers rather than specific to this
    /// instance.
    /// </summary>
    internal bool IsInUse()
    {
        return inUse;
    }

    #endregion
}
