// Stand-in for Unity's engine runtime: object registry, lifecycle messages, frame loop, and the host API (StubHost).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class StubHost
    {
        public static event Action FrameStart;
        public static event Action AfterFixedUpdate;
        public static event Action AfterUpdate;
        // Raised by Reset after everything was destroyed, so other stand-ins can clear their own state.
        public static event Action Resetting;

        public static bool QuitRequested { get; set; }

        public static void RegisterScene(string name, Action build) => SceneManagement.SceneManager.Register(name, build);

        // Like the project settings' script execution order; kept across Reset.
        public static void SetExecutionOrder(Type t, int order) => Runtime.SetOrder(t, order);

        public static void LoadFirstScene(string name) => SceneManagement.SceneManager.DoLoad(name, SceneManagement.LoadSceneMode.Single);

        public static void Step() => Runtime.Step();

        public static void SendMessageTo(GameObject go, string message, object arg) => Runtime.Send(go, message, arg, true);

        public static void Reset()
        {
            Runtime.Reset();
            QuitRequested = false;
            Resetting?.Invoke();
        }

        internal static void Raise(Action a)
        {
            if (a == null)
            {
                return;
            }
            foreach (Action d in a.GetInvocationList())
            {
                try
                {
                    d();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void RaiseFrameStart() => Raise(FrameStart);
        internal static void RaiseAfterFixedUpdate() => Raise(AfterFixedUpdate);
        internal static void RaiseAfterUpdate() => Raise(AfterUpdate);
    }

    internal static class Runtime
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<MonoBehaviour> pendingWake = new List<MonoBehaviour>();
        static readonly Dictionary<Type, int> orderTable = new Dictionary<Type, int>();
        static readonly Dictionary<Type, int> orderCache = new Dictionary<Type, int>();
        static readonly Dictionary<(Type, string, int, bool), MethodInfo> methods = new Dictionary<(Type, string, int, bool), MethodInfo>();
        static int building, seqCounter;
        static bool dirty;
        internal static int activeScene;

        internal static void RemoveRef<T>(this List<T> l, T item) where T : class
        {
            int i = l.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0)
            {
                l.RemoveAt(i);
            }
        }

        internal static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return Array.FindAll(e.Types, t => t != null);
            }
        }

        // Registry
        internal static void Register(GameObject go)
        {
            go.sceneHandle = activeScene;
            gameObjects.Add(go);
        }

        static void Compact()
        {
            if (dirty)
            {
                dirty = false;
                gameObjects.RemoveAll(g => g.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
                scriptables.RemoveAll(s => s.destroyed);
            }
        }

        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (GameObject g in gameObjects)
            {
                if (ReferenceEquals(g, t.go))
                {
                    return i;
                }
                if (!g.destroyed && g.transform.parentT is null && g.sceneHandle == t.go.sceneHandle)
                {
                    i++;
                }
            }
            return 0;
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            Compact();
            foreach (GameObject g in gameObjects.ToArray())
            {
                if (g.destroyed || !(includeInactive || g.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(g))
                {
                    yield return g;
                }
                foreach (Component c in g.comps.ToArray())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
            foreach (ScriptableObject s in scriptables.ToArray())
            {
                if (!s.destroyed && type.IsInstanceOfType(s))
                {
                    yield return s;
                }
            }
        }

        // Execution order
        internal static void SetOrder(Type t, int order)
        {
            orderTable[t] = order;
            orderCache.Clear();
            foreach (MonoBehaviour b in behaviours)
            {
                b.L.order = OrderOf(b.GetType());
            }
            Sort(behaviours);
        }

        static int OrderOf(Type t)
        {
            if (!orderCache.TryGetValue(t, out int o))
            {
                if (!orderTable.TryGetValue(t, out o))
                {
                    DefaultExecutionOrder a = (DefaultExecutionOrder)Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder), true);
                    o = a == null ? 0 : a.order;
                }
                orderCache[t] = o;
            }
            return o;
        }

        static void Sort(List<MonoBehaviour> l)
        {
            MonoBehaviour[] a = l.ToArray();
            Array.Sort(a, (x, y) => x.L.order != y.L.order ? x.L.order.CompareTo(y.L.order) : x.L.seq.CompareTo(y.L.seq));
            l.Clear();
            l.AddRange(a);
        }

        internal static void Track(MonoBehaviour mb)
        {
            mb.L.seq = ++seqCounter;
            mb.L.order = OrderOf(mb.GetType());
            int i = behaviours.Count;
            while (i > 0 && behaviours[i - 1].L.order > mb.L.order)
            {
                i--;
            }
            behaviours.Insert(i, mb);
        }

        // Components
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: invalid component type " + type);
                return null;
            }
            foreach (RequireComponent rc in Attribute.GetCustomAttributes(type, typeof(RequireComponent), true))
            {
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (req != null && !req.IsAbstract && go.GetComponent(req) is null)
                    {
                        AddComponent(go, req);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.SetGameObject(go);
            if (c is Transform nt)
            {
                Transform old = go.transform;
                if (old.GetType() != typeof(Transform))
                {
                    return old;
                }
                nt.localPosition = old.localPosition;
                nt.localRotation = old.localRotation;
                nt.localScale = old.localScale;
                nt.parentT = old.parentT;
                if (!(nt.parentT is null))
                {
                    List<Transform> sib = nt.parentT.children;
                    sib[sib.FindIndex(x => ReferenceEquals(x, old))] = nt;
                }
                foreach (Transform ch in old.children)
                {
                    ch.parentT = nt;
                    nt.children.Add(ch);
                }
                old.destroyed = true;
                go.comps[0] = nt;
                Clone.InitFields(c);
                return nt;
            }
            return CreateComponent(go, type, true, c);
        }

        internal static Component CreateComponent(GameObject go, Type type, bool enabled, Component c = null)
        {
            c = c ?? (Component)Activator.CreateInstance(type, true);
            c.SetGameObject(go);
            go.comps.Add(c);
            Clone.InitFields(c);
            if (c is Behaviour b)
            {
                b.enabledFlag = enabled;
            }
            if (c is MonoBehaviour mb)
            {
                Track(mb);
                if (go.activeInHierarchy)
                {
                    Wake(mb);
                }
            }
            return c;
        }

        internal static ScriptableObject CreateScriptable(Type type, ScriptableObject from)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("CreateInstance: invalid type " + type);
                return null;
            }
            ScriptableObject s = (ScriptableObject)Activator.CreateInstance(type, true);
            Clone.InitFields(s);
            if (!(from is null))
            {
                Clone.CopyObject(from, s, null);
                s.name = from.name + "(Clone)";
            }
            scriptables.Add(s);
            CallMessage(s, "Awake");
            CallMessage(s, "OnEnable");
            return s;
        }

        // Lifecycle
        internal static void BeginBuild() => building++;

        internal static void EndBuild()
        {
            if (--building > 0)
            {
                return;
            }
            while (pendingWake.Count > 0)
            {
                MonoBehaviour[] list = pendingWake.ToArray();
                pendingWake.Clear();
                Array.Sort(list, (x, y) => x.L.order != y.L.order ? x.L.order.CompareTo(y.L.order) : x.L.seq.CompareTo(y.L.seq));
                foreach (MonoBehaviour mb in list)
                {
                    DoWake(mb);
                }
            }
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (building > 0)
            {
                pendingWake.Add(mb);
            }
            else
            {
                DoWake(mb);
            }
        }

        static void DoWake(MonoBehaviour mb)
        {
            if (mb.destroyed || mb.L.awoken || !mb.go.activeInHierarchy)
            {
                return;
            }
            mb.L.awoken = true;
            CallMessage(mb, "Awake");
            if (mb.enabledFlag && !mb.destroyed && !mb.L.running && mb.go.activeInHierarchy)
            {
                mb.L.running = true;
                CallMessage(mb, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (mb.L.running)
            {
                mb.L.running = false;
                CallMessage(mb, "OnDisable");
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.L.awoken || mb.destroyed)
            {
                return;
            }
            if (mb.enabledFlag && !mb.L.running && mb.go.activeInHierarchy)
            {
                mb.L.running = true;
                CallMessage(mb, "OnEnable");
            }
            else if (!mb.enabledFlag)
            {
                Disable(mb);
            }
        }

        static void Subtree(GameObject go, List<GameObject> r)
        {
            r.Add(go);
            foreach (Transform c in go.transform.children.ToArray())
            {
                Subtree(c.go, r);
            }
        }

        static List<MonoBehaviour> Behaviours(GameObject go, bool onlyActive)
        {
            List<GameObject> all = new List<GameObject>();
            Subtree(go, all);
            List<MonoBehaviour> r = new List<MonoBehaviour>();
            foreach (GameObject g in all)
            {
                if (onlyActive && !g.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in g.comps)
                {
                    if (c is MonoBehaviour mb)
                    {
                        r.Add(mb);
                    }
                }
            }
            return r;
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            if (active)
            {
                foreach (MonoBehaviour mb in Behaviours(go, true))
                {
                    if (!mb.L.awoken)
                    {
                        Wake(mb);
                    }
                    else
                    {
                        EnabledChanged(mb);
                    }
                }
            }
            else
            {
                foreach (MonoBehaviour mb in Behaviours(go, false))
                {
                    Disable(mb);
                    Coroutines.StopOwner(mb);
                }
            }
        }

        // Messages; calls by name (SendMessage, Invoke, StartCoroutine) also find static methods.
        static MethodInfo FindMethod(Type type, string name, int args, bool statics = false)
        {
            var key = (type, name, args, statics);
            if (methods.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo best = null;
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | (statics ? BindingFlags.Static : 0) | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    int n = m.GetParameters().Length;
                    if (n == args)
                    {
                        best = m;
                        break;
                    }
                    if (args != 0 && n <= 1 && best == null)
                    {
                        best = m;
                    }
                }
                if (best != null)
                {
                    found = best;
                    break;
                }
            }
            methods[key] = found;
            return found;
        }

        static object Invoke(object target, MethodInfo m, object arg)
        {
            ParameterInfo[] ps = m.GetParameters();
            object[] a = ps.Length == 0 ? null : new object[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            try
            {
                return m.Invoke(target, a);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        // Calls a message with no arguments (lifecycle); a Start/Awake returning IEnumerator becomes a coroutine.
        internal static void CallMessage(Object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 0);
            if (m != null && m.GetParameters().Length == 0)
            {
                object r = Invoke(target, m, null);
                // Any parameterless message here, Awake included, is started as a coroutine when
                // it returns an IEnumerator; Unity does not run Awake as a coroutine.
                if (r is System.Collections.IEnumerator e && target is MonoBehaviour mb)
                {
                    Coroutines.Start(mb, e, null);
                }
            }
        }

        internal static object Call(Object target, string name, object arg, bool withArg, out bool found)
        {
            MethodInfo m = FindMethod(target.GetType(), name, withArg ? 1 : 0, true);
            found = m != null;
            return m == null ? null : Invoke(target, m, arg);
        }

        internal static bool Send(GameObject go, string name, object arg, bool onlyEnabled)
        {
            if (go is null || go.destroyed || !go.activeInHierarchy)
            {
                return false;
            }
            bool any = false;
            foreach (Component c in go.comps.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed && (!onlyEnabled || mb.enabledFlag))
                {
                    Call(mb, name, arg, true, out bool f);
                    any |= f;
                }
            }
            return any;
        }

        // Destroy
        internal static void Destroy(Object obj, float t)
        {
            if (Object.Alive(obj))
            {
                destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            }
        }

        static void ProcessDestroys()
        {
            for (int i = 0; i < destroyQueue.Count; i++)
            {
                if (destroyQueue[i].Value <= Time.time)
                {
                    Object o = destroyQueue[i].Key;
                    destroyQueue.RemoveAt(i--);
                    DestroyNow(o);
                }
            }
            Compact();
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj))
            {
                return;
            }
            dirty = true;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case MonoBehaviour mb:
                    Disable(mb);
                    if (mb.L.awoken)
                    {
                        CallMessage(mb, "OnDestroy");
                    }
                    Kill(mb);
                    mb.go.comps.RemoveRef(mb);
                    break;
                case Component c:
                    c.destroyed = true;
                    c.go.comps.RemoveRef(c);
                    break;
                case ScriptableObject s:
                    CallMessage(s, "OnDisable");
                    CallMessage(s, "OnDestroy");
                    s.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void Kill(MonoBehaviour mb)
        {
            mb.destroyed = true;
            mb.L.running = false;
            Coroutines.StopOwner(mb);
            Coroutines.CancelInvoke(mb, null);
        }

        static void DestroyGameObject(GameObject go)
        {
            List<MonoBehaviour> mbs = Behaviours(go, false);
            foreach (MonoBehaviour mb in mbs)
            {
                Disable(mb);
            }
            foreach (MonoBehaviour mb in mbs)
            {
                if (mb.L.awoken && !mb.destroyed)
                {
                    CallMessage(mb, "OnDestroy");
                }
            }
            go.transform.parentT?.children.RemoveRef(go.transform);
            List<GameObject> all = new List<GameObject>();
            Subtree(go, all);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.comps)
                {
                    if (c is MonoBehaviour mb)
                    {
                        Kill(mb);
                    }
                    c.destroyed = true;
                }
                g.destroyed = true;
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.go;
            if (go is null)
            {
                return;
            }
            if (!(go.transform.parentT is null))
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.sceneHandle = SceneManagement.SceneManager.DontDestroyHandle;
        }

        // Destroys every object not kept by DontDestroyOnLoad (all if keepDontDestroy is false).
        internal static void DestroyScene(bool keepDontDestroy, int handle)
        {
            foreach (GameObject g in gameObjects.ToArray())
            {
                if (!g.destroyed && g.transform.parentT is null && !(keepDontDestroy && g.sceneHandle == SceneManagement.SceneManager.DontDestroyHandle) && (handle == 0 || g.sceneHandle == handle))
                {
                    DestroyNow(g);
                }
            }
            Compact();
        }

        internal static void Reset()
        {
            DestroyScene(false, 0);
            foreach (ScriptableObject s in scriptables.ToArray())
            {
                DestroyNow(s);
            }
            dirty = true;
            Compact();
            destroyQueue.Clear();
            pendingWake.Clear();
            building = 0;
            Coroutines.Clear();
            Time.Reset();
            SceneManagement.SceneManager.Clear();
        }

        // Frame loop
        internal static void Phase(string message, bool startPass)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.L.running)
                {
                    continue;
                }
                if (startPass)
                {
                    if (!mb.L.started)
                    {
                        mb.L.started = true;
                        CallMessage(mb, "Start");
                    }
                }
                else if (mb.L.started)
                {
                    CallMessage(mb, message);
                }
            }
        }

        internal static void Step()
        {
            Time.BeginFrame();
            SceneManagement.SceneManager.ProcessPending();
            StubHost.RaiseFrameStart();
            Phase(null, true);
            int steps = 0;
            // At most 50 fixed steps run in one frame in this stub, counted by steps; Unity
            // instead limits catch-up through Time.maximumDeltaTime.
            while (Time.fixedDeltaTime > 0f && Time.TakeFixedStep() && steps++ < 50)
            {
                Time.inFixedTimeStep = true;
                Phase("FixedUpdate", false);
                Coroutines.FixedPass();
                Time.inFixedTimeStep = false;
                StubHost.RaiseAfterFixedUpdate();
            }
            Phase(null, true);
            Phase("Update", false);
            Coroutines.UpdatePass();
            StubHost.RaiseAfterUpdate();
            Phase(null, true);
            Phase("LateUpdate", false);
            ProcessDestroys();
            // Rendering: each enabled camera raises its pre-render messages and OnRenderObject (nothing is drawn).
            foreach (Camera cam in Object.FindObjectsOfType<Camera>())
            {
                if (cam.enabled)
                {
                    cam.Render();
                }
            }
            Coroutines.EndOfFramePass();
            ProcessDestroys();
        }
    }
}
