/*
 * Links an in-world computer to its own OS_Manager, which Start spawns from a prefab, points back
 * at this object and the camera takeover, and leaves inactive. ActivateComputer turns that manager
 * on and starts the hum, DeactivateComputer hands shutdown to the manager, and Update eases the
 * hum's pitch and volume toward pitchTarget each frame. The spawned manager is hidden when this
 * object is disabled and destroyed along with it.
 */
using Unity.Mathematics;
using UnityEngine;

public class OS_Computer_Interface : MonoBehaviour, SaveableObject, Seedable
{
    public OS_Manager managerPrefab;
    private OS_Manager os;

    public OS_DiskData desktopData;

    public UT_CameraTakeover screenTakeover;

    public Transform[] handPositions;
    public Transform playerPosition;

    public CL_ToggleButton lever;
    public string computerID;

    private AudioSource aud;
    private float pitchTarget;
    private float volume;

    /// <summary>
    /// Stays -1 until SetSeed is called; Update shows it in the debug label.
    /// </summary>
    private int seed = -1;

    private UT_EventController eventController;

    public SystemData systemData = new SystemData();

    public class SystemData
    {
        public bool leverPulled;
        public bool floppyInserted;
    }

    void Start()
    {
        os = Instantiate(managerPrefab, null);
        os.name = "OSManager";
        os.cameraControl = screenTakeover;
        systemData.leverPulled = false;
        os.worldInterface = this;
        Debug.Log(os.worldInterface);
        os.gameObject.SetActive(false);
        aud = GetComponent<AudioSource>();
        volume = aud.volume;

        eventController = GetComponent<UT_EventController>();

        // The event replays only when the computer has an ID and the session flag
        // "recieved-<ID>-perk" exists and is set.
        if (computerID != "")
        {
            CL_GameManager.SessionFlag state = CL_GameManager.GetGameFlag("recieved-" + computerID + "-perk");

            if (state != null && state.state)
            {
                eventController.PlayEvent("injector-plunge");
            }
        }
    }

    private void OnDisable()
    {
        if (os != null)
            os.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        if (os == null) { }
    }

    private void OnDestroy()
    {
        if (os != null)
            Destroy(os.gameObject);
    }

    public void ActivateComputer()
    {
        // Activation is refused while loading, while reviving, and while the computer registered
        // as active is still in use; os exists only after Start has run.
        if (CL_GameManager.IsLoading() || CL_GameManager.gMan.IsReviving()) return;

        if (OS_Manager.activeComputer != null && OS_Manager.activeComputer.IsInUse())
        {
            return;
        }
        ENT_Player.playerObject.StashItemsInHand();
        os.gameObject.SetActive(true);
        os.Activate();
        aud.Play();
        pitchTarget = 1;
    }

    public void DeactivateComputer()
    {
        pitchTarget = 0.8f;
        os.Deactivate();
    }

    void Update()
    {
        // A pitchTarget of 1 eases toward pitch 1 and the full starting volume; 0.8 eases toward
        // pitch 0.8 and 80% of that volume.
        aud.pitch = Mathf.Lerp(aud.pitch, pitchTarget, Time.deltaTime * 1f);
        aud.volume = Mathf.Lerp(aud.volume, pitchTarget * volume, Time.deltaTime * 1f);

        if(CL_UIManager.debug)
        {
            CL_DebugView.draw.Label2D(transform.position, "Computer Seed: " + seed.ToString(), 8);
        }
    }

    public void SetLeverState(bool b)
    {
        systemData.leverPulled = b;
    }

    public OS_Manager GetComputer()
    {
        return os;
    }

    public UT_EventController GetEventController()
    {
        return eventController;
    }

    public SaveableInfo GetSaveInfo()
    {
        SaveableInfo info = new SaveableInfo();
        return info;
    }

    public void SetSaveInfo(SaveableInfo info)
    {
    }

    public void SetSeed(int s)
    {
        seed = s;
    }

    public int GetSeed()
    {
        return seed;
    }
}
