// Stand-in for Unity's legacy UnityEngine.Input, Cursor and Gyroscope (the Unity engine can't be had here).
using System.Collections.Generic;

namespace UnityEngine
{
    // One pressable source (key, button, axis or action): the host sets it, and the frame start
    // makes it visible, with down/up edges that last exactly that one frame.
    internal sealed class StubInputButton
    {
        static readonly List<StubInputButton> live = new List<StubInputButton>();
        bool target, pendDown, pendUp, listed;
        Vector2 next;
        internal bool held, down, up;
        internal Vector2 value;

        // Idempotent: (re)subscribes to the frame start and to StubHost.Reset.
        internal static void Hook()
        {
            StubHost.FrameStart -= RollAll;
            StubHost.FrameStart += RollAll;
            StubHost.Resetting -= Input.StubReset;
            StubHost.Resetting += Input.StubReset;
        }

        internal void Set(bool on, Vector2 v)
        {
            Hook();
            if (!listed)
            {
                live.Add(this);
                listed = true;
            }
            pendDown |= on && !target;
            pendUp |= !on && target;
            target = on;
            next = v;
        }

        static void RollAll()
        {
            foreach (StubInputButton b in live)
            {
                b.down = b.pendDown;
                b.up = b.pendUp;
                b.held = b.target;
                b.value = b.next;
                b.pendDown = b.pendUp = false;
            }
        }

        internal static void ResetAll()
        {
            foreach (StubInputButton b in live)
            {
                b.target = b.pendDown = b.pendUp = b.held = b.down = b.up = b.listed = false;
                b.next = b.value = Vector2.zero;
            }
            live.Clear();
        }
    }

    public static partial class Input
    {
        static readonly Dictionary<KeyCode, StubInputButton> keys = new Dictionary<KeyCode, StubInputButton>();
        static readonly Dictionary<string, StubInputButton> named = new Dictionary<string, StubInputButton>();
        static readonly Gyroscope gyroscope = new Gyroscope();

        public static Vector3 mousePosition { get; private set; }
        public static Gyroscope gyro => gyroscope;

        public static bool anyKeyDown
        {
            get
            {
                foreach (StubInputButton b in keys.Values)
                {
                    if (b.down)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        static StubInputButton Get<TKey>(Dictionary<TKey, StubInputButton> d, TKey k, bool make)
        {
            if (!d.TryGetValue(k, out StubInputButton b) && make)
            {
                d[k] = b = new StubInputButton();
            }
            return b;
        }

        public static bool GetKey(KeyCode key) => Get(keys, key, false)?.held == true;
        public static bool GetKeyDown(KeyCode key) => Get(keys, key, false)?.down == true;
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetButtonDown(string buttonName) => Get(named, buttonName, false)?.down == true;
        public static float GetAxis(string axisName) => Get(named, axisName, false)?.value.x ?? 0f;

        // Host-facing: keys (mouse buttons are KeyCode.Mouse0..6), named buttons and axes
        // ("Jump", "Mouse X", "Mouse ScrollWheel"...) take effect at the next frame start.
        public static void StubPressKey(KeyCode key) => Get(keys, key, true).Set(true, Vector2.zero);
        public static void StubReleaseKey(KeyCode key) => Get(keys, key, true).Set(false, Vector2.zero);
        public static void StubSetButton(string buttonName, bool pressed) => Get(named, buttonName, true).Set(pressed, Vector2.zero);
        public static void StubSetAxis(string axisName, float value) => Get(named, axisName, true).Set(value != 0f, new Vector2(value, 0f));
        public static void StubSetMousePosition(Vector3 position)
        {
            StubInputButton.Hook();
            mousePosition = position;
        }

        // Releases everything, legacy keys and InputSystem actions alike, and frees the cursor;
        // StubHost.Reset calls it once the host has set any input.
        public static void StubReset()
        {
            StubInputButton.ResetAll();
            keys.Clear();
            named.Clear();
            mousePosition = Vector3.zero;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    public partial class Gyroscope
    {
        public bool enabled { get; set; }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }

    public static partial class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
