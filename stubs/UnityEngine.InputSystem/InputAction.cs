// Stand-in for Unity Input System's InputAction, InputActionType and InputBinding (the Unity libraries can't be had here).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public partial struct InputBinding
    {
        public string name;
        public string path;
        public string overridePath;
        public string groups;
        public string action;
        public bool isComposite;
        public bool isPartOfComposite;

        public string effectivePath => overridePath ?? path;

        [Flags]
        public enum DisplayStringOptions
        {
            DontUseShortDisplayNames = 1,
            IgnoreBindingOverrides = 8
        }

        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };

        // A mask matches a binding that is in one of the mask's ';'-separated groups.
        public bool Matches(InputBinding binding)
        {
            // Only groups are compared here. The Input System's mask also tests its other fields
            // that are set, such as path and action.
            if (groups == null)
            {
                return true;
            }
            string[] have = (binding.groups ?? "").Split(';');
            foreach (string g in groups.Split(';'))
            {
                if (Array.Exists(have, h => string.Equals(h, g, StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
            }
            return false;
        }

        // "<Keyboard>/leftShift" -> "Left Shift"; mouse buttons have short names (LMB...).
        internal static string ControlName(string path, bool shortName)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }
            string c = path.Substring(path.LastIndexOf('/') + 1).Trim('{', '}');
            int k = Array.IndexOf(new[] { "leftButton", "rightButton", "middleButton" }, c);
            if (shortName && k >= 0)
            {
                return new[] { "LMB", "RMB", "MMB" }[k];
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < c.Length; i++)
            {
                if (i > 0 && char.IsUpper(c[i]))
                {
                    sb.Append(' ');
                }
                sb.Append(i == 0 ? char.ToUpperInvariant(c[i]) : c[i]);
            }
            return sb.ToString();
        }
    }

    public partial class InputAction
    {
        readonly List<InputBinding> bindingList = new List<InputBinding>();
        readonly StubInputButton state = new StubInputButton();

        public string name { get; }
        public InputActionType type { get; }
        public string expectedControlType { get; set; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public IReadOnlyList<InputBinding> bindings => bindingList;

        // interactions and processors are accepted and ignored.
        public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            this.expectedControlType = expectedControlType;
            if (binding != null)
            {
                AddBinding(binding);
            }
        }

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
        public bool IsPressed() => enabled && state.held;
        public bool WasPressedThisFrame() => enabled && state.down;
        public bool WasReleasedThisFrame() => enabled && state.up;

        // Vector2, float (x) or bool (pressed); a disabled action reads default.
        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 v = enabled ? state.value : Vector2.zero;
            // Any other TValue gives its default, and a float read of a Vector2 gives x. The Input
            // System instead throws InvalidOperationException when TValue does not fit the
            // control's value type.
            object o = typeof(TValue) == typeof(Vector2) ? v : typeof(TValue) == typeof(float) ? v.x : typeof(TValue) == typeof(bool) ? (object)IsPressed() : default(TValue);
            return (TValue)o;
        }

        public void AddBinding(string path, string interactions = null, string processors = null, string groups = null)
        {
            // Interactions and processors are dropped and nothing is returned. The Input System
            // keeps both on the binding and returns a BindingSyntax.
            bindingList.Add(new InputBinding { path = path, groups = groups, action = name });
        }

        public CompositeSyntax AddCompositeBinding(string composite, string interactions = null, string processors = null)
        {
            bindingList.Add(new InputBinding { path = composite, isComposite = true, action = name });
            return new CompositeSyntax(this);
        }

        public struct CompositeSyntax
        {
            readonly InputAction owner;

            internal CompositeSyntax(InputAction owner)
            {
                this.owner = owner;
            }

            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                // Processors are dropped here. The Input System keeps them on the part binding.
                owner.bindingList.Add(new InputBinding { name = name, path = binding, groups = groups, action = owner.name, isPartOfComposite = true });
                return this;
            }
        }

        public void ApplyBindingOverride(int bindingIndex, string path)
        {
            InputBinding b = bindingList[bindingIndex];
            b.overridePath = path;
            bindingList[bindingIndex] = b;
        }

        // A composite shows its parts joined by '/', e.g. "W/A/S/D".
        public string GetBindingDisplayString(int bindingIndex, InputBinding.DisplayStringOptions options = default)
        {
            InputBinding b = bindingList[bindingIndex];
            if (!b.isComposite)
            {
                string p = (options & InputBinding.DisplayStringOptions.IgnoreBindingOverrides) != 0 ? b.path : b.effectivePath;
                return InputBinding.ControlName(p, (options & InputBinding.DisplayStringOptions.DontUseShortDisplayNames) == 0);
            }
            List<string> parts = new List<string>();
            for (int i = bindingIndex + 1; i < bindingList.Count && bindingList[i].isPartOfComposite; i++)
            {
                parts.Add(GetBindingDisplayString(i, options));
            }
            return string.Join("/", parts);
        }

        // Host-facing: takes effect at the next frame start. A value counts as pressed from 0.5 up.
        public void StubSetPressed(bool pressed) => state.Set(pressed, pressed ? new Vector2(1f, 0f) : Vector2.zero);
        public void StubSetValue(Vector2 value) => state.Set(value.magnitude >= 0.5f, value);
        public void StubSetValue(float value) => StubSetValue(new Vector2(value, 0f));
    }
}
