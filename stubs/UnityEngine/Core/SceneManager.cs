// Stand-in for Unity's UnityEngine.SceneManagement: scenes are builders the host registers by name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public partial struct Scene : IEquatable<Scene>
    {
        readonly int h;

        internal Scene(int handle) { h = handle; }

        SceneManager.Info Data => SceneManager.Get(h);
        public int handle => h;
        public string name => Data?.name;
        /// <summary>
        /// Unlike Unity, which reports the scene asset's real path, this stub always builds
        /// Assets/Scenes/&lt;name&gt;.unity, and gives an empty string for an invalid scene.
        /// </summary>
        public string path => Data == null ? "" : "Assets/Scenes/" + Data.name + ".unity";
        public int buildIndex => Data == null ? -1 : Data.index;
        public bool isLoaded => Data != null && Data.loaded;
        public bool IsValid() => Data != null;
        public int rootCount => GetRootGameObjects().Length;

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> r = new List<GameObject>();
            foreach (GameObject g in Runtime.gameObjects)
            {
                if (!g.destroyed && g.transform.parentT is null && g.sceneHandle == h)
                {
                    r.Add(g);
                }
            }
            return r.ToArray();
        }

        public bool Equals(Scene o) => h == o.h;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => h;
        public static bool operator ==(Scene a, Scene b) => a.h == b.h;
        public static bool operator !=(Scene a, Scene b) => a.h != b.h;
    }

    public static partial class SceneManager
    {
        internal class Info
        {
            public string name;
            public int index, handle;
            public bool loaded;
            public Action build;
        }

        internal const int DontDestroyHandle = -1;
        static readonly List<Info> registry = new List<Info>();
        static readonly Dictionary<int, Info> loaded = new Dictionary<int, Info>();
        static readonly List<KeyValuePair<AsyncOperation, Action>> pending = new List<KeyValuePair<AsyncOperation, Action>>();
        static int nextHandle = 1;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount => loaded.Count;
        public static int sceneCountInBuildSettings => registry.Count;

        internal static Info Get(int h)
        {
            if (h == DontDestroyHandle)
            {
                return new Info { name = "DontDestroyOnLoad", index = -1, handle = h, loaded = true };
            }
            loaded.TryGetValue(h, out Info i);
            return i;
        }

        internal static void Register(string name, Action build)
        {
            Info i = registry.Find(x => x.name == name);
            if (i == null)
            {
                registry.Add(new Info { name = name, index = registry.Count, build = build });
            }
            else
            {
                i.build = build;
            }
        }

        static Info Find(string name) => registry.Find(x => x.name == name || "Assets/Scenes/" + x.name + ".unity" == name);

        public static Scene GetActiveScene() => new Scene(Runtime.activeScene);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return false;
            }
            Scene old = GetActiveScene();
            Runtime.activeScene = scene.handle;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            int n = 0;
            foreach (Info i in loaded.Values)
            {
                if (n++ == index)
                {
                    return new Scene(i.handle);
                }
            }
            return default;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (Info i in loaded.Values)
            {
                if (i.name == name)
                {
                    return new Scene(i.handle);
                }
            }
            return default;
        }

        public static Scene GetSceneByBuildIndex(int index)
        {
            foreach (Info i in loaded.Values)
            {
                if (i.index == index)
                {
                    return new Scene(i.handle);
                }
            }
            return default;
        }

        static string NameOf(int index) => index >= 0 && index < registry.Count ? registry[index].name : "#" + index;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => Queue(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Queue(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Queue(NameOf(sceneBuildIndex), mode);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        /// <summary>
        /// Unity refuses to unload the last loaded scene and returns null; this stub has no such
        /// check, so it will unload the only loaded scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => Unload(scene.handle)));
            return op;
        }

        static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            if (Find(name) == null)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => DoLoad(name, mode)));
            return op;
        }

        // Start of a frame: runs the loads whose activation is allowed, in order.
        internal static void ProcessPending()
        {
            while (pending.Count > 0)
            {
                AsyncOperation op = pending[0].Key;
                if (!op.allowSceneActivation)
                {
                    // Unity reports progress rising from 0 as a scene loads; here a blocked
                    // operation jumps straight to 0.9, and an unblocked one completes within a
                    // single call.
                    op.progress = 0.9f;
                    return;
                }
                Action a = pending[0].Value;
                pending.RemoveAt(0);
                a();
                op.Complete();
            }
        }

        static void Unload(int handle)
        {
            if (loaded.TryGetValue(handle, out Info i))
            {
                Runtime.DestroyScene(false, handle);
                loaded.Remove(handle);
                i.loaded = false;
                sceneUnloaded?.Invoke(new Scene(handle));
            }
        }

        internal static void DoLoad(string name, LoadSceneMode mode)
        {
            Info reg = Find(name);
            if (reg == null)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (int h in new List<int>(loaded.Keys))
                {
                    Runtime.DestroyScene(true, h);
                    loaded[h].loaded = false;
                    loaded.Remove(h);
                    sceneUnloaded?.Invoke(new Scene(h));
                }
                Runtime.DestroyScene(true, 0);
            }
            Info s = new Info { name = reg.name, index = reg.index, handle = nextHandle++, loaded = true };
            loaded[s.handle] = s;
            int oldActive = Runtime.activeScene;
            if (mode == LoadSceneMode.Single || oldActive == 0)
            {
                Runtime.activeScene = s.handle;
                Time.LevelLoaded();
            }
            int prev = Runtime.activeScene;
            Runtime.activeScene = s.handle;
            Runtime.BeginBuild();
            try
            {
                reg.build?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                Runtime.activeScene = prev;
                Runtime.EndBuild();
            }
            if (prev == s.handle && oldActive != s.handle)
            {
                activeSceneChanged?.Invoke(new Scene(oldActive), new Scene(s.handle));
            }
            sceneLoaded?.Invoke(new Scene(s.handle), mode);
        }

        internal static void Clear()
        {
            registry.Clear();
            loaded.Clear();
            pending.Clear();
            Runtime.activeScene = 0;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }
    }
}
