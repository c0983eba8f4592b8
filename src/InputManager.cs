/*
 * Wraps the PlayerInput component: at Awake every action in every map becomes a named button or
 * vector record, and Update refreshes their pressed, down, up and value state each frame before
 * setting cursor visibility. Other code reads those records through static lookups by action name,
 * so they depend on instance being set. It also builds per-scheme display strings for bindings,
 * turning matching names into TextMeshPro sprite tags through buttonInputSprites and caching them
 * by scheme plus action name. Gamepad look input is shaped and smoothed through animation curves.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance only; every static getter dereferences it.
    /// </summary>
    public static InputManager instance;

    private List<ButtonInput> buttonInputs;
    private Dictionary<string, ButtonInput> buttons;
    private List<VectorInput> vectorInputs;
    private Dictionary<string, VectorInput> vectors;
    /// <summary>
    /// These names serve both as binding group masks and as key prefixes in
    /// actionDisplayStringDict.
    /// </summary>
    public static List<string> controlSchemes = new List<string>() { "KeyboardMouse", "Gamepad" };
    public Vector2 MoveInput { get; private set; }
    public AnimationCurve gamepadLookCurve;
    public AnimationCurve gamepadLookAccelerationCurve;
    /// <summary>
    /// Last smoothed gamepad look value, kept between calls so GetLookVector can ease toward new
    /// input.
    /// </summary>
    private static Vector2 lastGamepadLook;

    public float gamepadSpeedAdjust = 0.8f; //so far a good balance with the bloom effect
    public float gamepadLookAcceleration = 1f;

    private static UnityEngine.InputSystem.Gyroscope gyroscope;

    private PlayerInput playerInput;
    


    public class ButtonInput
    {
        public string name;
        public bool Pressed { get; set; }
        public bool Down { get; set; }
        public bool Up { get; set; }
        public InputAction action;
    }

    public class VectorInput
    {
        public string name;
        public Vector2 vector;
        public float axis;
        public bool Pressed { get; set; }
        public bool Down { get; set; }
        public bool Up { get; set; }
        public InputAction action;
    }


    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        // Runs for every instance, including ones that did not become instance.
        SetupActions();

    }
    private void Start()
    {
        if (UnityEngine.InputSystem.Gyroscope.current != null){
            if (UnityEngine.InputSystem.Gyroscope.current.enabled == false)
            {
                Debug.Log("Attempting to Enable Gyro");
                InputSystem.EnableDevice(UnityEngine.InputSystem.Gyroscope.current);
            }
        }
    }
    void OnEnable()
    {
    }
    void OnDisable()
    {
    }
    void Update()
    {
        UpdateInputs();
        UpdateCursorVisibility();
    }
    /// <summary>
    /// Needs a PlayerInput on the same object. Button actions, and pass-through actions expecting a
    /// Button, become ButtonInputs; Value actions, and pass-through actions expecting a Vector2,
    /// become VectorInputs; anything else is ignored. Names key the dictionaries, so an action name
    /// repeated across maps makes Add throw.
    /// </summary>
    public void SetupActions()
    {
        playerInput = GetComponent<PlayerInput>();
        buttonInputs = new List<ButtonInput>();
        buttons = new Dictionary<string, ButtonInput>();
        vectorInputs = new List<VectorInput>();
        vectors = new Dictionary<string, VectorInput>();
        foreach (var map in playerInput.actions.actionMaps)
        {
            foreach (var action in map.actions)
            {
                if (action.type == InputActionType.Button || (action.type == InputActionType.PassThrough && action.expectedControlType == "Button"))
                {
                    ButtonInput button = new ButtonInput();
                    button.name = action.name;
                    button.action = action;
                    buttonInputs.Add(button);
                    buttons.Add(button.name, button);
                }
                else if (action.type == InputActionType.Value || (action.type == InputActionType.PassThrough && action.expectedControlType == "Vector2"))
                {
                    VectorInput axis = new VectorInput();
                    axis.name = action.name;
                    axis.action = action;
                    vectorInputs.Add(axis);
                    vectors.Add(axis.name, axis);
                }
            }
        }

    }

    /// <summary>
    /// Updates every frame to track whether inputs are being pressed down or released.
    /// </summary>
    public void UpdateInputs()
    {
        // Guards calls made before SetupActions has built the lists.
        if(buttonInputs == null)
        {
            return;
        }
        foreach( ButtonInput button in buttonInputs)
        {
            button.Pressed = button.action.IsPressed();
            // Down and Up hold only for the frame this runs in, so readers see them for one frame.
            button.Down = button.action.WasPressedThisFrame();
            button.Up = button.action.WasReleasedThisFrame();
        }
        foreach (VectorInput axis in vectorInputs)
        {
            // Every vector record reads its value as a Vector2.
            axis.vector = axis.action.ReadValue<Vector2>();
            axis.Pressed = axis.action.IsPressed();
            axis.Down = axis.action.WasPressedThisFrame();
            axis.Up = axis.action.WasReleasedThisFrame();
        }

    }

    /// <summary>
    /// Finds and returns an input in the action map by the matching name. Use the name of the action not the binding. If there is no action by that name in the map, it returns an unpressed placeholder input.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static ButtonInput GetButton(string name)
    {
        // The placeholder is a new object each call, so anything written to it is lost.
        if (instance.buttons.ContainsKey(name))
        {
            return instance.buttons[name];
        }
        else
        {
            Debug.LogWarning("Warning: No button " + name + " found in list. Suppling Fake");
            return new ButtonInput { Down = false, Up = false, Pressed = false, action = null};
        }
    }

    /// <summary>
    /// Finds and returns an input in the action map by the matching name. Use the name of the action not the binding. If there is no action by that name in the map, it returns null.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static VectorInput GetVector(string name)
    {
        // Callers that read .vector straight off the result, as DebugCameraController does, need
        // the action to exist.
        if (instance.vectors.ContainsKey(name))
        {
            return instance.vectors[name];
        }
        else
        {
            Debug.LogError("Missing Vector Input: " + name);
            return null;
        }
    }

    public static PlayerInput GetPlayerInput()
    {
        return instance.playerInput;
    }




    public static Dictionary<string, string> actionDisplayStringDict;
    public static void RefreshActionStringDict()
    {
        // Keys join scheme and action name with nothing between, so 'Gamepad' and 'Jump' give
        // 'GamepadJump'; Add throws on a repeated key.
        actionDisplayStringDict = new Dictionary<string, string>();
        foreach(InputAction action in GetPlayerInput().user.actions)
        {
            foreach(string s in controlSchemes)
            {
                actionDisplayStringDict.Add(s + action.name, GetBindingDisplayStringOrCompositeName(s, action));
            }
        }
    }

    public static string QuickGetBindingDisplayString(string scheme, InputAction action)
    {
        // Built once on first use and not rebuilt here, so later binding changes show only after
        // an explicit RefreshActionStringDict.
        if(actionDisplayStringDict == null)
        {
            RefreshActionStringDict();
        }

        if(actionDisplayStringDict.ContainsKey(scheme + action.name))
        {
            return actionDisplayStringDict[scheme + action.name];
        } else
        {
            // An unknown scheme or action yields an empty string.
            return "";
        }
    }

    /// <summary>
    /// Gets the BindingDisplayStyle of the provided inputAction and the given controlScheme.
    /// </summary>
    /// <param name="scheme"></param>
    /// <param name="action"></param>
    /// <returns></returns>
    public static string GetBindingDisplayStringOrCompositeName(string scheme, InputAction action)
    {
        // Walks bindings in order and returns the first usable one: a plain binding in the
        // scheme's group, or a composite whose first part is in that group.
        int bindingCount = action.bindings.Count;
        for(int i = 0; i < bindingCount; i++)
        {
            InputBinding inputBinding = action.bindings[i];
            // A plain binding's display string goes through the sprite table, so a mapped key
            // becomes an inline sprite and anything else stays as text.
            if (InputBinding.MaskByGroup(scheme).Matches(inputBinding) && inputBinding.isComposite == false && inputBinding.isPartOfComposite == false)
            {
                string text = action.GetBindingDisplayString(i, default(InputBinding.DisplayStringOptions));
                if (!string.IsNullOrEmpty(text))
                {
                    return instance.GetTMPSpriteForButton(text, scheme);
                }
            }

            // For a composite head at i, its first part at i+1 decides the group; the whole
            // composite's long-name string is returned without sprite lookup.
            if(i + 1 < bindingCount && inputBinding.isComposite)
            {
                InputBinding compositeBinding = action.bindings[i + 1];
                if(InputBinding.MaskByGroup(scheme).Matches(compositeBinding))
                {
                    string compositeText = action.GetBindingDisplayString(i, InputBinding.DisplayStringOptions.DontUseShortDisplayNames);
                    if(string.IsNullOrEmpty(compositeText) == false )
                    {
                        return compositeText;
                    }
                }
            }
        }
        // Fallback when nothing matches the scheme: the action name in brackets.
        return "[" + action.name + "]";
    }

    public static void SetControlScheme(string schemeName)
    {
        if(instance == null)
        {
            return;
        }
        instance.playerInput.user.ActivateControlScheme(schemeName);
    }
    public static void SetAutoSwitchControlSchemes(bool b)
    {
        if (instance == null)
        {
            return;
        }
        // Inverted because the PlayerInput flag expresses never switching.
        instance.playerInput.neverAutoSwitchControlSchemes = !b;
    }

    /// <summary>
    /// Returns the shared static list, so changes made by callers alter the schemes used everywhere
    /// here.
    /// </summary>
    public static List<string> GetControlSchemes()
    {
        return controlSchemes;
    }

    public static AnimationCurve GetGamepadLookCurve()
    {
        return instance.gamepadLookCurve;
    }

    [Serializable]
    public class SpriteIcon
    {
        public string controlScheme;
        public string bindingDisplayName;
        public string assetID;
        public string spriteid;
    }

    public List<SpriteIcon> buttonInputSprites;

    /// <summary>
    /// Mouse look is returned raw; only the Gamepad scheme is shaped and smoothed.
    /// </summary>
    public static Vector2 GetLookVector()
    {
        Vector2 inputVector = GetVector("Look").vector;

        if (instance.playerInput.currentControlScheme == "Gamepad") { //gamepad look multiplier. Needs to be significantly more than mouse in order to allow micromovements.
            // Direction is kept while the stick magnitude is remapped through the look curve, then
            // scaled by deltaTime and 150.
            inputVector = inputVector.normalized * GetGamepadLookCurve().Evaluate(inputVector.magnitude) * Time.deltaTime * 150;
            inputVector *= instance.gamepadSpeedAdjust;
            // The factor is (1 - curve(setting) + 0.01) * 5: a curve value of 1 gives 0.05 for
            // very slow easing, and 0 gives 5.05.
            float acceleration = (1 - instance.gamepadLookAccelerationCurve.Evaluate(SettingsManager.settings.controllerAcceleration) + 0.01f) * 5;
            // Eases from the previous value with t = deltaTime * gamepadLookAcceleration *
            // acceleration; at 60 fps with acceleration 5.05 and the default multiplier of 1, t is
            // about 0.084, so each frame covers roughly 8% of the gap.
            inputVector = Vector2.Lerp(lastGamepadLook, inputVector, Time.deltaTime * (instance.gamepadLookAcceleration * acceleration));
            lastGamepadLook = inputVector;
        }
        return inputVector;
    }

    public string GetTMPSpriteForButton(string buttonID, string scheme)
    {
        // The first entry matching both display name and scheme wins; with no match the display
        // text is returned unchanged.
        foreach(SpriteIcon spriteIcon in buttonInputSprites)
        {
            if(spriteIcon.bindingDisplayName == buttonID && spriteIcon.controlScheme == scheme)
            {
                // Builds a TextMeshPro sprite tag naming the sprite asset and the sprite within
                // it.
                return "<sprite=\"" + spriteIcon.assetID + "\" name=\"" + spriteIcon.spriteid + "\">";
            }
        }
        return buttonID;
    }

    public static bool IsGamepad()
    {
        return instance.playerInput.currentControlScheme == "Gamepad";
    }

    /// <summary>
    /// The index follows the order of maps in the actions asset.
    /// </summary>
    internal static void ActivateMap(int v)
    {
        instance.playerInput.actions.actionMaps[v].Enable();
    }
    internal static void DeactivateMap(int v)
    {
        instance.playerInput.actions.actionMaps[v].Disable();
    }


    internal static void UpdateCursorVisibility()
    {
        // The cursor shows only when the game asks for it or the console is open, and never while
        // the Gamepad scheme is active.
        if (CL_GameManager.showCursor || CommandConsole.IsConsoleVisible())
        {
            if(IsGamepad())
            {
                Cursor.visible = false;
                return;
            }
            Cursor.visible = true;
        }
        else
        {
            Cursor.visible = false;
        }
    }

    public static UnityEngine.InputSystem.Gyroscope GetGyroscope()
    {
        // Caches the first non-null current gyroscope, enabling it if disabled; while no gyroscope
        // exists the cache stays null and each call checks again.
        if (gyroscope == null)
        {
            Debug.Log("Are we even fucking getting here " + UnityEngine.InputSystem.Gyroscope.current);
            Debug.Log("Are we even fucking getting here aaaa " + UnityEngine.Input.gyro);
            if (UnityEngine.InputSystem.Gyroscope.current != null)
            {
                if (UnityEngine.InputSystem.Gyroscope.current.enabled == false)
                {
                    Debug.Log("Are we even fucking getting here 2");
                    InputSystem.EnableDevice(UnityEngine.InputSystem.Gyroscope.current);
                }
            }
            
            gyroscope = UnityEngine.InputSystem.Gyroscope.current;
        }
        return gyroscope;
    }
}
