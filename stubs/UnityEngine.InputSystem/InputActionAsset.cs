// Stand-in for Unity Input System's InputActionAsset and InputActionMap (the Unity libraries can't be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public partial class InputActionMap
    {
        readonly List<InputAction> actionList = new List<InputAction>();

        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => actionList;

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public InputAction AddAction(string name, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string groups = null, string expectedControlLayout = null)
        {
            InputAction a = new InputAction(name, type, null, interactions, processors, expectedControlLayout);
            if (binding != null)
            {
                a.AddBinding(binding, interactions, processors, groups);
            }
            a.actionMap = this;
            // A duplicate name is accepted here, and FindAction then returns the first match. The
            // Input System throws InvalidOperationException for it.
            actionList.Add(a);
            return a;
        }

        public InputAction FindAction(string actionName) => actionList.Find(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));

        public void Enable() => actionList.ForEach(a => a.Enable());
        public void Disable() => actionList.ForEach(a => a.Disable());
    }

    public partial class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => maps;

        public InputActionMap AddActionMap(string name)
        {
            InputActionMap m = new InputActionMap(name) { asset = this };
            maps.Add(m);
            return m;
        }

        public InputActionMap FindActionMap(string nameOrId) => maps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));

        // "action" or "map/action"; null when missing.
        public InputAction FindAction(string actionNameOrPath)
        {
            int slash = actionNameOrPath.IndexOf('/');
            if (slash >= 0)
            {
                return FindActionMap(actionNameOrPath.Substring(0, slash))?.FindAction(actionNameOrPath.Substring(slash + 1));
            }
            foreach (InputActionMap m in maps)
            {
                InputAction a = m.FindAction(actionNameOrPath);
                if (a != null)
                {
                    return a;
                }
            }
            return null;
        }

        public InputAction this[string actionNameOrPath] => FindAction(actionNameOrPath) ?? throw new KeyNotFoundException(actionNameOrPath);

        public void Enable() => maps.ForEach(m => m.Enable());
        public void Disable() => maps.ForEach(m => m.Disable());

        public IEnumerator<InputAction> GetEnumerator()
        {
            foreach (InputActionMap m in maps)
            {
                foreach (InputAction a in m.actions)
                {
                    yield return a;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void RemoveAllBindingOverrides()
        {
            foreach (InputAction a in this)
            {
                for (int i = 0; i < a.bindings.Count; i++)
                {
                    a.ApplyBindingOverride(i, null);
                }
            }
        }

        // {"bindings":[{"action":"map/action","index":n,"path":override}]}
        public string SaveBindingOverridesAsJson()
        {
            JArray list = new JArray();
            foreach (InputAction a in this)
            {
                for (int i = 0; i < a.bindings.Count; i++)
                {
                    if (a.bindings[i].overridePath != null)
                    {
                        // Entries are keyed by binding index here, where the Input System writes a
                        // binding id. Loaded JSON whose entries have no index applies nothing
                        // here.
                        list.Add(new JObject { ["action"] = a.actionMap.name + "/" + a.name, ["index"] = i, ["path"] = a.bindings[i].overridePath });
                    }
                }
            }
            return new JObject { ["bindings"] = list }.ToString(Formatting.None);
        }

        public void LoadBindingOverridesFromJson(string json, bool removeExisting = true)
        {
            if (removeExisting)
            {
                RemoveAllBindingOverrides();
            }
            foreach (JToken e in (JArray)JObject.Parse(json)["bindings"] ?? new JArray())
            {
                InputAction a = FindAction((string)e["action"] ?? "");
                int i = (int?)e["index"] ?? -1;
                if (a != null && i >= 0 && i < a.bindings.Count)
                {
                    a.ApplyBindingOverride(i, (string)e["path"]);
                }
            }
        }
    }
}
