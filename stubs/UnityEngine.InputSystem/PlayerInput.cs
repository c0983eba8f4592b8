// Stand-in for Unity Input System's PlayerInput, InputUser, InputDevice, Gyroscope and InputSystem (the Unity libraries can't be had here).
using UnityEngine.InputSystem.Users;

namespace UnityEngine.InputSystem
{
    // Enabling activates defaultControlScheme and enables defaultActionMap (all maps when unset).
    public partial class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
        public string defaultControlScheme;
        public string defaultActionMap;
        public bool neverAutoSwitchControlSchemes;

        public string currentControlScheme { get; internal set; }
        public InputUser user => new InputUser(this);

        void OnEnable()
        {
            if (actions == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(currentControlScheme) && !string.IsNullOrEmpty(defaultControlScheme))
            {
                currentControlScheme = defaultControlScheme;
            }
            InputActionMap map = string.IsNullOrEmpty(defaultActionMap) ? null : actions.FindActionMap(defaultActionMap);
            if (map != null)
            {
                map.Enable();
            }
            else
            {
                actions.Enable();
            }
        }

        void OnDisable()
        {
            if (actions != null)
            {
                actions.Disable();
            }
        }
    }

    public partial class InputDevice
    {
        public bool enabled { get; internal set; }
    }

    // No gyroscope is attached here, so current stays null.
    public partial class Gyroscope : InputDevice
    {
        public static Gyroscope current { get; internal set; }
    }

    public static partial class InputSystem
    {
        public static void EnableDevice(InputDevice device) => device.enabled = true;
    }
}

namespace UnityEngine.InputSystem.Users
{
    public partial struct InputUser
    {
        readonly PlayerInput owner;

        internal InputUser(PlayerInput owner)
        {
            this.owner = owner;
        }

        public InputActionAsset actions => owner.actions;

        /// <summary>
        /// Only records the scheme name; Unity's InputUser.ActivateControlScheme also applies the
        /// scheme's binding mask to the user's actions and returns a change-syntax object, where
        /// this returns nothing.
        /// </summary>
        public void ActivateControlScheme(string schemeName) => owner.currentControlScheme = schemeName;
    }
}
