// Stand-in for Unity's UnityEngine.GameObject (the Unity engine can't be had here).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool selfActive = true;
        internal int sceneHandle;
        string goTag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Transform t = new Transform();
            t.SetGameObject(this);
            comps.Add(t);
            Runtime.Register(this);
            if (components != null)
            {
                foreach (Type c in components)
                {
                    AddComponent(c);
                }
            }
        }

        public Transform transform => (Transform)comps[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is kept as the layer in this stub; Unity reports an error for a layer outside 0
        /// to 31 and does not accept it.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }

        public string tag
        {
            get => goTag;
            // Any string is accepted as a tag in this stub, and null or empty is stored as
            // Untagged; Unity throws when the tag is not defined in the project's tag list.
            set => goTag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        /// <summary>
        /// A plain string comparison, so a tag that is not defined just gives false without the
        /// error Unity reports for it.
        /// </summary>
        public bool CompareTag(string tag) => goTag == tag;

        public bool activeSelf => selfActive;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; !(t is null); t = t.parentT)
                {
                    if (!t.go.selfActive)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (value == selfActive || destroyed)
            {
                return;
            }
            Transform p = transform.parentT;
            bool parentActive = p is null || p.go.activeInHierarchy;
            selfActive = value;
            if (parentActive)
            {
                Runtime.HierarchyActiveChanged(this, value);
            }
        }

        public Scene scene => new Scene(transform.root.go.sceneHandle);

        // Components
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) => Runtime.AddComponent(this, componentType);

        public T GetComponent<T>()
        {
            foreach (Component c in comps)
            {
                if (c is T r)
                {
                    return r;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in comps)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in comps)
            {
                if (c.GetType().Name == type)
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return !(component is null);
        }

        public T[] GetComponents<T>()
        {
            List<T> r = new List<T>();
            GetComponents(r);
            return r.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            Collect(results, false, false);
        }

        public Component[] GetComponents(Type type) => CollectTyped(type, false, true, false).ToArray();

        void Collect<T>(List<T> results, bool children, bool includeInactive)
        {
            foreach (Component c in comps)
            {
                if (c is T r)
                {
                    results.Add(r);
                }
            }
            if (children)
            {
                foreach (Transform ch in transform.children)
                {
                    if (includeInactive || ch.go.selfActive)
                    {
                        ch.go.Collect(results, true, includeInactive);
                    }
                }
            }
        }

        List<Component> CollectTyped(Type type, bool children, bool includeInactive, bool parents)
        {
            List<Component> r = new List<Component>();
            if (parents)
            {
                for (Transform t = transform; !(t is null); t = t.parentT)
                {
                    if (includeInactive || t.go.activeInHierarchy)
                    {
                        foreach (Component c in t.go.comps)
                        {
                            if (type.IsInstanceOfType(c))
                            {
                                r.Add(c);
                            }
                        }
                    }
                }
                return r;
            }
            foreach (Component c in GetComponentsInChildren<Component>(includeInactive))
            {
                if (type.IsInstanceOfType(c) && (children || ReferenceEquals(c.go, this)))
                {
                    r.Add(c);
                }
            }
            return r;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            List<Component> r = CollectTyped(type, true, includeInactive, false);
            return r.Count > 0 ? r[0] : null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> r = new List<T>();
            GetComponentsInChildren(includeInactive, r);
            return r.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            if (includeInactive || activeInHierarchy)
            {
                Collect(results, true, includeInactive);
            }
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => CollectTyped(type, true, includeInactive, false).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            T[] all = GetComponentsInParent<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            List<Component> r = CollectTyped(type, false, includeInactive, true);
            return r.Count > 0 ? r[0] : null;
        }

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> r = new List<T>();
            GetComponentsInParent(includeInactive, r);
            return r.ToArray();
        }

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (Transform t = transform; !(t is null); t = t.parentT)
            {
                if (includeInactive || t.go.activeInHierarchy)
                {
                    t.go.Collect(results, false, false);
                }
            }
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => CollectTyped(type, false, includeInactive, true).ToArray();

        // Messages
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Runtime.Send(this, methodName, value, false) && options == SendMessageOptions.RequireReceiver && activeInHierarchy)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            for (Transform t = transform; !(t is null); t = t.parentT)
            {
                any |= Runtime.Send(t.go, methodName, value, false);
            }
            if (!any && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver && activeInHierarchy)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        bool Broadcast(string methodName, object parameter)
        {
            bool any = Runtime.Send(this, methodName, parameter, false);
            foreach (Transform ch in transform.children.ToArray())
            {
                any |= ch.go.Broadcast(methodName, parameter);
            }
            return any;
        }

        // Find
        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            bool rooted = name.StartsWith("/");
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject g in Runtime.gameObjects.ToArray())
            {
                if (g.destroyed || g.GetName() != first || !g.activeInHierarchy || (rooted && !(g.transform.parentT is null)))
                {
                    continue;
                }
                if (slash < 0)
                {
                    return g;
                }
                Transform t = g.transform.Find(path.Substring(slash + 1));
                if (!(t is null) && t.go.activeInHierarchy)
                {
                    return t.go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>
        /// A tag that no live, active object carries gives an empty array in this stub, even when
        /// the tag is not defined; Unity throws for an undefined tag, and FindGameObjectWithTag and
        /// FindWithTag, which go through here, do the same in Unity.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> r = new List<GameObject>();
            foreach (GameObject g in Runtime.gameObjects)
            {
                if (!g.destroyed && g.goTag == tag && g.activeInHierarchy)
                {
                    r.Add(g);
                }
            }
            return r.ToArray();
        }
    }
}
