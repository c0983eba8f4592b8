/*
 * Runs a first-person player character. It moves a CharacterController from its own velocity,
 * climbs with two hands that each lose and regain grip, grabs props and presses buttons, and
 * handles damage, death, buffs, perks, save data and console commands. FixedUpdate runs Movement
 * (gravity, friction, jumps, the pull from Hang, then cCon.Move) and records where the body and
 * camera target ended up at each fixed step. LateUpdate reads crouch and debug keys, runs
 * MouseLook (which places the camera between those recorded positions), Actions (InteractCheck per
 * hand), fall damage and buff updates, and then starts a coroutine that carries the player with a
 * moving soft parent. The methods share state: vel, the contact data (hitNormal, hitTime) that
 * OnControllerColliderHit writes and LateUpdate expires, each hand's interactState that IsHanging
 * and Movement read, and curBuffs, whose summed values feed most multipliers.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using Unity.Mathematics;
using static Unity.Mathematics.math;

/// <summary>
/// The negative execution order runs this component's callbacks, Awake included, before those of
/// default-order scripts. That way playerObject and the inventory exist before other scripts read
/// them.
/// </summary>
[DefaultExecutionOrder(-10)]
public class ENT_Player : GameEntity
{
    /// <summary>
    /// Found by name in Start. Supplies the pause, lock, freecam and revive flags, the corrected
    /// height and the UI manager.
    /// </summary>
    private CL_GameManager gMan;
    public CharacterController cCon;
    public Transform effectsRoot;
    /// <summary>
    /// Assigned in Awake. GetPlayer looks it up again by GameObject name if it is still null.
    /// </summary>
    public static ENT_Player playerObject;
    private Inventory inventory;
    /// <summary>
    /// Countdown for SlowTick. LateUpdate resets it to 0.15 when it reaches zero, so surface
    /// detection and height achievements run about seven times a second instead of every frame.
    /// </summary>
    float tick;

    [Header("Player stats")]
    public float speed = 1.5f;
    public float sprintSpeed = 2.5f;
    public float crouchSpeed = 0.75f;
    public float jumpHeight = 0.5f;
    [Space(10)]
    public float standingHeight = 1.5f;
    public float crouchHeight = 0.75f;
    public float crouchTransitionDuration = 0.25f;
    /// <summary>
    /// Base count of mid-air jumps. Movement refills extraJumpsRemaining to this plus the
    /// rounded-up "addExtraJumps" buff whenever the controller is grounded.
    /// </summary>
    public int extraJumps = 0;
    int extraJumpsRemaining = 0;
    /// <summary>
    /// Seconds since the last jump boost. The crouch-priming sound in the stance code only plays
    /// once this exceeds 0.3.
    /// </summary>
    float timeSinceJumpBoost = 0f;
    /// <summary>
    /// Rebuilt at the start of each Movement step. It is airborne by default, hanging if either
    /// hand is hanging, and grounded only when the controller is grounded and no hand hangs.
    /// </summary>
    PlayerState playerState = PlayerState.airborne;
    /// <summary>
    /// Base grip time in seconds. Hands start at this value and GetCurrentGripStrengthTimer scales
    /// it by buffs for the real cap, while the colour, fatigue and tiredness formulas divide by
    /// this unscaled value.
    /// </summary>
    public float gripStrengthTimer = 10;
    /// <summary>
    /// Grip lost per second while hanging in the air. Actions sets it to 0.5 when both hands hang
    /// and to 1 otherwise, so two hands each drain at half speed.
    /// </summary>
    float gripStrengthLossRate = 1f;
    /// <summary>
    /// Taken from each hanging hand when it jumps off or is forced off by DropHang, divided by 1 +
    /// "addGripStrength".
    /// </summary>
    public float climbJumpDrain = 0.5f;
    /// <summary>
    /// Pitch limits in degrees for camY. Positive values look down in Unity's Euler convention, so
    /// camMaxY limits looking down and camMinY limits looking up.
    /// </summary>
    public float camMaxY = 88;
    public float camMinY = -80;
    /// <summary>
    /// curFOV is the target field of view and smoothedFOV eases toward it in FixedUpdate. sprintFOV
    /// is rebuilt each LateUpdate as the FOV setting plus 15.
    /// </summary>
    float curFOV = 90;
    float sprintFOV = 100;
    /// <summary>
    /// Multiplies mouse sensitivity. GrabPropUpdate lowers it for heavy or stuck props and
    /// DropGrabbedProp resets it to 1.
    /// </summary>
    float camSpeed = 1;
    float smoothedFOV = 90;
    public float headbob = .5f;
    public float headbobFrequency = 5;
    /// <summary>
    /// Base coefficient for quadratic drag. Movement scales it by ground friction, wall friction or
    /// handhold dragMult before use.
    /// </summary>
    public float dragCoefficient = 0.1f;
    public float frictionMultiplier = 50;
    public float wallfrictionMultiplier = 10;
    /// <summary>
    /// Negative downward acceleration. The jump formula also uses -gravity as a positive scale, so
    /// changing it changes jump strength too.
    /// </summary>
    public float gravity = -9.81f;
    float gravityMult = 1;
    public float wallPushForce = .0001f;
    /// <summary>
    /// Window in seconds after leaving the ground during which a jump still counts as a ground jump
    /// and uses no extra jump.
    /// </summary>
    public float coyoteTime = 0.12f;
    /// <summary>
    /// Grounded state from the last landing check. LandingAudio compares it with cCon.isGrounded to
    /// detect landings.
    /// </summary>
    bool wasGrounded = true;
    /// <summary>
    /// climbDir and jumpDir fall back to straight up when hitTime expires in LateUpdate. Movement
    /// and Hang set them again from the contact normal.
    /// </summary>
    Vector3 climbDir = Vector3.up;
    Vector3 jumpDir = Vector3.up;
    /// <summary>
    /// Grapplers holding the player. SetGrappled keeps the list and ClearGrapple releases each one
    /// before a teleport.
    /// </summary>
    List<AIGameEntity.Grappler> grapplers = new List<AIGameEntity.Grappler>();
    bool hasGravity = true;
    bool sprinting;
    bool crouching;
    /// <summary>
    /// The player's own velocity. cCon.Move receives vel * fixedDeltaTime * 175, so at a 0.02 s
    /// step a vel.y of -0.1 moves 0.35 units per step, which is 17.5 units per second.
    /// </summary>
    Vector3 vel;
    Vector3 curVel;
    /// <summary>
    /// World-space movement direction, smoothed toward the input and clamped to length 1. Hang
    /// replaces it while hanging, and noclip scales it.
    /// </summary>
    Vector3 moveAxis = Vector3.zero;
    [Space(10)]
    public float slopeLimit = 45;
    public float upSlopeLimit = 91;
    public float slideFriction = 0.3f;
    /// <summary>
    /// Scales the push along the contact normal while sliding, together with slope angle / 90.
    /// </summary>
    public float slideSpeed = 0.3f;

    /// <summary>
    /// Distance in front of the camera that GrabPropUpdate pulls a grabbed prop toward. Interact
    /// copies it from the prop, with 1.8 as the fallback.
    /// </summary>
    float holdDistance = 1.8f;
    [Space(10)]
    public float interactDistance = 2;
    /// <summary>
    /// Seconds a handhold stays in a hand's holdMemory after the aim leaves it, so a press slightly
    /// late still grabs it.
    /// </summary>
    public float grabForgive = 0.3f;
    [Space(10)]
    public Hand[] hands = new Hand[]
    {
        new Hand(),
        new Hand()
    };

    Vector3 wishVel;
    bool crouchPressed;

    Vector2 inputAxis;

    /// <summary>
    /// Per-hand local hit point and hit transform for the grab-anything buff. LateUpdate uses them
    /// to keep each fake handhold on the surface it was placed on.
    /// </summary>
    private Vector3[] grabAnywherePosition = new Vector3[2];
    private Transform[] grabAnywhereHit = new Transform[2];

    [Header("Camera")]
    public Camera cam;
    public Camera inventoryCam;
    public Transform camTransform;
    public Transform invRoot;
    public Transform mainCamTarget;
    public CL_CameraControl camRoot;
    float camY;
    float camSway;

    /// <summary>
    /// Camera target position at the last two fixed steps. InterpolateCamera blends between them on
    /// fast frames.
    /// </summary>
    Vector3 currentFixedCameraPosition;
    Vector3 previousFixedCameraPosition;

    Vector3 softParentPreviousOffset;
    /// <summary>
    /// Body position after the last fixed step. InterpolateCamera measures how far the body moved
    /// since then, for example when carried by a soft parent.
    /// </summary>
    Vector3 lastFixedPlayerPosition;
    Vector3 lastFixedPlayerParentedPosition;
    /// <summary>
    /// Body position after the previous soft-parent pass. Only feeds a debug readout.
    /// </summary>
    Vector3 lastPlayerPosition;

    /// <summary>
    /// Extra rotation in degrees per second, added by AddRotationVelocity and eased back to zero in
    /// MouseLook.
    /// </summary>
    Vector3 cameraRotationVelocity;
    float bobTime;
    bool isGrounded;
    bool isSliding;

    /// <summary>
    /// Seconds since the controller was last grounded. It drives coyote time, headbob, footsteps,
    /// landing sounds and when hold-motion following starts in Hang.
    /// </summary>
    float timeSinceGrounded;
    /// <summary>
    /// Set to 0.1 by each controller collision. While positive, hitNormal counts as a live contact;
    /// LateUpdate counts it down and then clears the contact data.
    /// </summary>
    float hitTime;
    bool grappled;
    Vector3 hitNormal;
    bool hasHit;
    ControllerColliderHit cConHit;
    bool verticalSlide;

    /// <summary>
    /// Controller velocity from the previous LateUpdate. LandingAudio reads its y to pick a landing
    /// sound after the controller has already stopped.
    /// </summary>
    Vector3 lastVel;

    SoftParent softParent;
    bool softParentHasUpdatedPosition = false;

    public LayerMask interactMask;
    public LayerMask  inventoryItemMask;
    public LayerMask  jumpMask;
    public LayerMask stepMask;
    /// <summary>
    /// Shared by both hands and rewritten during each InteractCheck. Interact only acts on a press
    /// when its own hover check left this true.
    /// </summary>
    bool interactRay;
    bool mouseInteract;
    bool paused;
    bool moveLocked;
    bool camLocked;
    bool invLocked;
    /// <summary>
    /// Set by a jump and cleared only when Jump is released, so holding the button gives one jump,
    /// not one per step.
    /// </summary>
    bool hasJumped;

    [Space(10)]
    bool grabAnywhere;
    [Header("UI")]
    public List<InteractionSprite> interactionSprites;
    /// <summary>
    /// Built in Start from interactionSprites. Code looks up "hand-open", "hand-point",
    /// "hand-grabbed", "hand-item" and "lock" directly, so those names must be present.
    /// </summary>
    public Dictionary<string, InteractionSprite> uiSpriteDict;
    bool useInteractWhitelist = false;
    /// <summary>
    /// Needs one entry per hand index. The grab-anything code enables, moves and grabs the entry
    /// that matches the hand.
    /// </summary>
    public CL_Handhold[] grabAnywhereFakeHandholds;

    List<string> interactWhitelist = new List<string>();

    public SpriteRenderer aimCircle;

    float transitionTimer;
    bool transitioning;

    public UT_AudioClipHandler clipHandler;
    /// <summary>
    /// Landing speed thresholds, compared against -lastVel.y in LandingAudio.
    /// </summary>
    public float softLandCutoff = 1.3f;
    public float mediumLandCutoff = 5;
    public float heavyLandCutoff = 20;

    /// <summary>
    /// Landing particle instances keyed by prefab name. Each is created once under effectsRoot and
    /// then reused through Emit.
    /// </summary>
    Dictionary<string, ParticleSystem> playerEffects = new Dictionary<string, ParticleSystem>();

    [Space(10)]
    public AudioSource windAudio;
    public float windAudioVelocityMultiplier = 1;
    bool fallingAudio;

    /// <summary>
    /// Index 0 is the object's own AudioSource and Start adds five more. Code uses 1 for landing
    /// and hurt sounds, 2 for jumps, and 3 for grabbing handholds.
    /// </summary>
    List<AudioSource> audioChannels;

    [Space(10)]
    public float footstepSpeed = 1;
    public float footstepCrouchSpeed = 1;
    public float footstepSprintSpeed = 1;
    public List<Footsteps> footsteps;
    /// <summary>
    /// Index of the last footstep clip, so FootstepAudio avoids playing the same clip twice in a
    /// row.
    /// </summary>
    int lastFootstep = -1;
    Footsteps curFootstep;
    /// <summary>
    /// The most recent ground hit from GetFootstepMaterial. Landing particles are emitted at its
    /// point.
    /// </summary>
    RaycastHit curFootstepRaycast;
    float footstepTime = 0;

    [Header("Debug")]
    public bool noclip = false;
    bool hideInv = false;
    bool hideUI = false;
    private bool infiniteStamina;
    private bool godmode;

    /// <summary>
    /// Fall tracking. fallStartHeight is the corrected height when descent began, curFallDistance
    /// is exposed through GetCurrentFallDistance, and fallHurtTime spaces out damage during long
    /// falls.
    /// </summary>
    float curFallDistance;
    bool falling;
    float fallStartHeight;
    float fallHurtTime;
    float timeSinceLastHit;
    float poisonedHurtTime;

    /// <summary>
    /// Runs first so other scripts can use playerObject and the inventory. Buffs are created and
    /// initialized here, before GetBuff is read anywhere.
    /// </summary>
    private void Awake()
    {
        // Must come before GetInventory, which reads the static field instead of this instance.
        playerObject = this;
        curBuffs = new PlayerBuff();
        curBuffs.Initialize();
        if (clipHandler != null)
        {
            clipHandler.Initialize();
            // Starts the fatigue loop at zero volume. Actions raises its volume as grip drops
            // while hanging.
            clipHandler.GetGroup("fatigue").GetSet("level").Play(0,null);
        }

        GetInventory();
    }

    /// <summary>
    /// Builds runtime state that needs other objects: the soft parent, the game manager, the extra
    /// audio sources, hand setup, the sprite dictionary and console commands.
    /// </summary>
    public override void Start()
    {
        base.Start();

        // The soft parent tracks the platform under the player. Movement sets or clears its parent
        // and PostSoftParentLateUpdate applies its motion.
        softParent = new SoftParent();
        softParent.Initialize(transform);
        softParent.lockAngles = new Vector3(0, 1, 0);
        Cursor.lockState = CursorLockMode.Locked;
        // The game manager is found by object name. If it is missing, GetComponent is called on
        // null and Start throws.
        gMan = GameObject.Find("GameManager").GetComponent<CL_GameManager>();

        audioChannels = new List<AudioSource>() { GetComponent<AudioSource>() };

        // Each pass adds a source at half volume and sets the mixer group on the source at the
        // loop index, so indices 0 to 4 get the game mixer.
        for(int i = 0; i < 5; i++)
        {
            audioChannels.Add(gameObject.AddComponent<AudioSource>());
            audioChannels[audioChannels.Count - 1].volume = 0.5f;
            audioChannels[i].outputAudioMixerGroup = AudioManager.instance.gameMixer;
        }

        // footsteps[0] is the default surface and the fallback in GetFootstepMaterial, so the list
        // must not be empty.
        curFootstep = footsteps[0];

        foreach (Hand hand in hands)
        {
            // Hands start at the unbuffed base grip. Initialize binds each hand to this player and
            // its ViewSway.
            hand.gripStrength = gripStrengthTimer;
            hand.Initialize(this);
        }

        uiSpriteDict = new Dictionary<string, InteractionSprite>();
        foreach (InteractionSprite sprite in interactionSprites)
        {
            // Dictionary.Add throws if two interaction sprites share a name.
            uiSpriteDict.Add(sprite.name, sprite);
        }
        
        CreateCommands();

        CL_DebugView.SetCameraTarget(cam);
    }

    /// <summary>
    /// Snapshot of the player for saving and restoring: perks, buff containers, bag and hand items,
    /// and a pose stored relative to the current level when the world loader is active.
    /// </summary>
    [System.Serializable]
    public class SaveData
    {
        public List<Perk.PerkSaveData> perks;
        public List<BuffContainer> buffs;
        public Item[] inventory;
        public Item[] handInventory;
        public Vector3 positionRelativeToLevel;
        public Quaternion playerRotation;
        public Quaternion playerCameraRotation;

        /// <summary>
        /// Fills this object from a live player. Items are cloned so later changes to the inventory
        /// do not alter the snapshot.
        /// </summary>
        public void SaveDataIntoClass(ENT_Player player)
        {
            perks = new List<Perk.PerkSaveData>();

            foreach (Perk perk in player.perks)
            {
                perks.Add(Perk.PerkSaveData.GetPerkSaveData(perk));
            }

            buffs = new List<BuffContainer>();

            // Adds the same container references held by curBuffs.
            foreach (BuffContainer bc in player.curBuffs.currentBuffs)
            {
                buffs.Add(bc);
            }

            inventory = new Item[player.inventory.bagItems.Count];

            for (int i = 0; i < player.inventory.bagItems.Count; i++)
            {
                // Each bag item's Save runs before it is cloned, so the clone is taken after
                // saving.
                player.inventory.bagItems[i].Save();
                inventory[i] = player.inventory.bagItems[i].GetClone();
            }

            // Always two slots. An empty hand stays null, and LoadDataIntoPlayer skips null slots.
            handInventory = new Item[2];

            if (player.inventory.itemHands[0].currentItem != null)
            {
                player.inventory.itemHands[0].currentItem.Save();
                handInventory[0] = player.inventory.itemHands[0].currentItem.GetClone();
            }
            if (player.inventory.itemHands[1].currentItem != null)
            {
                player.inventory.itemHands[1].currentItem.Save();
                handInventory[1] = player.inventory.itemHands[1].currentItem.GetClone();
            }


            // When levels are loaded, the pose is stored in the current level's local space, so it
            // stays valid if that level is moved. Otherwise world space is used.
            if (WorldLoader.initialized)
            {
                Transform relativeTransform = WorldLoader.GetCurrentLevelFromBounds().level.transform;
                positionRelativeToLevel = relativeTransform.InverseTransformPoint(player.transform.position);
                // Multiplying by the inverse of the level rotation gives the player's rotation in
                // the level's frame.
                playerRotation = Quaternion.Inverse(relativeTransform.rotation) * player.transform.rotation;
                playerCameraRotation = player.camTransform.localRotation;
            }
            else
            {
                playerRotation = player.transform.rotation;
                playerCameraRotation = player.camTransform.localRotation;
                positionRelativeToLevel = player.transform.position;
            }

        }

        /// <summary>
        /// Restores in a fixed order: buffs, then inventory, then Revive, then perks. Revive runs
        /// whatever the flags, so loading also clears death, hangs and locks.
        /// </summary>
        public void LoadDataIntoPlayer(ENT_Player player, bool loadInventory = true, bool loadPerks = false, bool loadBuffs = false, string type = "disk")
        {
            if (loadBuffs)
            {
                // Replaces the buff list reference itself rather than merging into it.
                player.curBuffs.currentBuffs = buffs;
            }

            if (loadInventory)
            {
                // With the "Perk_AnomalousBonds" perk the inventory is kept. For type "disk" only
                // items tagged "disk" are cleared.
                if (player.HasPerk("Perk_AnomalousBonds") == false)
                {
                    player.inventory.ClearInventory();

                    List<Item> bag = new List<Item>();

                    for (int i = 0; i < inventory.Length; i++)
                    {
                        // Each item loads its saved data and takes its non-saved fields from its
                        // asset before a fresh clone goes into the bag.
                        inventory[i].Load();
                        inventory[i].CopyNonDataFromItemAsset();
                        bag.Add(inventory[i].GetClone());
                    }

                    player.inventory.LoadItemsIntoBag(bag);

                    for (int i = 0; i < 2; i++)
                    {
                        if (handInventory[i] != null)
                        {
                            // Hand slots are restored only when they hold an item whose prefabName
                            // is not empty. The item goes into the hand with the same index.
                            if (handInventory[i].prefabName != "")
                            {
                                handInventory[i].Load();
                                handInventory[i].CopyNonDataFromItemAsset();
                                player.inventory.AddItemToHand(handInventory[i].GetClone(), player.hands[i]);
                            }
                        }
                    }
                }
                else if (type == "disk")
                {
                    player.inventory.ClearItemTagFromInventory("disk");
                }
            }

            player.Revive();

            if (loadPerks)
            {
                // Existing perks are removed first, so loading replaces the set. Each saved id is
                // turned back into a perk asset instance, its saved fields are applied, and the
                // saved stack count is passed on.
                player.RemoveAllPerks();

                foreach (Perk.PerkSaveData P in perks)
                {
                    Perk perk = Instantiate(CL_AssetManager.GetPerkAsset(P.id));
                    Perk.PerkSaveData.SetPerkSaveData(perk, P);
                    player.AddPerk(perk, P.stackAmount);
                }
            }
        }
    }

    /// <summary>
    /// Sound and movement profile for one surface material. GetFootstepMaterial picks it by the
    /// material found under the player.
    /// </summary>
    [Serializable]
    public class Footsteps
    {
        public string name;
        public ObjectMaterial.MaterialType material;
        /// <summary>
        /// Each footstep gets a random pitch between minPitch and maxPitch.
        /// </summary>
        [Range(0, 2)] public float minPitch = 1;
        [Range(0, 2)] public float maxPitch = 1;
        public List<AudioClip> audio;
        public float volume = 0.15f;
        public bool useLandingAudio = false;
        public List<AudioClip> landingAudio;
        public ParticleSystem landingEffect;
        public float landingAudioVolume = 1;
        /// <summary>
        /// friction scales ground drag while idle, moveLerp scales how fast moveAxis follows input,
        /// and moveSpeed scales acceleration on this surface.
        /// </summary>
        public float friction = 1;
        public float moveLerp = 1;
        public float moveSpeed = 1;
    }

    /// <summary>
    /// Used for Clickable and handhold references that may point at a destroyed component.
    /// </summary>
    public static bool IsNullOrDestroyed(object obj)
    {
        // UnityEngine overloads the == operator such that this will return true
        // if the Unity Object has been deleted in memory too.
        return ReferenceEquals(obj, null) || obj.Equals(null);
    }

    [Serializable]
    public class PlayerAudioList
    {
        public string name;
        public string group;
        public string set;
    }

    /// <summary>
    /// State for one hand: what it is doing (interactState), what it holds or hangs from, its grip
    /// stamina, and its UI sprites. It also tracks the world motion of its hold point, which Hang
    /// uses to carry the player.
    /// </summary>
    [Serializable]
    public class Hand
    {
        /// <summary>
        /// Must match this hand's index in ENT_Player.hands, because StopInteraction indexes the
        /// array with it.
        /// </summary>
        public int id;
        [Header("Controls")]
        public string throwButton = "q";
        [Header("Controls")]
        public string fireButton = "Fire1";
        /// <summary>
        /// Grip point in the local space of holdTarget, or of the current interactable. It is
        /// converted back to world space whenever the hand or the pull is computed.
        /// </summary>
        public Vector3 holdPosition = Vector3.zero;

        /// <summary>
        /// Per-hand lock, separate from the player's. When set, InteractCheck blocks interaction
        /// and leaves the hand model where it is.
        /// </summary>
        bool moveLocked;

        [Header("Hand Components")]
        public Transform handModel;
        ViewSway handSway;
        [Space(10)]
        public Image uiInteract;

        [Header("Sprites")]
        public SpriteRenderer handSprite;
        public Sprite openSprite;
        public Sprite grabSprite;
        public Sprite normalSprite;

        [Header("Interactions")]
        public InteractType interactState = InteractType.none;
        public Clickable currentInteract;
        /// <summary>
        /// The last handhold aimed at and the local point where it was hit. They stay valid while
        /// memoryTime is positive.
        /// </summary>
        public Clickable holdMemory;
        public Vector3 holdMemoryPosition;
        public Transform holdTarget;
        public float memoryTime;
        /// <summary>
        /// Countdown that blocks new grabs while positive. Letting go adds 0.25 and running out of
        /// grip sets it to 1; DropHang raises it to its cooldown.
        /// </summary>
        public float grabWait;
        /// <summary>
        /// Seconds this hand has been hanging. Hang scales how fast vertical speed follows the
        /// climb target by it, capped at 2.
        /// </summary>
        public float holdTime;
        /// <summary>
        /// After StopInteraction this is 0.17 s. An empty airborne hand regains grip only once it
        /// has counted down.
        /// </summary>
        float regenWait;
        /// <summary>
        /// The hold point's motion reversed, in units per second, from FixedUpdate. Hang turns it
        /// back into a follow pull.
        /// </summary>
        Vector3 holdVelocity;
        Vector3 lastHoldPosition;

        public float gripStrength = 10;
        [Header("Status")]
        public float dragMult;
        public CL_Prop grabTarget;
        [HideInInspector] public Inventory.ItemHand inventoryHand;
        [HideInInspector] public CL_Handhold handhold;

        [HideInInspector] public Sprite curSprite;
        /// <summary>
        /// When true, InteractCheck returns at once for this hand, so grip and sprites stop
        /// updating as well.
        /// </summary>
        [HideInInspector] public bool lockHand = false;
        /// <summary>
        /// When positive, InteractCheck counts it down and returns early. Picking up an item from
        /// the inventory view adds 0.15.
        /// </summary>
        [HideInInspector] public float cooldown = 0;

        ENT_Player player;

        public bool IsLocked()
        {
            return this.moveLocked;
        }

        /// <summary>
        /// Moves the hand sprite between the "Default" and "Player" layers as the lock changes.
        /// </summary>
        public void SetLocked(bool b)
        {
            this.moveLocked = b;

            if(this.moveLocked == true)
            {
                handSprite.gameObject.layer = LayerMask.NameToLayer("Default");
            }
            else
            {
                handSprite.gameObject.layer = LayerMask.NameToLayer("Player");
            }
        }

        /// <summary>
        /// Places the hand model and turns it to face away from the camera, keeping the camera's
        /// up.
        /// </summary>
        public void MoveTo(Vector3 pos)
        {
            handModel.position = pos;
            handModel.rotation = Quaternion.LookRotation(handModel.position - player.cam.transform.position, player.cam.transform.up);
        }

        /// <summary>
        /// Clears the remembered handhold and stops this hand's interaction. With skipWait true, no
        /// grab wait is added after a handhold.
        /// </summary>
        public void DropHand(bool skipWait = false)
        {
            holdMemory = null;
            ENT_Player.playerObject.StopInteraction(id, "", !skipWait);
        }

        public void AddHandWait(float amount = 1)
        {
            this.grabWait += amount;
        }

        public void SetSprite(Sprite s)
        {
            curSprite = s;
            this.handSprite.sprite = s;
        }

        public ENT_Player GetPlayer()
        {
            return player;
        }

        public void Initialize(ENT_Player p)
        {
            player = p;
            handSway = handModel.gameObject.GetComponent<ViewSway>();
            handSway.Initialize(this);
        }

        public void ShakeHand(float amount)
        {
            handSway.Shake(amount);
        }

        public float GetShake()
        {
            return handSway.GetShake();
        }

        public void RockHand(float amount)
        {
            handSway.Rock(amount);
        }

        /// <summary>
        /// Clamped to between 0 and the buffed cap. With a base of 10, "addStamina" 0.5 and no
        /// limit buff, the cap is 15.
        /// </summary>
        public void AddGripStrength(float amount)
        {
            gripStrength = Mathf.Clamp(gripStrength + amount, 0, player.GetCurrentGripStrengthTimer());
        }


        public void SetGripStrength(float amount)
        {
            gripStrength = Mathf.Clamp(amount, 0, player.GetCurrentGripStrengthTimer());
        }

        /// <summary>
        /// Does nothing when the hand is empty. Otherwise the shared inventory drops the item at
        /// pos.
        /// </summary>
        public void DropItem(Vector3 pos)
        {
            if(inventoryHand.HasItem())
            {
                Inventory.instance.DropItemFromHand(pos, id);
            }
        }

        public void DestroyItem()
        {
            if(inventoryHand.HasItem())
            {
                Inventory.instance.DestroyItemInHand(id);
            }
        }

        /// <summary>
        /// Reads currentItem without a null check, so it is only valid while the hand holds an
        /// item.
        /// </summary>
        public HandItem GetHandItem()
        {
            return inventoryHand.currentItem.GetHandItem();
        }

        /// <summary>
        /// Starts tracking a hold on target at a world point. The previous point is reset, so the
        /// first FixedUpdate sees no motion.
        /// </summary>
        public void GrabTarget(Transform target, Vector3 worldspacePos)
        {
            lastHoldPosition = worldspacePos;
            holdTarget = target;
            holdPosition = (holdTarget).InverseTransformPoint(worldspacePos);
            holdVelocity = Vector3.zero;
        }

        /// <summary>
        /// Same as GrabTarget but also caches the CL_Handhold, which supplies velocityMult,
        /// strainRate and LetGo later.
        /// </summary>
        public void GrabHold(Transform target, Vector3 worldspacePos)
        {
            lastHoldPosition = worldspacePos;
            holdTarget = target;
            holdPosition = (holdTarget).InverseTransformPoint(worldspacePos);
            holdVelocity = Vector3.zero;
            handhold = target.GetComponent<CL_Handhold>();
        }

        /// <summary>
        /// Keeps the stored holdPosition and only rebinds to the new target, resetting the tracked
        /// previous point to match.
        /// </summary>
        public void GrabHold(Transform target)
        {
            holdTarget = target;
            lastHoldPosition = holdTarget.TransformPoint(holdPosition);
            holdVelocity = Vector3.zero;
            handhold = (target).GetComponent<CL_Handhold>();
        }

        /// <summary>
        /// Measures the hold point's motion each fixed step as (previous - current) / step. If the
        /// hold moves up 0.02 in a 0.02 s step, holdVelocity is (0, -1, 0), and Hang's -0.06 factor
        /// turns that back into an upward pull.
        /// </summary>
        public void FixedUpdate()
        {
            if (holdTarget != null)
            {
                var worldSpacePosHead = holdTarget.TransformPoint(holdPosition);
                holdVelocity = ((lastHoldPosition - worldSpacePosHead) / Time.fixedDeltaTime);

                if(handhold != null)
                {
                    // Handholds can scale how strongly their motion carries the player.
                    holdVelocity *= handhold.velocityMult;
                }

                lastHoldPosition = worldSpacePosHead;

                DebugMenu.UpdateDebugText("handvel" + id, string.Format("Hand {0} Velocity: {1}", id, holdVelocity * 10));
            }            

            // Unlocked hands ease their model scale back to one. This runs on the fixed step.
            if (IsLocked() == false)
            handModel.localScale = Vector3.Lerp(handModel.localScale, Vector3.one, Time.deltaTime * 5);

            if (regenWait > 0)
            {
                regenWait -= Time.fixedDeltaTime;
            }
        }

        /// <summary>
        /// Shifts the hold point by a world-space offset. It converts to world, adds the offset and
        /// converts back, so the target's scale and rotation do not distort it.
        /// </summary>
        public void OffsetHoldPosition(Vector3 offset)
        {
            var worldSpacePosOld = holdTarget.TransformPoint(holdPosition);
            var worldSpacePos = worldSpacePosOld + offset;
            holdPosition = holdTarget.InverseTransformPoint(worldSpacePos);
        }

        public void SetHoldPosition(Vector3 relativePosition)
        {
            holdPosition = relativePosition;
        }

        /// <summary>
        /// Shifts only the remembered previous point. OffsetEntity uses this so a whole-world shift
        /// does not show up as one step of hold velocity.
        /// </summary>
        public void OffsetLastHoldPosition(Vector3 offset)
        {
            lastHoldPosition += offset;
        }

        public Vector3 GetHoldPosition()
        {
            return holdPosition;
        }

        /// <summary>
        /// Returns zero when the hand holds nothing, so stale motion never reaches Hang.
        /// </summary>
        public Vector3 GetVelocity()
        {
            if (holdTarget == null) return Vector3.zero;

            return holdVelocity;
        }

        public void SetHandOffset(Vector3 offset)
        { 
            handSway.OffsetInitialPosition(offset);
        }

        internal bool CanRegenerate()
        {
            return this.regenWait <= 0;
        }

        internal void SetRegenWait(float v)
        {
            this.regenWait = v;
        }
    }

    /// <summary>
    /// InteractType.item means the hand carries an inventory item. InteractCheck then blocks most
    /// world interaction unless the item has its own interactor.
    /// </summary>
    public enum InteractType
    {
        none,
        press,
        grab,
        hold,
        hanging,
        item
    }

    public enum PlayerState
    {
        grounded,
        airborne,
        hanging
    }

    [Serializable]
    public class InteractionSprite
    {
        public string name;
        public Sprite sprite;
    }
    
    private void Update()
    {
        
    }

    /// <summary>
    /// Fixed-step driver. It eases the field of view, records fixed-step body and camera positions
    /// (also while movement is locked), and runs hand tracking and Movement when the player is
    /// neither move-locked nor frozen.
    /// </summary>
    private void FixedUpdate()
    {
        if(!IsLocked())
        {
            // Uses the curFOV that Movement left on the last step, plus the "addFOV" buff, clamped
            // to 60..140. The reset to the setting afterwards lets the next Movement step choose
            // the target again. With a setting of 90 and sprinting, Movement sets 105, so this
            // step eases toward 105 plus any buff.
            curFOV = Mathf.Clamp(curFOV + curBuffs.GetBuff("addFOV"), 60, 140);
            smoothedFOV = Mathf.Lerp(smoothedFOV, curFOV, Time.deltaTime * 5);

            curFOV = SettingsManager.settings.playerFOV;

            cam.fieldOfView = smoothedFOV;
        }

        // Positions are still recorded while move-locked. Otherwise camera interpolation and the
        // soft parent would jump when the lock ends.
        if(IsMoveLocked())
        {
            previousFixedCameraPosition = currentFixedCameraPosition;
            currentFixedCameraPosition = mainCamTarget.position;

            lastFixedPlayerPosition = transform.position;

            if (softParent.IsParented())
            {
                lastFixedPlayerParentedPosition = softParent.GetParentPosition();
            }
            return;
        }

        if (isFrozen()) return;

        foreach (Hand hand in hands)
        {
            hand.FixedUpdate();
        }

        // Movement runs before lastFixedPlayerPosition is stored, so InterpolateCamera only sees
        // motion added after this fixed step.
        Movement();
        lastFixedPlayerPosition = transform.position;

        if (softParent.IsParented())
        {
            lastFixedPlayerParentedPosition = softParent.GetParentPosition();
        }

        previousFixedCameraPosition = currentFixedCameraPosition;
        currentFixedCameraPosition = mainCamTarget.position;

        // The hurt vignette grows as health falls. At 25 of 100 health it is 0.75.
        gMan.uiMan.SetVignette("hurt", 1 - (health / maxHealth));
    }

    /// <summary>
    /// Per-frame driver. It updates perks, crouch input and debug UI keys, and, while not frozen or
    /// input-locked, landing sounds, contact expiry, camera, hand actions, regeneration, buffs,
    /// poison, fake handholds and fall damage. It ends by starting the soft-parent carry.
    /// </summary>
    private void LateUpdate()
    {
        softParentHasUpdatedPosition = false;

        // Iterates from the end so a perk that removes itself during Update does not cause another
        // to be skipped.
        for (int i = perks.Count - 1; i >= 0; i--)
        {
            perks[i].Update();
        }

        if (gMan.isPaused)
        {
            // Fades wind on unscaled time so it still fades when the game is paused. The early
            // return also skips the soft-parent pass.
            windAudio.volume = Mathf.Lerp(windAudio.volume, 0, Time.unscaledDeltaTime * 8);
            return;
        }

        // Crouch toggle
        if (SettingsManager.settings.toggleCrouch)
        {
            // With toggle crouch, each press flips crouchPressed. Otherwise crouchPressed follows
            // the held button every frame.
            if (InputManager.GetButton("Crouch").Down)
            {
                crouchPressed = crouchPressed ? false : true;
            }
        }
        else
        {
            crouchPressed = InputManager.GetButton("Crouch").Pressed;
        }

        // This block is skipped only when the player is locked and freecam is on at the same time.
        if (!gMan.lockPlayer || !gMan.freecam)
        {
            // TOGGLE INV UI
            if (Input.GetKeyDown(KeyCode.F2))
            {
                // Each press flips the flag and sets the inventory camera and UI canvas active to
                // its new value.
                hideInv = hideInv ? false : true;
                inventoryCam.enabled = hideInv;
                gMan.uiMan.canvas.gameObject.SetActive(hideInv);
            }
            // TOGGLE UI
            if (Input.GetKeyDown(KeyCode.F4))
            {
                hideUI = hideUI? false : true;
                gMan.uiMan.canvas.gameObject.SetActive(hideUI);
            }
        }
        if (!isFrozen() && gMan.lockPlayerInput == false)
        {
            // LANDING AUDIO
            LandingAudio();

            // Contact data lasts 0.1 s after the last collision. Once it runs out, the normal, hit
            // flag and climb and jump directions return to their defaults.
            if (hitTime > 0)
            {
                hitTime -= Time.deltaTime;
                DebugMenu.UpdateDebugText("hittime", "HITTIME: " + hitTime);
            }
            else
            {
                hitNormal = Vector3.zero;
                hasHit = false;
                climbDir = Vector3.up;
                jumpDir = Vector3.up;
            }

            sprintFOV = SettingsManager.settings.playerFOV + 15;

            if (!camLocked)
            {
                // MouseLook runs before Actions, so this frame's hand casts use the camera pose
                // after rotation.
                MouseLook();
            }
            Actions();

            if (!dead)
            {
                // Health regenerates by 0.15 per second while alive, capped at maxHealth.
                health = Mathf.Clamp(health + Time.deltaTime * 0.15f, 0, maxHealth);
            }

            if (tick <= 0)
            {
                tick = 0.15f;
                SlowTick();
            }

            tick -= Time.deltaTime;

            // BUFFS
            curBuffs.UpdateBuffs();
            // Buff totals are rebuilt here first, so the buff effects and the poison check read
            // this frame's values. Movement in FixedUpdate reads whatever the last LateUpdate
            // left.
            ApplyBuffEffects();
            PoisonCheck();

            // Keeps each hand's fake handhold on the local point of the surface it was placed on,
            // with identity rotation, so a moving surface carries it.
            if (grabAnywhereHit[0] != null)
            {
                grabAnywhereFakeHandholds[0].transform.position = grabAnywhereHit[0].TransformPoint(grabAnywherePosition[0]);
                grabAnywhereFakeHandholds[0].transform.rotation = quaternion.identity;
            }
            if (grabAnywhereHit[1] != null)
            {
                grabAnywhereFakeHandholds[1].transform.position = grabAnywhereHit[1].TransformPoint(grabAnywherePosition[1]);
                grabAnywhereFakeHandholds[1].transform.rotation = quaternion.identity;
            }

            // Stored before the fall logic and before the next LandingAudio, which reads it one
            // frame later.
            lastVel = cCon.velocity;

            #region Player Fall

            // A fall is a descent faster than 2 units per second while not dead, reviving or
            // hanging. Its start height is latched on the first such frame.
            if (cCon.velocity.y < -2 && !dead && !gMan.IsReviving() && !IsHanging())
            {
                if (!falling)
                {
                    fallStartHeight = gMan.GetPlayerCorrectedHeight();
                    falling = true;
                }

                float fallDist = Mathf.Max(fallStartHeight - gMan.GetPlayerCorrectedHeight(), 0);

                this.curFallDistance = fallDist;
                DebugMenu.UpdateDebugText("falldistance", "Fall Distance: " + fallDist);

                // After 50 units of fall, 0.5 damage is applied at once and then once per second,
                // with a small shake, until landing.
                if (fallDist > 50 && noclip == false)
                {
                    if (fallHurtTime > 0)
                    {
                        fallHurtTime -= Time.deltaTime;
                    }
                    else
                    {
                        fallHurtTime = 1;
                        Damage(0.5f, "falling");
                    }

                    camRoot.ShakeCamera(0.1f * Time.deltaTime);
                }
                else
                {
                    fallHurtTime = 0;
                }
                // Counts distance in either direction from the start height and sets the long-fall
                // achievement past 75.
                if (Mathf.Abs(gMan.GetPlayerCorrectedHeight() - fallStartHeight) > 75)
                {
                    CL_AchievementManager.SetAchievementValue("ACH_LONGFALL", true);
                }
            }
            else
            {
                // The fall ends on landing, but also when a hand grabs a hold mid-fall. Damage is
                // ceil((d - 60) / 15) + 1 for d above 50: 55 gives 1, 61 gives 2, 90 gives 3.
                if (falling)
                {
                    float fallDist = Mathf.Max(fallStartHeight - gMan.GetPlayerCorrectedHeight(), 0);
                    if (fallDist > 50)
                    {
                        Damage(Mathf.Ceil((fallDist - 60) / 15) + 1, "falling");
                    }
                }

                DebugMenu.UpdateDebugText("falldistance", "Fall Distance: 0");
                falling = false;
                curFallDistance = 0;
            }
            // Kill uses this to keep the earlier damage source when a death floor kills within 3
            // seconds of a hit.
            timeSinceLastHit += Time.deltaTime;
            DebugMenu.UpdateDebugText("lasthittime", "<color=red>Time Since Last Hit: " + timeSinceLastHit);
            #endregion
        }

        // Runs whenever the game isn't paused, including while frozen or input-locked, so riding a
        // platform continues.
        SoftParentWait();
    }

    /// <summary>
    /// Low-rate work from LateUpdate: re-detects the surface under the player and checks height
    /// achievements.
    /// </summary>
    void SlowTick()
    {
        curFootstep = GetFootstepMaterial();

        AchievementCheck();
    }

    /// <summary>
    /// Started from LateUpdate, the body runs at once up to its yield. It moves the player by the
    /// parent's movement delta and moves the recorded fixed and camera positions by the same
    /// amount, so interpolation does not treat the carry as the player's own motion. Then the
    /// parent snapshot is refreshed.
    /// </summary>
    IEnumerator PostSoftParentLateUpdate()
    {
        if (softParent.IsParented())
        {
            var changeVector = transform.position - lastPlayerPosition;

            DebugMenu.UpdateDebugText("trueChangeVector", "True Change Vector : " + changeVector);

            transform.position += (softParent.GetPositionDeltaWorldDifference());

            lastFixedPlayerPosition += (softParent.GetPositionDeltaWorldDifference());
            currentFixedCameraPosition += (softParent.GetPositionDeltaWorldDifference());
            previousFixedCameraPosition += (softParent.GetPositionDeltaWorldDifference());

            softParent.UpdatePositionInfo();

            softParent.UpdateRotationInfo();
        }
        lastPlayerPosition = transform.position;

        yield return new WaitForEndOfFrame();
    }

    void SoftParentWait()
    {
        StartCoroutine(PostSoftParentLateUpdate());
    }

    /// <summary>
    /// Leaving a platform keeps a small share of its velocity: 0.005 of it, or 0.00025 of it while
    /// hanging, so a handhold on a moving object gives only a slight push.
    /// </summary>
    void UnSoftParent()
    {
        if (!softParent.IsParented()) return;

        Vector3 parentVelocity = softParent.GetDeltaWorldVelocity();
        softParent.Unparent();

        float hangMult = 1;
        if (IsHanging())
        {
            hangMult *= 0.05f;
        }

        vel += parentVelocity * 0.005f * hangMult;
    }

    /// <summary>
    /// One physics step of player motion. In order it sets state from ground, contact and hands,
    /// handles platform parenting or noclip, stance, gravity, friction and speed, then the hanging
    /// pull, drag and jumps, moves the controller, and trims vel to what the controller achieved.
    /// </summary>
    void Movement()
    {
        // While grappled, speed and climb buffs count at a quarter of their value.
        float grappleMult = grappled ? 0.25f : 1f;

        timeSinceJumpBoost += Time.fixedDeltaTime;

        // On the first step the controller loses ground while descending and not sliding, vertical
        // speed resets to zero, so walking off an edge starts the fall from rest.
        if (isGrounded == true && cCon.isGrounded == false && vel.y < 0 && isSliding == false)
        {
            vel.y = 0;
        }

        // A boost needs crouch, a positive "addJumpBoost" buff, a grounded controller and at least
        // 2 grip on both hands. The prime sound plays when this holds while the stored isGrounded
        // is still false, which is the landing step.
        bool canJumpBoost = crouching && curBuffs.GetBuff("addJumpBoost") > 0 && cCon.isGrounded == true && GetLowestGripStrength() > 2;

        if(canJumpBoost && !isGrounded)
        {
            clipHandler.GetGroup("perk").GetSet("jumpboost-prime").Play(1, audioChannels[2]);
        }

        isGrounded = cCon.isGrounded;

        inputAxis = new Vector3(InputManager.GetVector("Move").vector.x, InputManager.GetVector("Move").vector.y);

        if (IsMoveLocked())
        {
            inputAxis = Vector2.zero;
        }
        // Forward input is ignored while hanging, because Hang rebuilds moveAxis. The lerp factor
        // is fixedDeltaTime * 100 * moveLerp: at a 0.02 s step and moveLerp 1 it is 2, so Lerp
        // snaps at once; a moveLerp of 0.25 gives 0.5 per step.
        moveAxis = Vector3.Lerp(moveAxis, ((playerState == PlayerState.hanging ? Vector3.zero : transform.forward * inputAxis.y) + transform.right * inputAxis.x), Time.fixedDeltaTime * 100 * curFootstep.moveLerp);
        moveAxis = Vector3.ClampMagnitude(moveAxis, 1);

        jumpDir = Vector3.up;

        float curSpeed = speed;
        // Gravity is scaled by gravityMult and by 1 + "addGravity", floored at 0.1. A buff of
        // -0.95 therefore still leaves a tenth of normal gravity.
        float curGravity = gravity * gravityMult * Mathf.Max((1 + curBuffs.GetBuff("addGravity")), 0.1f);

        if (hasGravity == false)
        {
            curGravity = 0;
        }

        playerState = PlayerState.airborne;

        float curDrag = dragCoefficient;

        bool isClimbing = false;
        for (int i = 0; i < hands.Length; i++)
        {
            if (hands[i].interactState == InteractType.hanging)
            {
                isClimbing = true;
            }
        }

        if (isClimbing == true)
        {
            playerState = PlayerState.hanging;
        }

        #region Ground Logic
        // In the air, with no hang and no live contact, the normal counts as straight up, so the
        // slope test below sees flat ground.
        if (cCon.isGrounded == false)
        {
            isGrounded = false;

            if (!IsHanging() && hitTime <= 0)
            {
                hitNormal = Vector3.up;
            }
        }
        else
        {
            // Extra jumps refill only when below the current maximum, and the recharge sound plays
            // only when a refill happens.
            if (extraJumpsRemaining < extraJumps + Mathf.CeilToInt(curBuffs.GetBuff("addExtraJumps")))
            {
                extraJumpsRemaining = extraJumps + Mathf.CeilToInt(curBuffs.GetBuff("addExtraJumps"));
                clipHandler.GetGroup("perk").GetSet("doublejump-recharge").Play(1);
            }
        }
        #endregion

        #region Slope Sliding

        // Vector3.Angle returns 0 for a zero vector, so a cleared hitNormal also counts as flat.
        float slopeAngle = Vector3.Angle(Vector3.up, hitNormal);
        bool sliding = slopeAngle >= slopeLimit;
        isSliding = sliding;
        if (isSliding)
        {
            // MostYFacingPerpendicular gives the uphill direction along the surface, so this
            // points downhill.
            Vector3 horizontalDir = -MostYFacingPerpendicular(hitNormal);
            Vector3 slideVelocity = Vector3.zero;
            // The push along the normal grows with steepness. At 60°, slideSpeed 0.3 and a 0.02 s
            // step, it is 0.02 * 0.3 * 0.667 = 0.004, and it is scaled by the step again when
            // added.
            slideVelocity += hitNormal * Time.fixedDeltaTime * slideSpeed * (slopeAngle / 90f);
            curSpeed *= 0.5f;
            jumpDir = Vector3.up;
            float slopeAngle2 = Vector3.Angle(hitNormal, Vector3.up);
            // Slopes between 20° and 90° jump mostly upward, tilted a little toward the normal.
            // Overhangs between 90° and 140° while climbing jump up along the surface with a
            // slight push outward.
            if (slopeAngle2 < 90 && slopeAngle2 > 20)
            {
                jumpDir = Vector3.Lerp(hitNormal, Vector3.up, 0.9f).normalized;
            }
            else if (slopeAngle2 > 90 && slopeAngle2 < 140 && isClimbing)
            {
                jumpDir = -horizontalDir + hitNormal * 0.1f;
            }
            else
            {
                jumpDir = Vector3.up;
            }

            vel += slideVelocity * Time.fixedDeltaTime;
            DebugMenu.UpdateDebugText("player-slideBool", "Sliding");
        }
        else
        {
            DebugMenu.UpdateDebugText("player-slideBool", "Not Sliding");
        }

        DebugMenu.UpdateDebugText("player-grounded", "Grounded: " + cCon.isGrounded);

        // Standing on the ground while a hand still hangs resets the grounded timer without
        // setting the grounded state.
        if (isGrounded == true && playerState != PlayerState.hanging)
        {
            playerState = PlayerState.grounded;
            timeSinceGrounded = 0;
        }
        else
        {
            if (isGrounded == true && playerState == PlayerState.hanging)
            {
                timeSinceGrounded = 0;
            }
            else
            {
                timeSinceGrounded += Time.fixedDeltaTime;
            }
        }

        // A sphere slightly wider than the controller is cast down one controller height. A hit
        // tagged "Platform" or "World" becomes the soft parent; any other result unparents and
        // keeps part of the platform's velocity.
        if (Physics.SphereCast(transform.position, cCon.radius * 1.1f, -transform.up, out RaycastHit hit, cCon.height, jumpMask) && noclip == false)
        {
            if (hit.collider.tag == "Platform" || hit.collider.tag == "World")
            {
                DebugMenu.UpdateDebugText("playerparent", "Player Parent: " + hit.collider.name);
                softParent.Parent(hit.transform);
            }
            else
            {
                DebugMenu.UpdateDebugText("playerparent", "Player Parent: N/A");
                UnSoftParent();
            }
        }
        else
        {
            DebugMenu.UpdateDebugText("playerparent", "Player Parent: N/A");
            UnSoftParent();
        }
        #endregion

        // NOCLIP
        if (noclip && gMan.freecam == false)
        {
            // Noclip moves the transform directly with the controller disabled. Jump goes up and F
            // or crouch goes down at 10, sprint multiplies horizontal by 4 and vertical by 3, and
            // the step returns before any physics runs.
            falling = false;
            softParent.Unparent();
            vel = Vector3.zero;
            if (gMan.lockPlayerInput == false)
            {
                vel.y = (InputManager.GetButton("Jump").Pressed && !(gMan.lockPlayer && gMan.lockPlayerInput) ? 1 : 0) - ((Input.GetKey(KeyCode.F) || InputManager.GetButton("Crouch").Pressed) && !gMan.lockPlayer ? 1 : 0);
                vel.y *= 10;
                cCon.enabled = false;
                if (InputManager.GetButton("Sprint").Pressed)
                {
                    moveAxis *= 4;
                    vel.y *= 3;
                }

                transform.position += (moveAxis * 6 + vel) * Time.fixedDeltaTime * 2;
            }

            curSpeed = sprintSpeed;
            cam.fieldOfView = SettingsManager.settings.playerFOV;
            curFOV = SettingsManager.settings.playerFOV;

            windAudio.volume = 0;

            DebugMenu.UpdateDebugText("player-position", "Current Player Position: " + transform.position);

            DebugMenu.UpdateDebugText("player-controller-velocity", "CVEL: " + cCon.velocity);
            DebugMenu.UpdateDebugText("player-drag", "Current Player Drag: " + curDrag);
            return;
        }
        else
        {
            // Leaving noclip turns the controller back on before it is used below.
            if(cCon.enabled == false)
            {
                cCon.enabled = true;
            }
        }

        if (IsSprintHeld())
        {
            sprinting = true;
        }
        else
        {
            sprinting = false;
        }

        // STANCES
        if ((crouchPressed || grappled))
        {
            // Crouch starts once per press, or while grappled, when not locked. The coroutine is
            // stopped and started by name so a running height change can be cancelled.
            if (gMan.lockPlayer == false && gMan.lockPlayerInput == false && gMan.freecam == false && crouching == false)
            {
                crouching = true;
                sprinting = false;
                StopCoroutine("ChangeHeight");
                StartCoroutine("ChangeHeight", crouchHeight);

                // Re-evaluated after crouching changes, so the prime sound can play on the step
                // the crouch begins.
                canJumpBoost = crouching && curBuffs.GetBuff("addJumpBoost") > 0 && cCon.isGrounded == true && GetLowestGripStrength() > 2;

                if (canJumpBoost && isGrounded && timeSinceJumpBoost > 0.3)
                {
                    clipHandler.GetGroup("perk").GetSet("jumpboost-prime").Play(1, audioChannels[2]);
                }
            }
        }

        // Standing up needs the crouch released, no grapple, and free space above (CanUncrouch).
        // Otherwise the player stays crouched.
        if (crouching && crouchPressed == false && grappled == false && CanUncrouch())
        {
            crouching = false;
            StopCoroutine("ChangeHeight");
            StartCoroutine("ChangeHeight", standingHeight);
        }

        // MOVE CLOSER TO GRABBED OBJECT
        foreach (Hand hand in hands)
        {
            // A grabbed prop closer than half its holdDistance pushes the player away
            // horizontally. At a distance of 0.4 with a target of 0.9, vel gains 0.5 * step * 0.5
            // along the flattened direction from prop to player.
            if (hand.interactState == InteractType.grab && hand.grabTarget != null)
            {
                float dist = Vector3.Distance(transform.position, hand.grabTarget.transform.position);
                float targetDist = hand.grabTarget.holdDistance * 0.5f;
                if (dist < targetDist)
                {
                    Vector3 toTarget = transform.position - hand.grabTarget.transform.position;
                    toTarget.y = 0;
                    toTarget = toTarget.normalized;

                    vel += toTarget * -(dist - targetDist) * Time.fixedDeltaTime * 0.5f;
                }
            }
        }

        if (grappled == false)
        {
            vel.y += curGravity * Time.fixedDeltaTime;
        }
        else
        {
            vel.y += curGravity * Time.fixedDeltaTime * 0.8f;
        }

        #region Ground Friction, Slide
        // On flat ground, vertical speed is floored at -0.05 to keep the controller pressed down.
        // Drag becomes 15 times the coefficient while moving and frictionMultiplier times the
        // surface friction while idle, so the player stops quickly on release.
        if (isGrounded == true)
        {
            if (isSliding == false)
            {
                vel.y = Mathf.Max(vel.y, -0.05f);
                if (moveAxis.magnitude > Mathf.Epsilon)
                {
                    curDrag *= 15;
                }
                else
                {
                    curDrag *= frictionMultiplier * curFootstep.friction;
                }
            }
        }
        else
        {
            // Airborne control is cut to 30%. Hanging against a surface raises drag: sprint gives
            // the base wall factor, crouch gives 30 times it with extra damping, and otherwise 3
            // times it.
            curSpeed *= 0.3f;

            if (IsHanging() && hitTime > 0.0f)
            {
                if (sprinting == true)
                {
                    curDrag *= wallfrictionMultiplier;
                }
                else if (crouchPressed == true && grappled == false)
                {
                    curDrag *= wallfrictionMultiplier * 30;
                    vel = Vector3.Lerp(vel, Vector3.zero, Time.deltaTime * 5);
                }

                else
                {
                    curDrag *= wallfrictionMultiplier * 3;
                }
            }
        }
        #endregion

        if (!IsMoveLocked())
        {
            // Sprint speed, sway, the sprint FOV and the bigger inventory bob apply only on
            // non-sliding ground. In the air or when idle the normal FOV and a smaller bob are
            // used.
            if (sprinting == true && isGrounded == true && isSliding == false)
            {
                curSpeed = sprintSpeed;

                camSway = Mathf.Sin(Time.time * 6) * 0.6f;
                if (SettingsManager.settings.disableSprintFov == false)
                {
                    curFOV = sprintFOV;
                }
                invRoot.transform.localPosition = Vector3.Lerp(invRoot.transform.localPosition, new Vector3(0, Mathf.Sin(Time.time * headbobFrequency) * headbob, 0), Time.fixedDeltaTime * 5);
            }
            else if (crouching == true && isSliding == false)
            {
                curSpeed = crouchSpeed;
                curFOV = SettingsManager.settings.playerFOV;
            }
            else
            {
                curFOV = SettingsManager.settings.playerFOV;
                invRoot.transform.localPosition = Vector3.Lerp(invRoot.transform.localPosition, new Vector3(0, Mathf.Sin(Time.time * headbobFrequency * 0.2f) * headbob * 0.2f, 0), Time.fixedDeltaTime * 5);
            }
        }

        // Footsteps use the speed before the carrying penalty, the hanging change and the
        // encumbrance scaling below.
        FootstepAudio(moveAxis, curSpeed);

        // ARMS LOWER WHEN HOLDING
        for (int i = 0; i < hands.Length; i++)
        {
            // Each grabbed prop slows the player by a tenth of its mass, plus a tenth of its stuck
            // strength if stuck, never below zero. A 5-mass prop costs 0.5 speed.
            if (hands[i].grabTarget)
            {
                float nullSpeed = 0;
                if (hands[i].grabTarget.stuck)
                {
                    nullSpeed = hands[i].grabTarget.stuckStrength * 0.1f;
                }

                curSpeed = Mathf.Clamp(curSpeed - hands[i].grabTarget.GetRigidbody().mass * 0.1f - nullSpeed, 0, curSpeed);
            }
        }

        // Hang may overwrite moveAxis, curSpeed and curDrag. Its return value is the pull toward
        // the hands' holds.
        Vector3 hangVel = Hang(ref moveAxis, ref curSpeed, ref curDrag);

        curSpeed *= inventory.GetEncumberance();

        if (gMan.lockPlayer || gMan.freecam || gMan.lockPlayerInput)
        {
            moveAxis = Vector3.zero;
        }

        // With "addSpeed" 0.4 while grappled, the multiplier is 0.25 * 0.4 + 1 = 1.1.
        float curAddSpeedMult = grappleMult * curBuffs.GetBuff("addSpeed") + 1;

        if (IsHanging() && !isGrounded)
        {
            curAddSpeedMult *= grappleMult * curBuffs.GetBuff("addHangSpeed") + 1;
        }

        // Acceleration per step is (moveAxis * speed terms + 1.5 * hang pull) * step * 0.15.
        // Walking at speed 1.5 on a default surface at a 0.02 s step adds 0.0045.
        vel += (moveAxis * (curSpeed * curAddSpeedMult * curFootstep.moveSpeed) + hangVel * 1.5f) * Time.fixedDeltaTime * 0.15f;

        // Drag grows with the square of speed. Each step it removes at most half the current
        // speed, so it cannot reverse the velocity.
        float finalCurDrag = curDrag * vel.sqrMagnitude;
        Vector3 drag = -vel.normalized * finalCurDrag;

        vel += Vector3.ClampMagnitude(drag * Time.fixedDeltaTime, vel.magnitude / 2);
        // A jump is allowed within coyote time, while hanging, or while extra jumps remain.
        if ((timeSinceGrounded < coyoteTime || playerState == PlayerState.hanging || extraJumpsRemaining > 0))
        {
            if (gMan.lockPlayer == false && gMan.freecam == false && gMan.lockPlayerInput == false)
            {
                if (InputManager.GetButton("Jump").Pressed && !hasJumped)
                {
                    bool doubleJump = false;
                    bool jumpBoost = false;
                    // Vertical speed is zeroed first, so a jump gives the same lift whether rising
                    // or falling.
                    vel.y = 0;
                    // Outside coyote time and not hanging, the jump uses up one extra jump.
                    if (!(timeSinceGrounded < coyoteTime) && playerState != PlayerState.hanging)
                    {
                        extraJumpsRemaining -= 1;
                        doubleJump = true;
                        AddGripStrength(curBuffs.GetBuff("addStaminaAfterExtraJump"));
                    }
                    else
                    {
                        AddGripStrength(curBuffs.GetBuff("addStaminaAfterJump"));

                        if (canJumpBoost && isGrounded)
                        {
                            timeSinceJumpBoost = 0;
                            AddGripStrength(curBuffs.GetBuff("addStaminaAfterJumpBoost"));
                            camRoot.ShakeCamera(0.06f);
                            // A boost with movement input throws the player along moveAxis.
                            // Without it, the boost goes up at 55% strength.
                            if (moveAxis.magnitude > 0.3f)
                                vel += moveAxis * curBuffs.GetBuff("addJumpBoost") + Vector3.up * 0.02f;
                            else
                                vel += Vector3.up * curBuffs.GetBuff("addJumpBoost") * 0.55f;
                            jumpBoost = true;
                        }
                    }
                    // Closes the coyote window at once, so a second press in the air must use an
                    // extra jump.
                    timeSinceGrounded = coyoteTime;
                    hasJumped = true;

                    // A climb direction with any upward part is replaced by straight up. Only
                    // downward-facing climb directions are kept for the jump.
                    if (Vector3.Dot(climbDir, Vector3.up) > 0f)
                    {
                        climbDir = Vector3.up;
                    }

                    Vector3 jump = IsHanging() ? climbDir : jumpDir;
                    // Strength is jumpHeight * (1 + "addJump") * -gravity * min(2 * encumbrance,
                    // 1). The defaults give 0.5 * 9.81 = 4.905, and an encumbrance of 0.4 reduces
                    // that to 3.924.
                    var finalJump = jump.normalized * (jumpHeight * (1 + curBuffs.GetBuff("addJump"))) * -gravity * Mathf.Min(inventory.GetEncumberance() * 2, 1);
                    vel += finalJump;

                    wishVel = finalJump;

                    if (doubleJump)
                    {
                        clipHandler.GetGroup("perk").GetSet("doublejump").Play(1);
                    }
                    else if (jumpBoost)
                    {
                        clipHandler.GetGroup("perk").GetSet("jumpboost").Play(1);
                    }
                    else
                    {
                        // Voice setting 1 uses the "jump" set; other values use "fem-jump".
                        if (SettingsManager.settings.voice == 1)
                        {
                            clipHandler.GetGroup("movement").GetSet("jump").Play(1, audioChannels[2]);
                        }
                        else
                        {
                            clipHandler.GetGroup("movement").GetSet("fem-jump").Play(1, audioChannels[2]);
                        }
                    }

                    // Jumping off a hold releases each hanging hand with type "jump" and drains
                    // its grip.
                    if (playerState == PlayerState.hanging)
                    {
                        foreach (Hand hand in hands)
                        {
                            if (hand.interactState == InteractType.hanging)
                            {
                                StopInteraction(hand.id, "jump");
                                hand.gripStrength -= climbJumpDrain / (1 + curBuffs.GetBuff("addGripStrength"));
                            }
                        }
                    }
                }
                else if (!InputManager.GetButton("Jump").Pressed)
                {
                    hasJumped = false;
                }
            }
        }

        verticalSlide = false;

        // Zero or negative means vel points into or along the contact surface.
        float hitDot = Vector3.Dot(vel.normalized, hitNormal);

        DebugMenu.UpdateDebugText("hitnormal", "HIT NORMAL: " + hitNormal);

        if (cConHit != null)
        {
            DebugMenu.UpdateDebugText("cconhitnormal", "CCON HIT NORMAL: " + cConHit.normal);
        }
        // Against a near-vertical surface (85° or more) that vel is moving into, the into-surface
        // part is removed, so the player slides along it.
        if (hitTime >= 0 && hitDot <= 0 && slopeAngle >= 85)
        {
            vel = Vector3.ProjectOnPlane(vel, hitNormal);
            verticalSlide = true;
        }

        DebugMenu.UpdateDebugText("verticalSlide", "Vertical Slide: " + verticalSlide);

        DebugMenu.UpdateDebugText("hitdot", "Slide Dot: " + hitDot);
        DebugMenu.UpdateDebugText("slideangle", "Slide Angle: " + slopeAngle);

        // The 175 scale means that at a 0.02 s step the controller moves 3.5 times vel.
        // OnControllerColliderHit runs during this call and can reshape vel before the clamp
        // below.
        cCon.Move(vel * Time.fixedDeltaTime * 175);

        // On the ground, each part of vel is limited to what the controller actually moved this
        // step. Walking into a wall with vel.x 0.01 but no x movement leaves vel.x at 0.
        if (verticalSlide == false && isGrounded == true)
        {
            var slidevel = cCon.velocity * Time.fixedDeltaTime;
            vel.x = Mathf.Clamp(vel.x, -Mathf.Abs(slidevel.x), Mathf.Abs(slidevel.x));
            vel.z = Mathf.Clamp(vel.z, -Mathf.Abs(slidevel.z), Mathf.Abs(slidevel.z));
            vel.y = Mathf.Clamp(vel.y, -Mathf.Abs(slidevel.y), Mathf.Abs(slidevel.y));
        }

        DebugMenu.UpdateDebugText("player-position", "Current Player Position: " + transform.position);

        DebugMenu.UpdateDebugText("player-controller-velocity", "CVEL: " + cCon.velocity);
        DebugMenu.UpdateDebugText("player-drag", "Current Player Drag: " + curDrag);

        if(CL_UIManager.debug)
        {
            if(cConHit != null)
            {
                CL_DebugView.draw.Circle(cConHit.point, cConHit.normal, 0.3f);
                CL_DebugView.draw.Arrow(cConHit.point, cConHit.point + cConHit.normal, Color.gray);
                CL_DebugView.draw.Arrow(cConHit.point, cConHit.point + jumpDir, Color.blue);

                CL_DebugView.draw.Arrow(transform.position + transform.forward, transform.position + transform.forward + hitNormal, Color.blue);
                CL_DebugView.draw.Arrow(transform.position + transform.forward, transform.position + transform.forward + cConHit.normal, Color.green);

                if (IsHanging())
                {
                    CL_DebugView.draw.Arrow(cConHit.point, cConHit.point + climbDir, Color.red);
                }
            }
        }
        // Sliding ends only once the contact has expired.
        if (hitTime <= 0)
        {
            isSliding = false;
        }
        
        WindSound();
    }

    /// <summary>
    /// Wind volume follows fall speed beyond 2: at -12 with a multiplier of 0.05 the target is 0.5.
    /// The clip restarts when a fall begins and is re-armed after a non-sliding landing.
    /// </summary>
    void WindSound()
    {
        if (dead) return;

        windAudio.volume = Mathf.Lerp(windAudio.volume, Mathf.Max((-cCon.velocity.y - 2) * windAudioVelocityMultiplier, 0), Time.fixedDeltaTime * 5);

        if (cCon.velocity.y < -2 && fallingAudio == false)
        {
            fallingAudio = true;
            windAudio.Play();
        }
        else if(fallingAudio == true && isGrounded == true && isSliding == false)
        {
            fallingAudio = false;
        }
    }

    /// <summary>
    /// Only acts while hanging. It sets climbDir from the contact, rebuilds moveAxis for climbing,
    /// adds climb speed to vel from each hanging hand, and returns a pull toward the held points
    /// plus a share of their motion. curSpeed and curDrag come back adjusted.
    /// </summary>
    Vector3 Hang(ref Vector3 moveAxis, ref float curSpeed, ref float curDrag)
    {
        float grappleMult = grappled ? 0.25f : 1f;

        Vector3 accumVel = Vector3.zero;

        if (playerState == PlayerState.hanging)
        {
            curSpeed = speed;
            // A hold up to 1.2 units away exerts no pull. Beyond that, the pull equals the extra
            // distance.
            float range = 1.2f;

            float gripStrengthLossFinal = 0;

            if (isGrounded == false)
            {
                // On a contact, climbing follows the uphill direction of the surface with a slight
                // push outward. Without one it is straight up.
                climbDir = hasHit ? MostYFacingPerpendicular(hitNormal) : Vector3.up;
                if (climbDir != Vector3.up)
                {
                    climbDir += hitNormal * 0.1f;
                }

                DebugMenu.UpdateDebugText("player-climbBool", "Player is Climbing against Surface");
            }
            else
            {
                climbDir = Vector3.up;
                DebugMenu.UpdateDebugText("player-climbBool", "Player is NOT Climbing against Surface");
            }

            // With a surface straight ahead within 2.5 controller radii, forward input follows
            // camera forward blended 30% toward -climbDir. Otherwise it follows camera forward
            // plus climbDir. Sideways input runs at half strength.
            if (Physics.Raycast(cam.transform.position, transform.forward, out RaycastHit info, cCon.radius * 2.5f, jumpMask) && IsHanging() == true)
            {
                moveAxis = transform.right * inputAxis.x * 0.5f + inputAxis.y * Vector3.Lerp(cam.transform.forward, -climbDir, 0.3f).normalized;
            }
            else
            {
                moveAxis = transform.right * inputAxis.x * 0.5f + inputAxis.y * (cam.transform.forward + climbDir);
            }


            Vector3 grabVel = Vector3.zero;

            float interactDist = interactDistance * (1 + curBuffs.GetBuff("addReach"));

            for (int i = 0; i < hands.Length; i++)
            {
                if (hands[i].interactState == InteractType.hanging && IsNullOrDestroyed(hands[i].currentInteract) == false)
                {
                    Transform t = hands[i].holdTarget;
                    // Vector from the player to the hand's hold point in world space.
                    Vector3 curgrabVel = ((hands[i].currentInteract.GetGameObject().transform.TransformPoint(hands[i].holdPosition)) - transform.position);

                    float dist = curgrabVel.magnitude;

                    if (dist <= range)
                    {
                        // Inside the slack range. At a distance of 1.5 the pull would instead be
                        // 0.3 toward the hold.
                        curgrabVel *= 0;
                    }
                    else
                    {
                        curgrabVel = curgrabVel.normalized * (dist - range);
                    }

                    // With the default reach of 2 and no buff, holds beyond 2.5 pull four times
                    // harder and holds beyond 4 are let go.
                    if (dist > interactDist * 1.25f)
                    {
                        curgrabVel *= 4;
                        if (dist > interactDist * 2)
                        {
                            StopInteraction(i);
                        }
                    }


                    accumVel += curgrabVel;

                    // Each hanging hand adds a small push out along the contact normal.
                    if (hitNormal != Vector3.zero)
                    {
                        accumVel += hitNormal * 0.09f;
                    }

                    // Camera pitch decides how forward input becomes climbing. The variable is not
                    // reset between hands, so the second hand builds on the first hand's value
                    // before its own clamp.
                    float forwardDot = Vector3.Dot(cam.transform.forward, Vector3.up);

                    if (forwardDot >= 0)
                    {
                        // Looking level or up, forward input gives up to 0.02, scaled by the
                        // handhold's climb factor. Looking more than 30° up (dot above 0.5) also
                        // applies "addClimb".
                        gripStrengthLossFinal = Mathf.Clamp(gripStrengthLossFinal + inputAxis.y * 0.015f, 0, 0.02f);
                        gripStrengthLossFinal *= t.GetComponent<CL_Handhold>().GetClimbMult();

                        if (forwardDot > 0.5f)
                        {
                            gripStrengthLossFinal *= 1 + grappleMult * curBuffs.GetBuff("addClimb");
                        }
                    }
                    else if(forwardDot < 0)
                    {

                        float di = Mathf.Abs(forwardDot);

                        // Looking down blends input toward its opposite by how steeply the camera
                        // points down. Looking straight down, pulling back climbs.
                        gripStrengthLossFinal = Mathf.Clamp(gripStrengthLossFinal + Mathf.Lerp(inputAxis.y, -inputAxis.y, di) * 0.015f, 0, 0.02f);
                        gripStrengthLossFinal *= t.GetComponent<CL_Handhold>().GetClimbMult();
                    }

                    vel.x += (climbDir.x * gripStrengthLossFinal) * Time.fixedDeltaTime;
                    // Horizontal climb speed is added, while vertical speed eases toward the climb
                    // target at a rate of 8 * step * min(holdTime, 2). A hand that has just
                    // grabbed barely changes vel.y.
                    vel.y = Mathf.Lerp(vel.y, (gripStrengthLossFinal * climbDir.y), Time.fixedDeltaTime * 8 * Mathf.Clamp(hands[i].holdTime, 0, 2));
                    vel.z += (climbDir.z * gripStrengthLossFinal) * Time.fixedDeltaTime;

                    // Drag is at least the base coefficient times the handhold's dragMult.
                    curDrag = Mathf.Max(curDrag, dragCoefficient * hands[i].dragMult);
                }

                // Crouching with no input stops the climb. This runs for each hand, hanging or
                // not.
                if (moveAxis.magnitude < 0.05f && crouchPressed == true)
                {
                    vel.y = 0;
                    vel = Vector3.Lerp(vel, Vector3.zero, Time.deltaTime * 5);
                }

                // Hold motions are combined but capped at the larger of the two lengths. Two hands
                // both at (0,-1,0) sum to length 2, which is clamped back to 1, so two hands don't
                // double the carry.
                grabVel = Vector3.ClampMagnitude(grabVel + hands[i].GetVelocity(), Mathf.Max(grabVel.magnitude, hands[i].GetVelocity().magnitude));
            }

            // After 0.1 s off the ground, the player follows the holds' motion at 6% of
            // holdVelocity with the sign reversed back.
            if (timeSinceGrounded > 0.1f)
            {
                accumVel += grabVel * -0.06f;
            }

            curSpeed = curSpeed * (1 + curBuffs.GetBuff("addClimb"));
        }
        else
        {
            DebugMenu.UpdateDebugText("player-climbBool", "Player is NOT Climbing");
        }

        return accumVel;
    }

    /// <summary>
    /// Plays a mantle sound when the controller touches ground while a hand hangs after 0.2 s in
    /// the air. Otherwise, on each grounded-state change while not sliding, it picks a landing
    /// sound and shake by impact speed.
    /// </summary>
    void LandingAudio()
    {
        if (IsHanging() && timeSinceGrounded > 0.2f && cCon.isGrounded)
        {
            clipHandler.GetGroup("movement").GetSet("mantle").Play(1, audioChannels[1]);
        }
        else if (wasGrounded != cCon.isGrounded && !isSliding)
        {
            curFootstep = GetFootstepMaterial();
            // The previous frame's velocity is used because the controller's velocity has already
            // dropped on the landing frame. A lastVel.y of -7 plays the medium landing.
            if (cCon.isGrounded && lastVel.y < -softLandCutoff)
            {
                if (timeSinceGrounded > 0.2f || IsHanging())
                {
                    if (!dead)
                    {
                        if(curFootstep.useLandingAudio)
                        {
                            clipHandler.GetGroup("movement").GetSet("land-heavy").PlaySound(curFootstep.landingAudioVolume, curFootstep.landingAudio[UnityEngine.Random.Range(0, curFootstep.landingAudio.Count)]);

                            if (curFootstep.landingEffect != null)
                            {
                                // The particle system is created once per prefab name and reused;
                                // each landing emits 20 particles at the ground hit point.
                                if (!playerEffects.ContainsKey(curFootstep.landingEffect.name))
                                {
                                    playerEffects.Add(curFootstep.landingEffect.name, Instantiate(curFootstep.landingEffect, curFootstepRaycast.point, Quaternion.identity, effectsRoot));
                                }

                                ParticleSystem.EmitParams p = new ParticleSystem.EmitParams();
                                p.position = curFootstepRaycast.point;
                                p.applyShapeToPosition = true;

                                playerEffects[curFootstep.landingEffect.name].Emit(p, 20);
                            }
                        }
                        else if (lastVel.y < -heavyLandCutoff)
                        {
                            if (SettingsManager.settings.voice == 1)
                            {
                                clipHandler.GetGroup("movement").GetSet("land-heavy").Play(1, audioChannels[1]);
                            }
                            else
                            {
                                clipHandler.GetGroup("movement").GetSet("fem-land-heavy").Play(1, audioChannels[1]);
                            }
                            CL_CameraControl.Shake(0.05f);
                        }
                        else if (lastVel.y < -mediumLandCutoff)
                        {
                            clipHandler.GetGroup("movement").GetSet("land-medium").Play(1, audioChannels[1]);
                            CL_CameraControl.Shake(0.01f);
                        }
                        else
                        {
                            clipHandler.GetGroup("movement").GetSet("land-soft").Play(1, audioChannels[1]);
                        }
                    }
                }
            }
            // Only this branch updates wasGrounded, so frames taken by the mantle branch leave it
            // unchanged.
            wasGrounded = cCon.isGrounded;
        }
    }

    Vector3 cameraPosition;
    Quaternion cameraRotation;

    /// <summary>
    /// Applies platform yaw, moves the camera between fixed steps, then turns the body by yaw and
    /// the camera by pitch and sway, adds head bob, and records the final camera pose for
    /// GetCameraTargetPosition and GetCameraTargetRotation.
    /// </summary>
    void MouseLook()
    {
        if (softParent.IsParented())
        {
            transform.rotation *= softParent.GetRotationalDifference();
        }

        // Interpolation is skipped only when movement and input are both locked.
        if(!IsMoveLocked() || !IsInputLocked())
        {
            InterpolateCamera();
        }

        if (IsLocked()) return;

        float speedMult = camSpeed * (SettingsManager.settings.mouseSensitivity * 2);

        // Negated because a positive Euler X looks down in Unity, so moving the mouse up pitches
        // up. invertY flips it back.
        float xInput = -InputManager.GetLookVector().y;
        if(SettingsManager.settings.invertY)
        {
            xInput = -xInput;
        }

        float maxCamY = camMaxY;
        // While grabbing a prop, the downward limit drops by 20°, from 88 to 68 by default.
        if ((hands[0].interactState == InteractType.grab || hands[1].interactState == InteractType.grab))
        {
            maxCamY -= 20;
        }
        camY = Mathf.Clamp(camY + (xInput * speedMult), camMinY, maxCamY);

        Vector3 camTargetRot = new Vector3(camY, InputManager.GetLookVector().x * speedMult, camSway);

        DebugMenu.UpdateDebugText("rotationVelocity", "Rotation Velocity: " + cameraRotationVelocity);
        // The rotation velocity is added after the pitch clamp, so camY can go past the limit for
        // a frame until the next clamp.
        camTargetRot = camTargetRot + cameraRotationVelocity * Time.deltaTime;
        camY = camTargetRot.x;

        transform.rotation *= Quaternion.Euler(0, camTargetRot.y, 0);
        camTransform.localRotation = Quaternion.Euler(camTargetRot.x, 0, camTargetRot.z);

        cameraRotationVelocity = Vector3.Lerp(cameraRotationVelocity, Vector3.zero, Time.deltaTime * 3);

        if (!IsMoveLocked())
        {
            if (timeSinceGrounded < 0.2f)
            {
                // Bob time advances with speed, reaching its full rate at speed 2.
                bobTime += Time.deltaTime * Mathf.Clamp(cCon.velocity.magnitude * 0.5f, 0, 1);

                // The sideways sine at 6 and vertical cosine at 12 give two vertical bobs per
                // sideways sway. Amplitude is 0.03 times speed, capped at speed 1.
                Vector3 headbobTarget = new Vector3(Mathf.Sin(bobTime * 6) * 0.5f, Mathf.Cos(bobTime * 12), 0) * .03f * Mathf.Min(cCon.velocity.magnitude, 1);

                camTransform.localPosition = headbobTarget;
            }
            else
            {
                camTransform.localPosition = Vector3.Lerp(camTransform.localPosition, Vector3.zero, Time.deltaTime * 4);
            }
        }
        else
        {
            camTransform.localPosition = Vector3.Lerp(camTransform.localPosition, Vector3.zero, Time.deltaTime * 4);
            cam.fieldOfView = smoothedFOV;
        }

        cameraPosition = camTransform.position;
        cameraRotation = camTransform.rotation;

        softParent.UpdateRotationInfo();
    }

    /// <summary>
    /// Places the camera root between the last two fixed-step camera positions, using how far the
    /// current frame lies into the fixed step. With ratio 0.25 it sits a quarter of the way from
    /// the previous to the current position, plus 75% of the body's movement since the last fixed
    /// step.
    /// </summary>
    void InterpolateCamera()
    {
        Vector3 interpolationOffset = Vector3.zero;
        if (lastFixedPlayerPosition != transform.position)
        {
            interpolationOffset = transform.position - lastFixedPlayerPosition;


            DebugMenu.UpdateDebugText("interpolationOffset", "Interpolation Offset: " + interpolationOffset);
        }

        float interpolationRatio = Mathf.Clamp01((Time.time - Time.fixedTime) / Time.fixedDeltaTime);

        // SMOOTH ON SELECT FRAMERATES
        if (1 / Time.deltaTime > 50)
        {
            // Above 50 fps the position is blended. At 50 fps or lower it snaps to the latest
            // fixed position.
            camRoot.transform.position = Vector3.Lerp(previousFixedCameraPosition, currentFixedCameraPosition, interpolationRatio) + (1 - interpolationRatio) * interpolationOffset;
        }
        else
        {
            camRoot.transform.position = currentFixedCameraPosition;
        }
    }

    /// <summary>
    /// Per-frame hand work. It sets the grip drain rate, hides the aim circle until a hand shows
    /// it, runs InteractCheck for both hands, and sets fatigue volume from the weaker hand's grip.
    /// </summary>
    void Actions()
    {
        // Reset before the hands' casts, because InteractCheck turns backface hits on and can
        // return before turning them off again.
        Physics.queriesHitBackfaces = false;

        if (hands[0].interactState == InteractType.hanging && hands[1].interactState == InteractType.hanging)
        {
            gripStrengthLossRate = 0.5f;
        }
        else
        {
            gripStrengthLossRate = 1;
        }

        aimCircle.gameObject.SetActive(false);

        if (!gMan.isPaused)
        {
            InteractCheck(0);
            InteractCheck(1);
        }

        var fatigueSet = clipHandler.GetGroup("fatigue").GetSet("level");
        if (IsHanging())
        {
            // The fatigue target reaches zero at half grip and full volume at zero grip. With 2 of
            // 10 left it is 0.6 of maxVolume.
            fatigueSet.SetVolume(Mathf.Lerp(fatigueSet.GetCurrentVolume(), (1 - (GetLowestGripStrength() / gripStrengthTimer) - 0.5f) * 2 * fatigueSet.maxVolume, Time.deltaTime * 3));
        }
        else
        {
            fatigueSet.SetVolume(Mathf.Lerp(fatigueSet.GetCurrentVolume(), 0, Time.deltaTime * 3));
        }
    }

    /// <summary>
    /// One frame of one hand. It counts down timers, decides whether interaction is allowed, casts
    /// for something to touch, dispatches interactions, throws items, retries a remembered
    /// handhold, drains or restores grip, drops the hold when grip runs out, and tints the hand by
    /// remaining grip.
    /// </summary>
    void InteractCheck(int hand)
    {
        Hand curhand = hands[hand];

        if (curhand.lockHand == true) return;

        if (camLocked == true)
        {
            curhand.uiInteract.gameObject.SetActive(false);
        }

        // Hand 0 gives -right and hand 1 gives +right. Casts start 0.01 units to that side, so the
        // two hands use slightly different origins.
        Vector3 offset = transform.right * 2 * hand - transform.right;

        if (curhand.memoryTime > 0)
        {
            curhand.memoryTime -= Time.deltaTime;
        }

        // grabWait keeps counting down below zero. The late-grab path needs it below zero, while
        // the main path needs it at or below zero.
        if (curhand.grabWait >= 0)
        {
            curhand.grabWait -= Time.deltaTime;
        }

        bool canInteract = true;
        string canInteractReason = "";

        // A hand holding an item may only interact when the item has its own interactor.
        if (curhand.interactState == InteractType.item)
        {
            if (curhand.inventoryHand.currentItem.interactType != Item.InteractType.none)
            {
                canInteractReason += "Item Has Interactor";
                canInteract = true;
            }
            else
            {
                canInteractReason += "Is Holding Item ";
                canInteract = false;
            }
        }

        if (curhand.IsLocked())
        {
            canInteractReason += "Is Locked ";
            canInteract = false;
        }

        if (OS_Manager.activeComputer && OS_Manager.activeComputer.canControl)
        {
            canInteractReason += "Is In Computer ";
            canInteract = false;
        }

        if(DebugMenu.visible)
        {
            if (canInteractReason == "")
            {
                canInteractReason = "N/A";
            }
            DebugMenu.UpdateDebugText("hand" + hand + "CanInteract", string.Format("Hand {0} Can Interact: {1} - Reason: {2}", hand, canInteract, canInteractReason));
        }

        bool interacting = curhand.currentInteract != null || curhand.grabTarget != null;
        string fireButton = curhand.fireButton;

        if (DebugMenu.visible)
        {
            string interactObject = "";

            if (curhand.grabTarget != null)
            {
                interactObject = "- " + curhand.grabTarget.name;
            }
            else if (curhand.currentInteract != null)
            {
                interactObject = "- " + curhand.currentInteract.GetGameObject().name;
            }
            DebugMenu.UpdateDebugText("hand" + hand + "Interacting", string.Format("Hand {0} Is Interacting: {1} {2}", hand, interacting, interactObject));
        }

        // ITEM USAGE/DROPPING
        if (Inventory.IsShowingInventory() && curhand.interactState == InteractType.item && InputManager.GetButton(fireButton).Down)
        {
            // With the inventory open, pressing fire with an item in hand drops it one unit in
            // front of the camera.
            inventory.DropItemFromHand(camTransform.position + camTransform.forward, hand);
            return;
        }

        // During cooldown the rest is skipped, including grip changes and sprite updates.
        if (curhand.cooldown > 0)
        {
            curhand.cooldown -= Time.deltaTime;
            return;
        }

        RaycastHit hitInfo;
        float curInteractDistance = interactDistance * (1 + curBuffs.GetBuff("addReach"));
        InteractHit hit = new InteractHit();

        bool didInteract = false;
        bool interactFrame = false;

        if (interacting == false && !camLocked)
        {
            // The sphere radius grows by 0.03 per unit of speed between 0.15 and 0.3, so a player
            // moving at 8 casts with 0.24. A gamepad multiplies it by 1.5.
            float interactCheckBoxWidth = Mathf.Clamp(cCon.velocity.magnitude * 0.03f, 0.15f, 0.3f);

            if (InputManager.IsGamepad())
            {
                interactCheckBoxWidth *= 1.5f;
            }

            Physics.queriesHitBackfaces = true;

            if (Inventory.IsShowingInventory() && canInteract == true)
            {
                curhand.uiInteract.sprite = uiSpriteDict["hand-point"].sprite;
                curhand.uiInteract.gameObject.SetActive(false);

                // The inventory view casts twice as far as normal, against the inventory item mask
                // only.
                if (Physics.Raycast(camTransform.position, camTransform.forward, out var invHit, curInteractDistance * 2, inventoryItemMask))
                {
                    ObjectTagger tag = invHit.collider.GetComponent<ObjectTagger>();
                    if (curhand.interactState != InteractType.item)
                    {
                        if (tag != null)
                        {
                            // A tagged inventory object is assumed to carry a Clickable.
                            if (invHit.collider.GetComponent<Clickable>().CanInteract(this, curhand))
                            {
                                curhand.uiInteract.gameObject.SetActive(true);
                                interactRay = true;

                                UT_HoverCursor cursor = invHit.collider.GetComponent<UT_HoverCursor>();
                                if (cursor != null)
                                {
                                    curhand.uiInteract.sprite = cursor.GetCursor();
                                }
                                else if (tag.HasTag("Pickupable"))
                                {
                                    curhand.uiInteract.sprite = uiSpriteDict["hand-point"].sprite;
                                }

                                
                            }
                            else
                            {
                                curhand.uiInteract.gameObject.SetActive(false);
                                interactRay = false;
                            }

                            // Picking up from the inventory view hides the world object, puts its
                            // item in this hand, and starts a 0.15 s cooldown.
                            if (InputManager.GetButton(fireButton).Down && interactRay == true && interacting == false && tag.HasTag("Item"))
                            {
                                Item_Object itemObject = invHit.collider.GetComponent<Item_Object>();

                                if (itemObject.CanPickup())
                                {
                                    if (tag.HasTag("Prop"))
                                    {
                                        invHit.collider.GetComponent<CL_Prop>().Pickup();
                                    }

                                    inventory.AddItemToHand(itemObject.itemData, curhand);
                                    invHit.collider.gameObject.SetActive(false);
                                    curhand.uiInteract.gameObject.SetActive(false);

                                    curhand.cooldown += 0.15f;

                                    return;
                                }
                                else
                                {
                                    curhand.uiInteract.gameObject.SetActive(false);
                                }
                            }
                        }
                        else
                        {
                            curhand.uiInteract.gameObject.SetActive(false);
                        }
                    }
                }
            }
            else if (Physics.Raycast(camTransform.position + offset * 0.01f, camTransform.forward, out var raycastHit, curInteractDistance, interactMask) | Physics.SphereCast(camTransform.position + offset * 0.01f, interactCheckBoxWidth, camTransform.forward, out hitInfo, curInteractDistance, interactMask) && !Inventory.IsShowingInventory())
            {
                // The ray and sphere are joined with the non-short-circuit |, so both casts always
                // run and fill both hit results. Since && binds tighter, the inventory check
                // applies only to the sphere cast.
                interactFrame = true;

                // The sphere hit is used when it found something, and the thin ray otherwise.
                if (hitInfo.transform != null)
                {
                    hit.Initialize(hitInfo);
                }
                else
                {
                    hit.Initialize(raycastHit);
                }

                if (canInteract == true)
                {
                    ObjectTagger tagger = hit.collider.GetComponent<ObjectTagger>();
                    curhand.uiInteract.sprite = uiSpriteDict["hand-open"].sprite;

                    // When the ray hit something, a ray target tagged Button, Item or Handhold
                    // replaces the sphere hit. Otherwise any handhold within 0.1 of the ray point
                    // is taken, so thin targets next to large colliders can still be reached.
                    if(raycastHit.collider != null)
                    {
                        Collider[] cols = Physics.OverlapSphere(raycastHit.point, 0.1f, interactMask);

                        ObjectTagger newTagger = raycastHit.collider.GetComponent<ObjectTagger>();
                        bool foundTagger = false;

                        if (newTagger != null)
                        {
                            if(newTagger.HasTag("Button") || newTagger.HasTag("Item") || newTagger.HasTag("Handhold"))
                            {
                                hit.Initialize(raycastHit);
                                hit.collider = raycastHit.collider;

                                // ClosestPoint is skipped for MeshColliders. For other colliders
                                // the point is moved onto the ray target's surface.
                                if(!raycastHit.collider.GetComponent<MeshCollider>())
                                {
                                    hit.point = raycastHit.collider.ClosestPoint(hit.point);
                                }

                                tagger = newTagger;
                                foundTagger = true;

                                if (CL_UIManager.debug)
                                {
                                    CL_DebugView.draw.SphereOutline(raycastHit.point, 0.1f, Color.green);
                                }
                            }
                        }

                        if (!foundTagger)
                        foreach (Collider col in cols)
                        {
                            newTagger = col.GetComponent<ObjectTagger>();
                            if (newTagger != null)
                            {
                                if (newTagger.HasTag("Handhold"))
                                {
                                    hit.Initialize(raycastHit);
                                    hit.collider = col;

                                    tagger = newTagger;

                                    if (CL_UIManager.debug)
                                    {
                                        CL_DebugView.draw.SphereOutline(raycastHit.point, 0.1f, Color.green);
                                    }

                                    break;
                                }
                            }
                        }
                    }

                    if (CL_UIManager.debug)
                    {
                        if (hand == 0)
                            CL_DebugView.draw.Label2D(hit.point, hit.collider.name, Color.green);
                    }
                    // Interactions start only after the grab wait has expired.
                    if (curhand.grabWait <= 0)
                    {
                        if (tagger != null)
                        {
                            Clickable click = hit.collider.GetComponent<Clickable>();

                            if (click != null)
                            {
                                Sprite sprite = uiSpriteDict["hand-open"].sprite;
                                if (curhand.interactState != InteractType.item)
                                {
                                    // Empty hands use the player's Interact. Item hands pass the
                                    // same hit to the item's interactor together with the held
                                    // item.
                                    Interact(curhand, ref interacting, fireButton, ref hit, out sprite, hit.collider, tagger, click);
                                    didInteract = true;
                                }
                                else
                                {
                                    curhand.inventoryHand.currentItem.interactor.Interact(curhand, ref interacting, fireButton, ref hit, out sprite, hit.collider, tagger, click, curhand.GetHandItem().item);
                                    didInteract = true;
                                }

                                if (sprite == null)
                                {
                                    sprite = uiSpriteDict["hand-open"].sprite;
                                }
                                curhand.uiInteract.sprite = sprite;
                            }
                        }
                        else
                        {
                            curhand.uiInteract.gameObject.SetActive(false);
                        }



                        // With the grab-anything buff, a surface that gave no interaction gets
                        // this hand's fake handhold, remembered by local point on the hit
                        // transform. It goes through Interact as a handhold, with the grip point
                        // at its origin.
                        if ((curBuffs.GetBuff("grabAnything") > 0) && curhand.grabWait <= 0 && interacting == false && didInteract == false && curhand.interactState == InteractType.none && curhand.handhold != grabAnywhereFakeHandholds[hand])
                        {
                            grabAnywhereFakeHandholds[hand].gameObject.SetActive(true);

                            grabAnywherePosition[hand] = hit.transform.InverseTransformPoint(hit.point);
                            tagger = grabAnywhereFakeHandholds[hand].GetTagger();
                            grabAnywhereHit[hand] = hit.transform;

                            Sprite sprite = uiSpriteDict["hand-open"].sprite;
                            Interact(curhand, ref interacting, fireButton, ref hit, out sprite, null, tagger, grabAnywhereFakeHandholds[hand]);
                            curhand.uiInteract.sprite = sprite;

                            curhand.holdPosition = Vector3.zero;
                        }
                        else
                        {
                            grabAnywhereFakeHandholds[hand].gameObject.SetActive(false);
                        }
                    }
                }
            }
            else
            {
                curhand.uiInteract.gameObject.SetActive(false);
                interactRay = false;
                aimCircle.gameObject.SetActive(false);
            }
        }

        if(interactFrame)
        {
            AimCircle(hit, curhand);
        }

        Physics.queriesHitBackfaces = false;

        // THROWING ITEMS
        if (interactFrame)
        {
            // Throwing puts the item at the hit point pulled 0.3 back toward the camera, or one
            // unit ahead when nothing was hit.
            if (InputManager.GetButton(curhand.throwButton).Down && curhand.interactState == InteractType.item)
            {
                inventory.DropItemFromHand(hit.point - camTransform.forward * 0.3f, hand);
                return;
            }
        }
        else if (InputManager.GetButton(curhand.throwButton).Down && curhand.interactState == InteractType.item)
        {
            inventory.DropItemFromHand(camTransform.position + camTransform.forward, hand);
            return;
        }

        // GRAB LOGIC
        if (curhand.memoryTime > 0 && curhand.grabWait < 0 && IsNullOrDestroyed(curhand.holdMemory) == false && curhand.interactState != InteractType.item && canInteract == true)
        {
            // Late grab: within memoryTime of aiming at a handhold, holding fire (Pressed, not
            // just Down) grabs it at the remembered point. Sweeping across a hold with the button
            // held can catch it.
            Clickable h = curhand.holdMemory;

            ObjectTagger tag = h.GetTagger();
            if (h.CanInteract(this, curhand))
            {
                curhand.uiInteract.gameObject.SetActive(true);
                interactRay = true;

                UT_HoverCursor cursor = h.GetGameObject().GetComponent<UT_HoverCursor>();
                if (cursor != null)
                {
                    curhand.uiInteract.sprite = cursor.GetCursor();
                }
                else if (tag.HasTag("Pickupable"))
                {
                    curhand.uiInteract.sprite = uiSpriteDict["hand-open"].sprite;
                }
                else if (tag.HasTag("Door"))
                {
                    curhand.uiInteract.sprite = uiSpriteDict["hand-point"].sprite;
                }
                else if (tag.HasTag("Locked"))
                {
                    curhand.uiInteract.sprite = uiSpriteDict["lock"].sprite;
                }
                else if (tag.HasTag("NPC"))
                {
                    curhand.uiInteract.sprite = uiSpriteDict["hand-open"].sprite;
                }
                else if (tag.HasTag("Button"))
                {
                    curhand.uiInteract.sprite = uiSpriteDict["hand-point"].sprite;
                }
            }
            else
            {
                curhand.uiInteract.gameObject.SetActive(false);
                interactRay = false;
            }

            if (InputManager.GetButton(fireButton).Pressed && didInteract == false && h.CanInteract(this, curhand))
            {
                didInteract = true;
                curhand.interactState = InteractType.hanging;

                if(curBuffs.GetBuff("grabAnything") > 0 && h == grabAnywhereFakeHandholds[hand])
                {
                    curhand.GrabHold(h.GetGameObject().transform, h.GetGameObject().transform.position);
                }
                else
                {
                    curhand.GrabHold(h.GetGameObject().transform, h.GetGameObject().transform.TransformPoint(curhand.holdMemoryPosition));
                }

                curhand.currentInteract = h;
                curhand.currentInteract.Interact(this, curhand);

                var comp = h.GetGameObject().GetComponent<CL_Handhold>();
                // The remembered target must have a CL_Handhold, whose dragMult the hand copies.
                curhand.dragMult = comp.dragMult;

                clipHandler.GetGroup("climbing").GetSet("handhold").Play(1, audioChannels[3]);
            }
        }

        // HOLDING
        // GAINING/LOSING STRENGTH
        float curGrip = GetCurrentGripStrengthTimer();
        // tiredDelta is how much of the base grip is spent. A grip of 2 out of 10 gives 0.8.
        DebugMenu.UpdateDebugText("gripstrengthtimer", "Max Grip Strength Timer: " + curGrip);

        DebugMenu.UpdateDebugText("gripstrength", "Current Grip Strength: " + curhand.gripStrength);

        float tiredDelta = Mathf.Clamp01(1 - (curhand.gripStrength / gripStrengthTimer));

        if(infiniteStamina)
        {
            // Infinite stamina refills the hand to the buffed cap every frame.
            curhand.gripStrength = curGrip;
        }

        if (interacting == true && canInteract == true)
        {
            // Hanging in the air or grappled drains grip at step * drain rate / (1 +
            // "addGripStrength") * the handhold's strainRate. One hand at rate 1 empties a 10 s
            // grip in 10 s, and two hands at 0.5 each last 20 s. Standing on the ground while
            // hanging restores 0.75 per second.
            if (curhand.interactState == InteractType.hanging && IsNullOrDestroyed(curhand.currentInteract) == false)
            {
                curhand.holdTime += Time.deltaTime;

                // Past 92% tiredness the camera shakes slightly.
                if(tiredDelta > 0.92f)
                {
                    CL_CameraControl.Shake(0.0005f * tiredDelta);
                }

                curhand.uiInteract.sprite = uiSpriteDict["hand-grabbed"].sprite;

                Vector3 handShake = UnityEngine.Random.insideUnitSphere * (tiredDelta + curhand.GetShake() * 10);

                if(!curhand.IsLocked())
                {
                    curhand.handModel.position = curhand.currentInteract.GetGameObject().transform.TransformPoint(curhand.holdPosition) + handShake * 0.02f;
                    curhand.handModel.rotation = Quaternion.LookRotation(curhand.handModel.position - cam.transform.position, cam.transform.up);
                    curhand.handSprite.sprite = curhand.grabSprite;
                }

                if (isGrounded == false || grappled == true)
                {
                    float handholdRate = 1;

                    if(curhand.handhold != null)
                    {
                        handholdRate *= curhand.handhold.strainRate;
                    }

                    curhand.gripStrength = Mathf.Clamp(
                    curhand.gripStrength -
                    Time.deltaTime *
                    (gripStrengthLossRate / (curBuffs.GetBuff("addGripStrength") + 1)) * 
                    handholdRate
                    ,
                    0, 
                    curGrip);
                }
                else
                {
                    curhand.gripStrength = Mathf.Clamp(curhand.gripStrength + (Time.deltaTime * 0.75f), 0, curGrip);
                }
            }
            else if (curhand.interactState == InteractType.grab || curhand.interactState == InteractType.hold)
            {
                // Grabbing or holding restores 0.5 grip per second. Props are driven by
                // GrabPropUpdate. A hold button is released beyond 1.1 times reach and pulls the
                // player in beyond 1.1 units.
                if (IsNullOrDestroyed(curhand.currentInteract) == false)
                {
                    curhand.holdTime = 0;

                    if(!curhand.IsLocked())
                    {
                        curhand.handModel.position = curhand.currentInteract.GetGameObject().transform.TransformPoint(curhand.holdPosition);
                        curhand.handModel.rotation = Quaternion.LookRotation(curhand.handModel.position - cam.transform.position, cam.transform.up);
                        curhand.handSprite.sprite = curhand.grabSprite;
                        curhand.handModel.localRotation = Quaternion.identity;
                    }
                    
                    curhand.gripStrength = Mathf.Clamp(curhand.gripStrength + (Time.deltaTime * 0.5f), 0, curGrip);

                    curhand.handSprite.sprite = curhand.grabSprite;

                    if (curhand.interactState == InteractType.grab)
                    {
                        GrabPropUpdate(hand);
                    }
                    else if (curhand.interactState == InteractType.hold && curhand.holdTarget != null)
                    {
                        var d = Vector3.Distance(transform.position, curhand.holdTarget.position);

                        if(d > curInteractDistance * 1.1f)
                        {
                            StopInteraction(hand);
                        }
                        else if (d > 1.1f)
                        {
                            AddForce((curhand.holdTarget.position - transform.position) * Time.deltaTime * 1.1f);
                        }
                    }
                }
            }
            // Releasing fire ends any hold, grab or hang on this hand.
            if (InputManager.GetButton(fireButton).Up && (curhand.currentInteract != null || curhand.grabTarget != null) && (curhand.interactState == InteractType.hold || curhand.interactState == InteractType.grab || curhand.interactState == InteractType.hanging))
            {
                StopInteraction(hand);
            }
        }

        else
        {
            // A free hand shakes in proportion to its tiredness.
            curhand.ShakeHand(tiredDelta * Time.deltaTime * 0.04f);

            curhand.holdTime = 0;
            if(!curhand.IsLocked())
            {
                curhand.handModel.localRotation = Quaternion.identity;
            }

            if (canInteract)
            {
                if (InputManager.GetButton(fireButton).Pressed)
                {
                    curhand.handSprite.sprite = curhand.openSprite;
                }
                else
                {
                    curhand.handSprite.sprite = curhand.normalSprite;
                }
            }


            // A free hand on the ground regains 0.9 per second times 1 + "addStaminaRegen", plus
            // "groundedRegeneration", which is added unclamped. In the air it regains 0.75 per
            // second times the same factor once regenWait has run out.
            float regen = (1 + curBuffs.GetBuff("addStaminaRegen"));

            if (isGrounded)
            {
                curhand.gripStrength = Mathf.Clamp(curhand.gripStrength + (Time.deltaTime * 0.9f * regen), 0, curGrip);
                curhand.gripStrength += curBuffs.GetBuff("groundedRegeneration") * Time.deltaTime;
            }
            else if(curhand.CanRegenerate())
            {
                curhand.gripStrength = Mathf.Clamp(curhand.gripStrength + (Time.deltaTime * 0.75f * regen), 0, curGrip);
            }
        }

        // Running out of grip plays the drop sound, releases the hold and blocks grabbing for 1 s.
        // An item hand keeps its item. The early return skips the tint update for that frame.
        if (curhand.gripStrength <= 0.1f && curhand.grabWait < 0.1)
        {
            clipHandler.GetGroup("fatigue").GetSet("drop").Play(1, audioChannels[1]);

            if (curhand.interactState != InteractType.item)
            {
                StopInteraction(hand);
                curhand.grabWait = 1;
            }

            return;
        }

        Color baseColor = Color.white;

        if(curBuffs.GetBuff("grabAnything") > 0)
        {
            baseColor = Color.Lerp(Color.yellow, baseColor, 1 - curBuffs.GetBuff("gooped"));
        }

        // The "pilled" buff pulses the base colour toward blue, at up to half strength.
        baseColor = Color.Lerp(new Color(0, 0.4812922f, 1), baseColor, 1 - curBuffs.GetBuff("pilled") * 0.5f * (Mathf.Sin(Time.time * 6) / 2 + 0.5f));

        // The tint steps from red to the base colour in sixths of the base grip. At 5 of 10 it is
        // round(3) / 6 = 0.5.
        Color newColor = Color.Lerp(Color.red, baseColor, Mathf.Round(curhand.gripStrength / gripStrengthTimer * 6) / 6);

        curhand.uiInteract.color = newColor;
        curhand.handSprite.color = newColor;

        if(curhand.interactState == InteractType.item)
        {
            curhand.GetHandItem().SetHandColor(newColor);
        }

        // "regenerateGripStrength" applies every frame, whatever the hand is doing.
        curhand.gripStrength = Mathf.Clamp(curhand.gripStrength + Time.deltaTime * (curBuffs.GetBuff("regenerateGripStrength")), 0, curGrip);

    }

    /// <summary>
    /// Handles an empty hand's hover and press on one target. The hover step picks the cursor
    /// sprite, remembers handholds for a late grab, and hides far buttons. A press dispatches by
    /// tag in the order Item, Pickupable, Door, NPC, Button, HoldButton, Handhold. The sprite to
    /// show comes back through interactSprite.
    /// </summary>
    void Interact(Hand curhand, ref bool interacting, string fireButton, ref InteractHit hit, out Sprite interactSprite, Collider hitCollider, ObjectTagger tagger, Clickable clickable)
    {
        // With a whitelist active, targets without a listed tag are ignored. A locked hand is also
        // rejected here.
        if ((useInteractWhitelist == true && tagger.HasTagInList(interactWhitelist.ToArray()) == false) || curhand.IsLocked() == true)
        {
            interactSprite = null;
            curhand.uiInteract.gameObject.SetActive(false);
            interactRay = false;
            interacting = false;
            return;
        }


        float curInteractDistance = interactDistance * (1 + curBuffs.GetBuff("addReach"));

        Sprite mainSprite = null;

        if (clickable.CanInteract(this, curhand))
        {
            if (tagger.HasTag("Handhold"))
            {
                // Every hovered handhold refreshes the hand's memory, so a late grab can still use
                // it after the aim moves off.
                curhand.memoryTime = grabForgive;
                curhand.holdMemory = clickable;

                curhand.holdMemoryPosition = clickable.GetGameObject().transform.InverseTransformPoint(hit.point);
            }
            else if (tagger.HasTag("Button"))
            {
                // Buttons respond only within 85% of reach: 1.7 units with the default reach of 2.
                if (hit.distance > curInteractDistance * 0.85f)
                {
                    mainSprite = null;
                    interactSprite = mainSprite;
                    curhand.uiInteract.gameObject.SetActive(false);
                    interactRay = false;
                    interacting = false;
                    return;
                }
            }
            curhand.uiInteract.gameObject.SetActive(true);
            interactRay = true;
            UT_HoverCursor cursor = null;

            // The grab-anything path passes no collider, so no hover cursor is looked up for it.
            if (hitCollider)
            {
                cursor = hitCollider.GetComponent<UT_HoverCursor>();
            }
            if (cursor != null)
            {
                mainSprite = cursor.GetCursor();
            }
            else if (tagger.HasTag("Pickupable"))
            {
                mainSprite = uiSpriteDict["hand-open"].sprite;
            }
            else if (tagger.HasTag("Handhold"))
            {
                mainSprite = uiSpriteDict["hand-open"].sprite;
            }
            else if (tagger.HasTag("Door"))
            {
                mainSprite = uiSpriteDict["hand-point"].sprite;
            }
            else if (tagger.HasTag("Locked"))
            {
                mainSprite = uiSpriteDict["lock"].sprite;
            }
            else if (tagger.HasTag("NPC"))
            {
                mainSprite = uiSpriteDict["hand-open"].sprite;
            }
            else if (tagger.HasTag("Button"))
            {
                mainSprite = uiSpriteDict["hand-point"].sprite;
            }
            else if(tagger.HasTag("Item"))
            {
                mainSprite = uiSpriteDict["hand-item"].sprite;
            }
        }
        else
        {
            curhand.uiInteract.gameObject.SetActive(false);
            interactRay = false;
        }

        // INTERACT
        if (InputManager.GetButton(fireButton).Down && interactRay == true && interacting == false)
        {
            // Items go into this hand only if CanPickup allows it. The picked-up object is hidden,
            // and a Prop also runs its own Pickup.
            if (tagger.HasTag("Item"))
            {
                Item_Object itemObject = hit.collider.GetComponent<Item_Object>();

                if (itemObject.CanPickup())
                {
                    itemObject.Pickup();
                    if (tagger.HasTag("Prop"))
                    {
                        hitCollider.GetComponent<CL_Prop>().Pickup();
                    }

                    inventory.AddItemToHand(itemObject.itemData, curhand);
                    hitCollider.gameObject.SetActive(false);
                    curhand.uiInteract.gameObject.SetActive(false);
                }
                else
                {
                    curhand.uiInteract.gameObject.SetActive(false);
                }
            }
            else if (tagger.HasTag("Pickupable"))
            {
                // The grabbed prop comes from the hit rigidbody. Its anchor is the local hit
                // point, and holdDistance is taken from the prop, or 1.8 if there is none.
                curhand.grabTarget = hit.rigidbody.GetComponent<CL_Prop>();

                mainSprite = uiSpriteDict["hand-grabbed"].sprite;
                interacting = true;
                curhand.holdPosition = clickable.GetGameObject().transform.InverseTransformPoint(hit.point);
                curhand.currentInteract = clickable;
                curhand.currentInteract.Interact(this);


                if (curhand.grabTarget != null)
                {
                    holdDistance = curhand.grabTarget.holdDistance;
                    curhand.grabTarget.anchorPoint = curhand.grabTarget.transform.InverseTransformPoint(hit.point);
                }
                else
                {
                    holdDistance = 1.8f;
                }

                curhand.interactState = InteractType.grab;
            }
            else if (tagger.HasTag("Door"))
            {

            }
            else if (tagger.HasTag("NPC"))
            {
                if (clickable.CanInteract(this, curhand))
                {
                    clickable.Interact(this);

                    curhand.uiInteract.gameObject.SetActive(false);
                }
            }
            else if (tagger.HasTag("Button"))
            {
                if (clickable.CanInteract(this, curhand))
                {
                    clickable.Interact(this);

                    curhand.uiInteract.gameObject.SetActive(false);
                    curhand.interactState = InteractType.none;
                }
            }
            else if (tagger.HasTag("HoldButton"))
            {
                // A hold button also records its grip point through GrabTarget, so StopInteraction
                // and InteractCheck can find it through holdTarget.
                if (clickable.CanInteract(this, curhand))
                {
                    curhand.currentInteract = clickable;
                    curhand.currentInteract.Interact(this, curhand);

                    curhand.GrabTarget(clickable.GetGameObject().transform, hit.point);

                    interacting = true;

                    curhand.interactState = InteractType.hold;
                    curhand.holdTarget = clickable.GetGameObject().transform;
                }
            }
            else if (tagger.HasTag("Handhold"))
            {
                // A handhold grip is tracked on the collider that was hit if there is one, else on
                // the clickable's own transform.
                if (clickable.CanInteract(this, curhand))
                {
                    interacting = true;
                    curhand.interactState = InteractType.hanging;
                    curhand.currentInteract = clickable;
                    curhand.currentInteract.Interact(this, curhand);

                    if (hitCollider)
                    {
                        curhand.GrabHold(hitCollider.transform, hit.point);
                    }
                    else
                    {
                        curhand.GrabHold(clickable.GetGameObject().transform, hit.point);
                    }
                    var comp = clickable.GetGameObject().GetComponent<CL_Handhold>();
                    curhand.dragMult = comp.dragMult;

                    clipHandler.GetGroup("climbing").GetSet("handhold").Play(1, transform.position);

                    mainSprite = uiSpriteDict["hand-grabbed"].sprite;
                }
            }
        }
        interactSprite = mainSprite;
    }

    /// <summary>
    /// Shown only for held items whose asset asks for it. The circle sits 0.01 off the aimed
    /// surface, facing along its normal.
    /// </summary>
    void AimCircle(InteractHit hit, Hand curhand)
    {
        if (curhand.interactState == InteractType.item && curhand.inventoryHand.currentItem.handItemAsset.ShowAimCircle())
        {
            var aimHit = curhand.inventoryHand.currentItem.handItemAsset.GetAimCircleHit();

            if(CL_UIManager.debug)
            {
                CL_DebugView.draw.SphereOutline(aimHit.point, 0.3f);
            }

            aimCircle.gameObject.SetActive(true);

            aimCircle.transform.position = aimHit.point + aimHit.normal * 0.01f;
            aimCircle.transform.rotation = Quaternion.LookRotation(aimHit.normal);
        }
    }

    /// <summary>
    /// Ends whatever one hand is doing. Interactable targets are notified; handholds and hold
    /// buttons get extra cleanup. Any grabbed prop is dropped and the hand's target fields are
    /// cleared. A 0.17 s regen wait starts and the camera unlocks in every case.
    /// </summary>
    public void StopInteraction(int hand, string type = "", bool addWait = true)
    {
        var curhand = hands[hand];

        curhand.SetRegenWait(0.17f);
        camLocked = false;

        if (IsNullOrDestroyed(curhand.currentInteract) == false)
        {
            curhand.currentInteract.StopInteract(this, curhand, type);

            if (curhand.currentInteract.GetTagger() != null)
            {
                if (curhand.currentInteract.GetTagger().HasTag("Handhold"))
                {
                    curhand.holdTarget = null;

                    // addWait false lets DropHand release without the extra 0.25 s grab wait.
                    if(addWait)
                    {
                        curhand.grabWait += 0.25f;
                    }

                    clipHandler.GetGroup("climbing").GetSet("drop").Play(1, audioChannels[0]);

                    if (curhand.handhold != null)
                    {
                        // The handhold is told which hand let go before the reference is cleared.
                        curhand.handhold.LetGo(curhand);
                        curhand.handhold = null;
                    }

                    curhand.holdMemory = null;
                    curhand.memoryTime = 0;
                }
                else if (curhand.currentInteract.GetTagger().HasTag("HoldButton"))
                {
                    // Reads the button from holdTarget, so holdTarget must still be set when a
                    // hold button is released.
                    var button = curhand.holdTarget.GetComponent<CL_HoldButton>();

                    curhand.holdTarget = null;
                    curhand.grabWait += 0.25f;

                    clipHandler.GetGroup("climbing").GetSet("drop").Play(1, audioChannels[0]);

                    if (button != null)
                    {
                        button.StopInteract(this, "");
                    }

                    curhand.holdMemory = null;
                    curhand.memoryTime = 0;
                }
            }
        }

        curhand.currentInteract = null;

        DropGrabbedProp(hand);

        curhand.grabTarget = null;
        curhand.currentInteract = null;

        curhand.uiInteract.sprite = uiSpriteDict["hand-open"].sprite;

        if (curhand.interactState != InteractType.item)
        {
            curhand.interactState = InteractType.none;
        }
    }

    /// <summary>
    /// Drives one hand's grabbed prop each frame. It sets the prop's velocity toward a point in
    /// front of the camera, adds force at the anchor, slows the camera by mass, allows rotating and
    /// throwing, and drops the prop when it gets too far or too low.
    /// </summary>
    public void GrabPropUpdate(int hand)
    {
        string key = hands[hand].fireButton;
        Hand curhand = hands[hand];

        // A destroyed or deactivated prop is dropped at once.
        if (curhand.grabTarget == null || curhand.grabTarget.gameObject.activeInHierarchy == false)
        {
            DropGrabbedProp(hand);
            return;
        }

        if (curhand.interactState == InteractType.grab)
        {
            Rigidbody pickupRGB = curhand.grabTarget.GetRigidbody();

            // The force origin sits almost on the anchor, pulled 1% toward the prop's centre.
            Vector3 forceOrigin = Vector3.Lerp(curhand.grabTarget.transform.TransformPoint(curhand.grabTarget.anchorPoint), curhand.grabTarget.transform.position, 0.01f);

            Vector3 playerToObject = (camTransform.position + camTransform.forward * holdDistance - forceOrigin);

            var offset = curhand.grabTarget.holdOffset;

            // The hold offset is mirrored on X for hand 1, so the two hands hold on opposite
            // sides.
            if (hand == 1)
            {
                offset.x = -offset.x;
            }

            playerToObject += camTransform.TransformVector(offset);

            Vector3 torquePoint = (200f * Time.deltaTime) * (camTransform.position + camTransform.forward * holdDistance - curhand.grabTarget.transform.TransformPoint(curhand.grabTarget.anchorPoint));

            bool cconAide = false;

            // When the player stands on the prop (the last controller hit is one of its colliders
            // and the player is more than 0.25 above the origin), no velocity is applied, so the
            // player cannot lift the prop it is standing on.
            if(curhand.grabTarget.GetColliders().Contains(cConHit.collider) && transform.position.y - 0.25f > forceOrigin.y)
            {
                cconAide = true;
            }

            // A stuck prop is pulled loose instead of moved. This shakes the camera and drains 2
            // grip per second.
            if (curhand.grabTarget.stuck)
            {
                curhand.grabTarget.AddBreakingVelocity(playerToObject / pickupRGB.mass);
                CL_CameraControl.Shake((playerToObject / pickupRGB.mass).magnitude * 0.0007f);
                curhand.gripStrength -= Time.deltaTime * 2;
            }
            else if(!cconAide)
            {
                // Velocity is set directly to offset / mass * 8 plus a downward mass term. A 0.5
                // offset on a 2-mass prop moves it toward the target at 2 while pushing it down at
                // 2.
                pickupRGB.velocity = playerToObject / pickupRGB.mass * 8 + Vector3.down * pickupRGB.mass;

                pickupRGB.AddForceAtPosition(torquePoint, curhand.grabTarget.transform.TransformPoint(curhand.grabTarget.anchorPoint));
            }

            float nullSpeed = 0;
            if (curhand.grabTarget.stuck)
            {
                nullSpeed = curhand.grabTarget.stuckStrength * 0.25f;
            }
            // Heavier props slow looking around: a 2-mass prop gives 1 - 0.5 = 0.5, with 0.1 as
            // the floor.
            camSpeed = Mathf.Clamp(1 - pickupRGB.mass * 0.25f - nullSpeed, 0.1f, 1);

            // While Rotate is held, look input spins the prop instead of the camera.
            if (InputManager.GetButton("Rotate").Pressed)
            {
                pickupRGB.AddTorque((InputManager.GetVector("Look").vector.y * this.transform.right + this.transform.up * -InputManager.GetVector("Look").vector.x) / (pickupRGB.mass * 6), ForceMode.VelocityChange);
                camLocked = true;
            }
            else
            {
                camLocked = false;
            }

            if (InputManager.GetButton(curhand.throwButton).Down)
            {
                pickupRGB.AddForce(camTransform.forward * 150);
                StopInteraction(hand);
                return;
            }

            // The prop is also dropped when it falls 1.8 below the player or its anchor is more
            // than 1.5 times the base reach away.
            if (InputManager.GetButton(key).Up || transform.position.y - 1.8f > forceOrigin.y || Vector3.Distance(this.transform.position, curhand.grabTarget.transform.TransformPoint(curhand.grabTarget.anchorPoint)) > interactDistance * 1.5f)
            {
                DropGrabbedProp(hand);
            }
        }
    }

    /// <summary>
    /// Caps the prop's speed on release at 10 minus its mass, between 1 and 10: 6 for a 4-mass prop
    /// and 1 for 12 or more. Also clears the hand's state and restores camera speed.
    /// </summary>
    void DropGrabbedProp(int hand)
    {
        camSpeed = 1;
        if (hands[hand].grabTarget != null)
        {
            hands[hand].grabTarget.GetRigidbody().velocity = Vector3.ClampMagnitude(hands[hand].grabTarget.GetRigidbody().velocity, Mathf.Clamp(10 - hands[hand].grabTarget.GetRigidbody().mass, 1, 10));
            hands[hand].grabTarget.Drop();
        }

        hands[hand].interactState = InteractType.none;
        hands[hand].grabTarget = null;
        hands[hand].currentInteract = null;
        camLocked = false;
    }

    /// <summary>
    /// Scales incoming damage by buffs, plays type-specific reactions and sounds, and passes the
    /// result to the base entity. The controller is disabled if that kills the player.
    /// </summary>
    public override bool Damage(float amount, string type)
    {
        if (godmode) return false;

        type = type.ToLower();
        lastHitSource = type;

        CL_CameraControl.Shake(0.1f);
        timeSinceLastHit = 0;
        gMan.uiMan.Hurt();

        // Resistance is capped at 90%. 10 damage with 0.5 resist and 0.2 "damageMult" becomes 10 *
        // 0.5 * 1.2 = 6.
        amount *= (1 - Mathf.Clamp(curBuffs.GetBuff("damageResist"), 0, 0.9f));
        amount *= (1 + curBuffs.GetBuff("damageMult"));

        // A "teeth" hit that would be lethal returns true here without reaching the base Damage.
        if (type == "teeth" && health - amount <= 0)
        {
            return true;
        }

        if (type.ToLower() == "bloodbug" || type.ToLower() == "gasbag" || type.ToLower() == "turret" || type == "steam")
        {
            float gripResist = curBuffs.GetBuff("gripResist");
            // These damage types knock the player off holds unless a random roll falls within
            // "gripResist".
            if (UnityEngine.Random.value > gripResist)
            {
                DropHang();
            }
        }

        if (type == "rebarexplosion")
        {
            CL_AchievementManager.SetAchievementValue("ACH_ROCKETJUMP", true);
        }

        if (type == "steam" || type == "heat")
        {
            clipHandler.GetGroup("player").GetSet("hurt-heat").Play(1, audioChannels[1]);
            foreach (Hand hand in hands)
            {
                hand.ShakeHand(0.05f);
            }
        }
        else if (type == "falling")
        {
            clipHandler.GetGroup("player").GetSet("hurt-falling").Play(1, audioChannels[1]);
        }
        else if (type != "poison")
        {
            if (SettingsManager.settings.voice == 1)
            {
                clipHandler.GetGroup("player").GetSet("hurt").Play(1, audioChannels[1]);
            }
            else
            {
                clipHandler.GetGroup("player").GetSet("fem-hurt").Play(1, audioChannels[1]);
            }
        }

        // "nonlethal" plays a sound and returns before any health change.
        if (type.ToLower() == "nonlethal")
        {
            clipHandler.GetGroup("movement").GetSet("fem-land-heavy").Play(1, audioChannels[1]);

            return false;
        }

        if (base.Damage(amount, type) == true)
        {   
            cCon.enabled = false;

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Resets death, velocity, health, grapple, gravity scale and fall tracking, lets go of holds
    /// and clears all locks.
    /// </summary>
    public void Revive()
    {
        dead = false;
        windAudio.Play();
        cCon.enabled = true;
        inventoryCam.gameObject.SetActive(true);

        vel = Vector3.zero;
        health = maxHealth;
        grappled = false;
        gravityMult = 1;
        falling = false;

        DropHang();

        UnLock();
    }

    /// <summary>
    /// Ignored when already dead, while reviving, or in godmode. It records the cause, disables the
    /// controller and inventory camera, grants death achievements, lets go of holds, and tells the
    /// game manager.
    /// </summary>
    public override void Kill(string type = "")
    {
        if (dead == true || gMan.IsReviving() == true) return;

        if (godmode) return;

        dead = true;

        type = type.ToLower();

        Debug.Log("The Player has died.");

        // When a death floor kills within 3 s of a hit, the earlier source is kept, so the
        // achievement credits the real cause.
        if (type == "deathfloor" && timeSinceLastHit < 3)
        {
            Debug.Log(lastHitSource);
        }
        else
        {
            lastHitSource = type;
        }

        windAudio.Stop();
        cCon.enabled = false;
        inventoryCam.gameObject.SetActive(false);
        vel = Vector3.zero;

        KillAchievements(lastHitSource);

        base.Kill();

        DropHang();

        gMan.Die(type);
    }

    private void KillAchievements(string type)
    {
        switch (type)
        {
            case "teeth":
                CL_AchievementManager.SetAchievementValue("ACH_TEETHKILL", true);
                break;
            case "steam":
                CL_AchievementManager.SetAchievementValue("ACH_STEAMDEATH", true);
                break;
            case "fan":
                CL_AchievementManager.SetAchievementValue("ACH_FANKILL", true);
                break;
            case "bloodbug":
                CL_AchievementManager.SetAchievementValue("ACH_BLOODBUGKILL", true);
                break;
            case "crushed":
                CL_AchievementManager.SetAchievementValue("ACH_CRUSHED", true);
                break;
            case "ventthing":
                CL_AchievementManager.SetAchievementValue("ACH_THINGKILL", true);
                break;
            case "barnacle":
                CL_AchievementManager.SetAchievementValue("ACH_BARNACLED", true);
                break;
        }
    }

    public void KillEffects(string type)
    {
        if (type == "falling")
        {
            clipHandler.GetGroup("player").GetSet("death-splatter").Play(1, null);
        }

        clipHandler.GetGroup("player").GetSet("death").Play(1, null);
        dead = true;
    }

    /// <summary>
    /// Returns the cached player, or looks up a GameObject named "ENT_Player" when the cache is
    /// null. Returns null if none is found.
    /// </summary>
    public static ENT_Player GetPlayer()
    {
        if(playerObject == null)
        {
            var foundPlayer = GameObject.Find("ENT_Player");

            if(foundPlayer == null)
            {
                return null;
            }
            else
            {
                playerObject = foundPlayer.GetComponent<ENT_Player>();
            }
        }
        return playerObject;
    }

    /// <summary>
    /// Initializes the Inventory component on first request. If no player can be found, the access
    /// to playerObject.inventory throws.
    /// </summary>
    public static Inventory GetInventory()
    {
        if (playerObject == null)
        {
            GetPlayer();
        }
        

        if (playerObject.inventory == null)
        {
            playerObject.inventory = playerObject.gameObject.GetComponent<Inventory>();
            playerObject.inventory.Initialize(playerObject);
            Debug.Log("Initializing Inventory");
            return playerObject.inventory;
        }
        else
        {
            return playerObject.inventory;
        }
    }

    public Vector3 GetCameraTargetPosition()
    {
        return cameraPosition;
    }

    public Quaternion GetCameraTargetRotation()
    {
        return cameraRotation;
    }

    public float GetCurrentFOV()
    {
        return curFOV;
    }

    /// <summary>
    /// Checks a capsule from the crouched height up to the standing height. CheckCapsule is true
    /// when anything overlaps it, so the method returns true only when that space is clear and the
    /// player is not locked.
    /// </summary>
    bool CanUncrouch()
    {
        Vector3 capsuleBottom = transform.position + cCon.center + Vector3.up * crouchHeight / 2;
        Vector3 capsuleTop = capsuleBottom + Vector3.up * (standingHeight - crouchHeight);
        float capsuleRadius = cCon.radius * 0.9f;

        bool free = Physics.CheckCapsule(capsuleBottom, capsuleTop, capsuleRadius, jumpMask);

        if(gMan.lockPlayer == true)
        {
            return false;
        }

        return !free;
    }

    /// <summary>
    /// Lerps controller height toward the target over crouchTransitionDuration. Center is (height -
    /// standingHeight) / 2, so the capsule bottom stays at -0.75: crouched at 0.75 the center is
    /// -0.375 and the bottom is -0.375 - 0.375. The camera target moves from 0.45 when standing to
    /// -0.3 when crouched.
    /// </summary>
    IEnumerator ChangeHeight(float targetHeight)
    {
        float elapsedTime = 0;
        float currentHeight = cCon.height;

        while (elapsedTime < crouchTransitionDuration)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / crouchTransitionDuration;
            float currentDefaultHeight = Mathf.Lerp(currentHeight, targetHeight, t);
            float adjustedHeight = currentDefaultHeight;
            cCon.height = adjustedHeight;
            cCon.center = Vector3.up * (adjustedHeight - standingHeight) * 0.5f;
            mainCamTarget.localPosition = Vector3.Lerp(mainCamTarget.localPosition, new Vector3(0, 0.45f + (adjustedHeight - standingHeight), 0), t);

            yield return null;
        }
    }

    public void SetGravityMult(float g)
    {
        gravityMult = g;
    }

    /// <summary>
    /// Locks the camera; either the camera lock or a frozen state counts.
    /// </summary>
    public bool IsLocked()
    {
        return camLocked == true || isFrozen() == true;
    }

    /// <summary>
    /// Blocks movement input. Beyond a freeze, the player's own lock, the manager's player lock and
    /// reviving all count.
    /// </summary>
    public bool IsMoveLocked()
    {
        return isFrozen() == true || moveLocked == true || gMan.lockPlayer == true || gMan.IsReviving() == true;
    }

    public bool IsInputLocked()
    {
        return isFrozen() == true || gMan.lockPlayerInput == true;
    }

    /// <summary>
    /// True when paused, in freecam, dead, or the game is paused. Most per-frame work is skipped
    /// while frozen.
    /// </summary>
    public bool isFrozen()
    {
        return paused || gMan.freecam || dead || gMan.isPaused;
    }
    public bool IsInventoryLocked()
    {
        return invLocked;
    }

    /// <summary>
    /// Adds directly to the smoothed FOV, which FixedUpdate then eases back to the target.
    /// </summary>
    public void FOVShock(float s)
    {
        smoothedFOV += s;
    }

    public void LockCamera()
    {
        camLocked = true;
    }

    public void UnlockCamera()
    {
        camLocked = false;
        mouseInteract = true;
        vel = Vector3.zero;
    }

    /// <summary>
    /// Locks camera, movement and inventory together and stops the player.
    /// </summary>
    public void Lock()
    {
        mouseInteract = false;
        camLocked = true;
        moveLocked = true;
        UnityEngine.Cursor.lockState = CursorLockMode.Locked;

        invLocked = true;


        vel = Vector3.zero;
    }

    public void UnLock()
    {
        mouseInteract = true;
        camLocked = false;
        moveLocked = false;
        invLocked = false;
        UnityEngine.Cursor.lockState = CursorLockMode.Locked;
    }

    /// <summary>
    /// Blocks movement only. FreezeRoutine undoes it with UnLock, which also clears camera and
    /// inventory locks.
    /// </summary>
    public void LockMovementInput()
    {
        moveLocked = true;
        Cursor.lockState = CursorLockMode.Locked;
    }

    /// <summary>
    /// Removes vel's part along up, clears the grounded flag, and moves the controller back by one
    /// fixed step of its own velocity.
    /// </summary>
    internal override void ClampVelocityToAxis(Vector3 up)
    {
        vel = Vector3.ProjectOnPlane(vel, up);
        isGrounded = false;
        lastVel = vel;
        cCon.Move(-cCon.velocity * Time.fixedDeltaTime);
    }

    /// <summary>
    /// External forces are divided by 10 before being added, so 0.5 adds 0.05.
    /// </summary>
    public override void AddForce(Vector3 v)
    {
        v /= 10;
        vel += v;
    }

    /// <summary>
    /// Added only while the result stays under maxVel, or when it opposes the current motion. The
    /// result is clamped to maxVel and the controller moves by it at once.
    /// </summary>
    public override void AddForce(Vector3 v, float maxVel)
    {
        v /= 10;
        if ((vel + v).magnitude < maxVel || Vector3.Dot(vel.normalized, v.normalized) < 0)
        {
            Vector3 nVel = vel + v;
            nVel = Vector3.ClampMagnitude(nVel, maxVel);

            vel = nVel;

            cCon.Move(vel * Time.deltaTime);
        }
    }

    /// <summary>
    /// Position is ignored; the player takes the force as a whole.
    /// </summary>
    public override void AddForceAtPosition(Vector3 v, Vector3 p)
    {
        AddForce(v);
    }

    public void AddRotationVelocity(Vector3 v)
    {
        cameraRotationVelocity += v;
    }

    /// <summary>
    /// Marks the player grappled, lets movement input steer the pull slightly, lifts a grounded
    /// player that is pulled upward, doubles upward pulls, and moves the controller by the pull at
    /// once.
    /// </summary>
    public override void TonguePull(Vector3 v)
    {
        base.TonguePull(v);

        grappled = true;

        Vector3 moveVector = new Vector3(InputManager.GetVector("Move").vector.x, InputManager.GetVector("Move").vector.y);

        v += transform.forward * moveVector.y * Time.deltaTime * 0.01f;
        v += transform.right * moveVector.x * Time.deltaTime * 0.01f;

        if (v.y > 0 && cCon.isGrounded)
        {
            vel += Vector3.up * 0.01f;
        }

        if (v.y > 0)
        {
            v.y *= 2;
        }
        vel += v;
        cCon.Move(v);
    }

    public override void Teleport(Vector3 pos)
    {
        ClearGrapple();

        base.Teleport(pos);
        if (softParent != null)
        {
            softParent.Unparent();
        }
    }

    /// <summary>
    /// Releases grapplers, then teleports with the controller disabled if it was enabled.
    /// fallStartHeight is reset so the move does not count as a fall, and velocity is cleared
    /// unless asked to keep it.
    /// </summary>
    public override void Teleport(Vector3 pos, Quaternion rot, bool keepVelocity = false)
    {
        ClearGrapple();
        if (cCon.enabled == true)
        {
            cCon.enabled = false;
            falling = false;
            base.Teleport(pos, rot, false);
            fallStartHeight = pos.y;
            cCon.enabled = true;
        }
        else
        {
            base.Teleport(pos, rot, false);
            fallStartHeight = pos.y;
            falling = false;
        }
        if (keepVelocity == false)
        {
            vel = Vector3.zero;
        }
        if (softParent != null)
        {
            softParent.Unparent();
        }
    }

    /// <summary>
    /// True if either hand has interactState hanging.
    /// </summary>
    public bool IsHanging()
    {
        bool isHanging = false;
        foreach (Hand hand in hands)
        {
            if (hand.interactState == InteractType.hanging)
            {
                isHanging = true;
            }
        }

        return isHanging;
    }

    /// <summary>
    /// Releases each hanging hand as a jump, draining its grip, and raises every hand's grab wait
    /// to at least grabCooldown.
    /// </summary>
    public void DropHang(float grabCooldown = 0.1f)
    {
        foreach (Hand hand2 in hands)
        {
            if (hand2.interactState == InteractType.hanging)
            {
                StopInteraction(hand2.id, "jump");
                hand2.gripStrength -= climbJumpDrain / (curBuffs.GetBuff("addGripStrength") + 1);
            }
            
            if(hand2.grabWait < grabCooldown)
            {
                hand2.grabWait = grabCooldown;
            }
        }
    }

    /// <summary>
    /// From now on, only targets carrying one of these tags can be interacted with, until
    /// StopInteractWhitelist.
    /// </summary>
    public void SetInteractWhitelist(List<string> whitelistTags)
    {
        interactWhitelist = whitelistTags;
        useInteractWhitelist = true;
    }

    public void StopInteractWhitelist()
    {
        useInteractWhitelist = false;
    }

    /// <summary>
    /// Sets the grappled flag whether or not a grappler is given. A given grappler is added or
    /// removed from the list without duplicates.
    /// </summary>
    public void SetGrappled(bool b, AIGameEntity.Grappler grappler = null)
    {
        grappled = b;

        if (grappler != null)
        {
            if (b == true && grapplers.Contains(grappler) == false)
            {
                grapplers.Add(grappler);
            }
            else if (b == false && grapplers.Contains(grappler))
            {
                grapplers.Remove(grappler);
            }
        }
    }

    /// <summary>
    /// Iterates from the end, so an entry removed during its own ReleaseGrapple call does not shift
    /// the entries still to visit.
    /// </summary>
    public void ClearGrapple()
    {
        for(int i = grapplers.Count - 1; i >= 0; i--)
        {
            grapplers[i].ReleaseGrapple();
        }
    }

    public void SetGravity(bool b)
    {
        hasGravity = b;
    }

    public void FreezeInputForTime(float f)
    {
        StartCoroutine(FreezeRoutine(f));
    }

    IEnumerator FreezeRoutine(float f)
    {
        LockMovementInput();
        yield return new WaitForSeconds(f);
        UnLock();
    }

    public void FreezeInputForFrame()
    {
        StartCoroutine(FreezeForFrame());
    }

    /// <summary>
    /// Turns input map 0 off for one frame and back on.
    /// </summary>
    internal static IEnumerator FreezeForFrame()
    {
        InputManager.DeactivateMap(0);
        yield return null;
        InputManager.ActivateMap(0);
    }

    public float GetCurrentFallDistance()
    {
        return curFallDistance;
    }

    /// <summary>
    /// Called during cCon.Move. It stores the contact for 0.1 s, and when moving into a surface
    /// steeper than slopeLimit it removes vel's part into the surface before Movement trims vel.
    /// </summary>
    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        hitNormal = hit.normal;
        hasHit = true;
        cConHit = hit;
        hitTime = 0.1f;

        float slopeAngle = Vector3.Angle(Vector3.up, hitNormal);

        if (Vector3.Dot(vel.normalized, hitNormal) <= 0 && slopeAngle > slopeLimit)
        {
            Vector3 newVel = Vector3.ProjectOnPlane(vel, hitNormal);
            vel = newVel;
            verticalSlide = true;
        }
    }

    /// <summary>
    /// Applies to both hands, or only to hanging ones. Each hand clamps the result to its buffed
    /// cap.
    /// </summary>
    public void AddGripStrength(float amount, bool onlyToGrabbingHands = false)
    {
        foreach (Hand hand in hands)
        {
            if (onlyToGrabbingHands == false || hand.interactState == InteractType.hanging)
            {
                hand.AddGripStrength(amount);
            }
        }
    }

    /// <summary>
    /// Starts from the unbuffed base, so the result never exceeds it. Two hands at 14 with a base
    /// of 10 return 10.
    /// </summary>
    public float GetLowestGripStrength()
    {
        float strength = gripStrengthTimer;
        foreach(Hand hand in hands)
        {
            strength = Mathf.Min(strength, hand.gripStrength);
        }
        return strength;
    }

    public float GetCurrentGripStrengthTimer()
    {
        // A base of 10 with "addStamina" 0.5 and "limitGripStrength" 0.2 gives 15 - 2 = 13.
        return gripStrengthTimer * (1 + curBuffs.GetBuff("addStamina")) - curBuffs.GetBuff("limitGripStrength") * gripStrengthTimer;
    }

    public void Buff(BuffContainer buff)
    {
        curBuffs.AddBuff(buff);
    }

    [Header("Buffs")]
    public PlayerBuff curBuffs;

    /// <summary>
    /// Holds the active buff containers and, after each UpdateBuffs, the sum of every buff id
    /// across them. GetBuff reads those sums.
    /// </summary>
    [Serializable]
    public class PlayerBuff
    {
        public string name;

        public List<BuffContainer> currentBuffs;

        Dictionary<string, BuffContainer.Buff> finalBuffs;

        public void Initialize()
        {
            finalBuffs = new Dictionary<string, BuffContainer.Buff>();
            currentBuffs = new List<BuffContainer>();
        }

        /// <summary>
        /// Rebuilds the sums from scratch each frame. Each container's amounts are scaled by its
        /// multiplier. A container that reports finished still counts this frame and is removed
        /// afterward, with the index stepped back so the next one isn't skipped.
        /// </summary>
        public void UpdateBuffs()
        {
            finalBuffs.Clear();
            for (int i = 0; i < currentBuffs.Count; i++)
            {
                bool finished = currentBuffs[i].Update();
                foreach (BuffContainer.Buff buffs in currentBuffs[i].buffs)
                {
                    if (!finalBuffs.ContainsKey(buffs.id))
                    {
                        BuffContainer.Buff Buff = new BuffContainer.Buff();
                        Buff.id = buffs.id;
                        Buff.amount = 0;
                        finalBuffs.Add(buffs.id, Buff);
                    }
                    finalBuffs[buffs.id].amount += buffs.amount * currentBuffs[i].GetMultiplier();
                    DebugMenu.UpdateDebugText("buff" + buffs.id, "BUFF: " + buffs.id + " " + finalBuffs[buffs.id].amount);
                }
                if (finished == true)
                {
                    currentBuffs.Remove(currentBuffs[i]);
                    i--;
                }
            }
        }

        public List<BuffContainer> GetBuffContainers(string id)
        {
            var containers = new List<BuffContainer>();
            foreach (BuffContainer b in currentBuffs)
            {
                if (b.id == id)
                {
                    containers.Add(b);
                }
            }

            return containers;
        }

        /// <summary>
        /// Returns the first container with this id, or null.
        /// </summary>
        public BuffContainer GetBuffContainer(string id)
        {
            foreach(BuffContainer b in currentBuffs)
            {
                if(b.id == id)
                {
                    return b;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes every container with this id, scanning from the end, and clears their debug
        /// lines.
        /// </summary>
        public void RemoveBuffContainer(string id)
        {
            bool found = false;
            for (int i = currentBuffs.Count - 1; i >= 0; i--)
            {
                if(currentBuffs[i].id == id)
                {
                    Debug.Log("Removing Buff: " + id);
                    found = true;
                    foreach (BuffContainer.Buff buffs in currentBuffs[i].buffs)
                    {
                        DebugMenu.DeleteDebugText("buff" + buffs.id);
                    }
                    currentBuffs.RemoveAt(i);
                }
            }
            if (!found)
            {
                Debug.Log("Attempted to find buff: " + id + ",  Buff not found.");
            }
        }

        public void RemoveBuffContainer(BuffContainer b)
        {
            if (currentBuffs.Contains(b))
            {
                foreach (BuffContainer.Buff buffs in b.buffs)
                {
                    DebugMenu.DeleteDebugText("buff" + buffs.id);
                }

                currentBuffs.Remove(b);
            }
        }

        public bool HasBuffContainer(string id)
        {
            foreach (BuffContainer b in currentBuffs)
            {
                if (b.id == id)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 0 before Initialize and for ids no container supplies, so unknown buffs are
        /// neutral in additive formulas.
        /// </summary>
        public float GetBuff(string id)
        {
            if (finalBuffs == null) return 0;
            if (!finalBuffs.ContainsKey(id)) return 0;
            return finalBuffs[id].amount;
        }

        /// <summary>
        /// A "food" buff adds its maxAmount to both hands' grip at once. The container's other
        /// buffs count from the next UpdateBuffs.
        /// </summary>
        public void AddBuff(BuffContainer buffContainer)
        {
            currentBuffs.Add(buffContainer);

            foreach (BuffContainer.Buff buff in buffContainer.buffs)
            {
                if (buff.id == "food")
                {
                    ENT_Player.playerObject.AddGripStrength(buff.maxAmount);
                }
                else if (!finalBuffs.ContainsKey(buff.id))
                {
                    BuffContainer.Buff newBuff = new BuffContainer.Buff();
                    newBuff.id = buff.id;
                    newBuff.amount = 0;
                }
            }
        }
    }

    void ApplyBuffEffects()
    {
        gMan.uiMan.SetVignette("roids", curBuffs.GetBuff("roided"));
        gMan.uiMan.SetVignette("goop", curBuffs.GetBuff("gooped"));
        gMan.uiMan.SetVignette("pills", curBuffs.GetBuff("pilled"));
        gMan.uiMan.SetVignette("freezing", curBuffs.GetBuff("freezing"));
        gMan.uiMan.SetVignette("warming", curBuffs.GetBuff("warming"));
    }

    public List<Perk> perks;
    public UI_Perk_Icon perkIconAsset;
    public Transform perkIconHolder;

    /// <summary>
    /// A perk already owned gains one stack and the stackAmount argument is not used. A new perk is
    /// copied, initialized, given its stack count and shown as an icon.
    /// </summary>
    public void AddPerk(Perk perk, int stackAmount = 1)
    {
        foreach (Perk p in perks)
        {
            if (perk.id == p.id)
            {
                p.AddStack(1);
                return;
            }
        }
        var newPerk = Instantiate(perk);
        perks.Add(newPerk);
        newPerk.Initialize(this);
        newPerk.stackAmount = stackAmount;
        Instantiate(perkIconAsset, perkIconHolder).SetPerk(newPerk);
    }

    /// <summary>
    /// Iterates from the end, so perks removed from the list during RemoveFromPlayer do not shift
    /// the ones still to visit.
    /// </summary>
    public void RemoveAllPerks()
    {
        if (perks == null || perks.Count == 0)
            return;
        for (int i = perks.Count - 1; i >= 0; i--)
        {
            perks[i].RemoveFromPlayer();
        }
    }

    /// <summary>
    /// Removes one stack when more than one remains and removeAll is false. Otherwise it clears the
    /// perk's effects and removes it.
    /// </summary>
    public void RemovePerk(Perk perk, bool removeAll = true)
    {
        if (perks.Contains(perk) && removeAll == false && perk.stackAmount > 1)
        {
            perk.RemoveStack(1);
        }
        else
        {
            perk.ClearPerkEffects();
            perks.Remove(perk);
        }
    }

    public bool HasPerk(string perkID)
    {
        foreach (Perk perk in perks)
        {
            if (perk.id == perkID)
            {
                return true;
            }
        }
        return false;
    }

    public Perk GetPerk(string perkID)
    {
        foreach (Perk perk in perks)
        {
            if (perk.id == perkID)
            {
                return perk;
            }
        }
        return null;
    }

    string lastHitSource = "";

    public string GetLastHitSource()
    {
        return lastHitSource;
    }

    /// <summary>
    /// Gives the steepest uphill direction on a surface with this normal. A 45° normal (0, 0.707,
    /// 0.707) gives (0, 0.707, -0.707), and a flat normal gives zero.
    /// </summary>
    public static Vector3 MostYFacingPerpendicular(Vector3 inputVector)
    {
        // Ensure the vector is normalized
        inputVector.Normalize();

        // Project the up vector (0, 1, 0) onto the plane defined by the input vector
        Vector3 result = Vector3.ProjectOnPlane(Vector3.up, inputVector);

        // Normalize the result to get a unit vector
        result.Normalize();

        return result;
    }

    /// <summary>
    /// Steps occur while moving at more than half input within 0.2 s of ground. The timer drains by
    /// at least 1.2 per second, so an interval of 1 at speed 1.5 gives a step about every 0.67 s.
    /// </summary>
    void FootstepAudio(Vector3 moveAxis, float curSpeed)
    {
        if(moveAxis.magnitude > 0.5f && timeSinceGrounded < 0.2f)
        {
            footstepTime -= Mathf.Max(curSpeed, 1.2f) * Time.deltaTime;
            if(footstepTime <= 0)
            {
                int i = UnityEngine.Random.Range(0, curFootstep.audio.Count);

                // Re-rolls until the clip differs from the last one whenever there is more than
                // one clip.
                while(i == lastFootstep && curFootstep.audio.Count > 1)
                {
                    i = UnityEngine.Random.Range(0, curFootstep.audio.Count);
                }

                lastFootstep = i;
                AudioManager.PlaySound(curFootstep.audio[i], transform.position, curFootstep.volume, UnityEngine.Random.Range(curFootstep.minPitch, curFootstep.maxPitch));

                if(crouching)
                {
                    footstepTime = footstepCrouchSpeed;
                }
                else if(sprinting)
                {
                    footstepTime = footstepSprintSpeed;
                }
                else
                {
                    footstepTime = footstepSpeed;
                }
            }
        }
    }

    /// <summary>
    /// While poisoned, every 5 + "poisonTimer" seconds it applies poison damage and grip loss, may
    /// force the hands off holds, and coughs. The first tick happens at once when the timer is
    /// already spent.
    /// </summary>
    void PoisonCheck()
    {
        float poisonAmount = curBuffs.GetBuff("poisoned");

        if(poisonAmount > 0)
        {
            float time = 5 + curBuffs.GetBuff("poisonTimer");

            float damage = curBuffs.GetBuff("poisonDamage");
            float stamina = curBuffs.GetBuff("poisonStaminaDamage");
            bool drop = curBuffs.GetBuff("poisonDropHands") > UnityEngine.Random.value;

            poisonedHurtTime -= Time.deltaTime;
            if(poisonedHurtTime <= 0)
            {
                poisonedHurtTime = time;

                if(damage > 0)
                {
                    Damage(damage, "poison");
                }

                if(stamina > 0)
                {
                    AddGripStrength(-stamina);
                }

                if(drop)
                {
                    if(IsHanging())
                    {
                        camRoot.ShakeCamera(0.08f);
                    }
                    DropHang();
                }

                camRoot.ShakeCamera(0.05f);

                if (SettingsManager.settings.voice == 1)
                {
                    clipHandler.GetGroup("player").GetSet("cough").Play(1, audioChannels[1]);
                }
                else
                {
                    clipHandler.GetGroup("player").GetSet("fem-cough").Play(1, audioChannels[1]);
                }
            }
        }
    }

    /// <summary>
    /// Casts down from the player and returns the footstep entry whose material matches the
    /// ObjectMaterial on a MeshCollider hit. Any other case returns footsteps[0]. The hit is kept
    /// for landing effects.
    /// </summary>
    Footsteps GetFootstepMaterial()
    {
        Footsteps footstep = footsteps[0];

        if(Physics.SphereCast(transform.position, cCon.radius * 0.8f, -transform.up, out var stepHit, cCon.height + 0.5f, stepMask))
        {
            MeshCollider collider = stepHit.collider as MeshCollider;
            curFootstepRaycast = stepHit;
            if (collider != null)
            {
                ObjectMaterial material = collider.GetComponent<ObjectMaterial>();

                if(material == null)
                {
                    return footsteps[0];
                }
                else
                {
                    for (int i = 0; i < footsteps.Count; i++)
                    {
                        if (footsteps[i].material == material.GetMaterialType())
                        {
                            return footsteps[i];
                        }
                    }
                }
            }
        }

        return footstep;
    }

    #region Player Commands
    void CreateCommands()
    {
        CommandConsole.AddCommand("noclip", Noclip, true);
        CommandConsole.AddCommand("kill", KillCommand, false);
        CommandConsole.AddCommand("addforcetoplayer", AddForceCommand, true);
        CommandConsole.AddCommand("infiniteStamina", InfiniteStaminaCommand, true);
        CommandConsole.AddCommand("addperk", AddPerk, true);
        CommandConsole.AddCommand("listperks", ListPerks, true);
        CommandConsole.AddCommand("godmode", GodMode, true);
        CommandConsole.AddCommand("hands-mobile", SetHandsToMobilePosition, false);
    }


    public void ListPerks(string[] args)
    {
        foreach(Perk perk in CL_AssetManager.GetFullCombinedAssetDatabase().perkAssets)
        {
            CommandConsole.Log("Perk: " + perk.id.ToLower(), false);
        }
    }

    /// <summary>
    /// Looks up the perk asset by the id in args[0] and adds one stack.
    /// </summary>
    public void AddPerk(string[] args)
    {
        AddPerk(CL_AssetManager.GetPerkAsset(args[0]), 1);
    }

    public void KillCommand(string[] args)
    {
        Kill();
    }

    /// <summary>
    /// Goes through AddForce, so the typed values are divided by 10.
    /// </summary>
    public void AddForceCommand(string[] args)
    {
        AddForce(new Vector3(float.Parse(args[0]), float.Parse(args[1]), float.Parse(args[2])));
    }

    /// <summary>
    /// No argument toggles. Otherwise the text must parse as a boolean, or the command only logs
    /// the error.
    /// </summary>
    public void InfiniteStaminaCommand(string[] args)
    {
        if (args.Length == 0)
        {
            infiniteStamina = infiniteStamina ? false : true;
        }
        else
        {
            if (Boolean.TryParse(args[0], out bool b))
            {
                infiniteStamina = Convert.ToBoolean(args[0]);

            }
            else
            {
                CommandConsole.Log("Unable to parse " + args[0] + " arg needs to be a boolean (true/false/0/1).");
                return;
            }
        }
        CommandConsole.Log("Infinite Stamina set to " + infiniteStamina.ToString());
    }

    public void Noclip(string[] args)
    {
        if (args.Length == 0)
        {
            noclip = noclip ? false : true;
        }
        else
        {
            if (Boolean.TryParse(args[0], out bool b))
            {
                noclip = Convert.ToBoolean(args[0]);

            }
            else
            {
                CommandConsole.Log("Unable to parse " + args[0] + " arg needs to be a boolean (true/false/0/1).");
                return;
            }
        }

        CommandConsole.Log("Noclip set to " + noclip.ToString());
    }

    public void SetGodMode(bool b)
    {
        godmode = b;
    }

    /// <summary>
    /// No argument toggles. An argument goes straight to Convert.ToBoolean, which throws a
    /// FormatException for text that is not true or false.
    /// </summary>
    public void GodMode(string[] args)
    {
        if (args.Length == 0)
        {
            godmode = godmode ? false : true;

            CommandConsole.Log("Godmode set to " + godmode.ToString());
        }
        else
        {
            godmode = Convert.ToBoolean(args[0]);

            CommandConsole.Log("Godmode set to " + godmode.ToString());
        }
    }

    /// <summary>
    /// Moves hand 0 and its item root 0.12 to the right and hand 1 to the left. The item roots
    /// shift again on each call.
    /// </summary>
    internal void SetHandsToMobilePosition(string[] args)
    {
        float mult = 0.12f;
        hands[0].SetHandOffset(Vector3.right * mult);
        hands[1].SetHandOffset(Vector3.right * -mult);

        inventory.itemHands[0].handInventoryRoot.transform.localPosition += Vector3.right * mult;
        inventory.itemHands[1].handInventoryRoot.transform.localPosition += Vector3.right * -mult;
    }
    #endregion

    public SoftParent GetSoftParent()
    {
        return softParent;
    }

    /// <summary>
    /// Each height threshold reached sets its achievement, but only in game modes that allow height
    /// achievements.
    /// </summary>
    void AchievementCheck()
    {
        if (CL_GameManager.gamemode.allowHeightAchievements)
        {
            if (CL_GameManager.gMan.GetPlayerCorrectedHeight() > 250)
            {
                CL_AchievementManager.SetAchievementValue("ACH_250_METERS", true);
            }

            if (CL_GameManager.gMan.GetPlayerCorrectedHeight() > 500)
            {
                CL_AchievementManager.SetAchievementValue("ACH_500_METERS", true);
            }

            if (CL_GameManager.gMan.GetPlayerCorrectedHeight() > 1000)
            {
                CL_AchievementManager.SetAchievementValue("ACH_1000_METERS", true);
            }

            if (CL_GameManager.gMan.GetPlayerCorrectedHeight() > 2000)
            {
                CL_AchievementManager.SetAchievementValue("ACH_2000_METERS", true);
            }

            if (CL_GameManager.gMan.GetPlayerCorrectedHeight() > 5000)
            {
                CL_AchievementManager.SetAchievementValue("ACH_5000_METERS", true);
            }

            if (CL_GameManager.gMan.GetPlayerCorrectedHeight() > 10000)
            {
                CL_AchievementManager.SetAchievementValue("ACH_10000_METERS", true);
            }
        }
    }

    /// <summary>
    /// Lets go with a 5 s grab block, destroys items in both hands and hides both hand cursors.
    /// </summary>
    internal void DropEverything()
    {
        DropHang(5f);
        hands[0].DestroyItem();
        hands[1].DestroyItem();
        hands[0].uiInteract.gameObject.SetActive(false);
        hands[1].uiInteract.gameObject.SetActive(false);
    }

    /// <summary>
    /// Lets go with a 0.5 s grab block and hides both hand cursors.
    /// </summary>
    internal void LetGo()
    {
        DropHang(0.5f);
        hands[0].uiInteract.gameObject.SetActive(false);
        hands[1].uiInteract.gameObject.SetActive(false);
    }

    /// <summary>
    /// Moves both hand items to the inventory centre, with true passed as the third drop argument.
    /// </summary>
    internal void StashItemsInHand()
    {
        inventory.DropItemFromHand(inventory.inventoryCenterLocator.position, 0, true);
        inventory.DropItemFromHand(inventory.inventoryCenterLocator.position, 1, true);
    }

    bool IsSprintHeld()
    {
        // Sprint acts as an XOR of the button and the always-sprint setting: with always-sprint
        // on, holding the button walks. It also needs more than 0.8 stick input and no crouch.
        if (
            ((InputManager.GetButton("Sprint").Pressed && !SettingsManager.settings.alwaysSprint) ||
            (SettingsManager.settings.alwaysSprint && !InputManager.GetButton("Sprint").Pressed)) &&
            inputAxis.magnitude > 0.8f
            )
        {
            return crouching == false;
        }
        return false;
    }

    /// <summary>
    /// Puts the player in the crouched state and sets the controller height directly. This skips
    /// ChangeHeight, so the center and camera target keep their current values.
    /// </summary>
    internal void SetCrouched(bool v)
    {
        this.crouching = true;
        this.cCon.height = crouchHeight;
    }

    /// <summary>
    /// Shifts each hand's remembered hold point with the entity, so the next FixedUpdate sees no
    /// false hold motion.
    /// </summary>
    public override void OffsetEntity(float amount)
    {
        base.OffsetEntity(amount);
        foreach(Hand hand in hands)
        {
            hand.OffsetLastHoldPosition(Vector3.up * amount);
        }
    }
}
