// Stand-in for Unity's scene management: scenes built on demand from the table that the start registers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class SceneTable
    {
        internal static readonly List<string> names = new List<string>();
        static readonly Dictionary<string, List<KeyValuePair<string, Type[]>>> entries = new Dictionary<string, List<KeyValuePair<string, Type[]>>>();
        static readonly Dictionary<string, int> counts = new Dictionary<string, int>();
        static readonly HashSet<string> inactive = new HashSet<string>();
        static readonly Dictionary<string, Action<GameObject>> built = new Dictionary<string, Action<GameObject>>();

        public static void Add(string scene, string path, params Type[] components)
        {
            if (!entries.ContainsKey(scene)) { entries[scene] = new List<KeyValuePair<string, Type[]>>(); names.Add(scene); }
            entries[scene].Add(new KeyValuePair<string, Type[]>(path, components));
        }
        public static void Count(string scene, string typeAndField, int count) { counts[scene + "|" + typeAndField] = count; }
        // the scene holds the object at path inactive: built so, no Awake/OnEnable until the code activates it
        public static void Inactive(string scene, string path) { inactive.Add(scene + "|" + path); }

        // what a prefab holds that its paths cannot say (serialized references, objects with no more content), set as it is built
        public static void Built(string prefab, Action<GameObject> setup) { built[prefab] = setup; }
        internal static void Setup(string prefab, GameObject g) { Action<GameObject> setup; if (built.TryGetValue(prefab, out setup)) setup(g); }

        internal static bool IsInactive(string path) { return inactive.Contains(SceneManagement.SceneManager.active.name + "|" + path); }
        internal static bool Places(Type type) { return entries.Values.Any(l => l.Any(e => Array.IndexOf(e.Value, type) >= 0)); }

        internal static int CountOf(string typeAndField, int fallback)
        {
            int n;
            return counts.TryGetValue(SceneManagement.SceneManager.active.name + "|" + typeAndField, out n) ? n : fallback;
        }
        internal static List<KeyValuePair<string, Type[]>> Entries(string scene)
        {
            List<KeyValuePair<string, Type[]>> e;
            return entries.TryGetValue(scene, out e) ? e : null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal class SceneData
    {
        internal string name;
        internal int buildIndex;
        internal bool loaded = true;
        internal SceneData(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
    }

    public struct Scene
    {
        readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name { get { return data == null ? null : data.name; } }
        public int buildIndex { get { return data == null ? -1 : data.buildIndex; } }
        public bool isLoaded { get { return data != null && data.loaded; } }
        public bool IsValid() { return data != null; }
        public GameObject[] GetRootGameObjects() { SceneData d = data; return Runtime.roots.Where(g => !g.m_Destroyed && g.m_Scene == d).ToArray(); }
        public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
        public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
        public override bool Equals(object o) { return o is Scene && this == (Scene)o; }
        public override int GetHashCode() { return data == null ? 0 : data.GetHashCode(); }
    }

    public static class SceneManager
    {
        internal static SceneData active = new SceneData("", -1);
        internal static readonly SceneData ddol = new SceneData("DontDestroyOnLoad", -1);
        internal static string pending;
        static readonly List<Component> placed = new List<Component>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>
        /// Only the active scene exists here, so sceneCount is always 1 and GetSceneAt ignores its
        /// index and returns the active scene, where Unity counts the loaded scenes and throws on
        /// an index out of range.
        /// </summary>
        public static int sceneCount { get { return 1; } }
        public static Scene GetActiveScene() { return new Scene(active); }
        public static Scene GetSceneAt(int index) { return new Scene(active); }
        public static void LoadScene(string sceneName) { pending = sceneName; }
        /// <summary>
        /// The mode is ignored here: an Additive load replaces the current scene exactly as Single
        /// does, and sceneLoaded reports LoadSceneMode.Single.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { pending = sceneName; }
        public static void LoadScene(int sceneBuildIndex) { pending = SceneTable.names[sceneBuildIndex]; }

        // a component of exactly that type that the table placed in the loaded scenes
        internal static Component Placed(Type type)
        {
            return placed.FirstOrDefault(c => c && c.GetType() == type && (c.transform.root.gameObject.m_Scene == active || c.transform.root.gameObject.m_Scene == ddol));
        }

        // end of frame: unload the old scene, build the new one from the table, then Awake/OnEnable
        internal static void LoadPending()
        {
            string name = pending;
            pending = null;
            if (name == null) return;
            List<KeyValuePair<string, Type[]>> entries = SceneTable.Entries(name);
            if (entries == null) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the scene table"); return; }
            foreach (GameObject g in Runtime.roots.ToArray()) if (g.m_Scene != ddol) Runtime.DestroyNow(g);
            placed.RemoveAll(c => !c);
            SceneData old = active;
            old.loaded = false;
            active = new SceneData(name, SceneTable.names.IndexOf(name));
            Runtime.BeginBuild();
            foreach (KeyValuePair<string, Type[]> e in entries)
            {
                string[] parts = e.Key.Split('/');
                GameObject root = Runtime.roots.FirstOrDefault(g => g.m_Scene == active && g.name == parts[0]) ?? Runtime.Placeholder(parts[0], null);
                Transform t = parts.Length == 1 ? root.transform : root.transform.Find(e.Key.Substring(parts[0].Length + 1));
                t.gameObject.m_Table = true;
                foreach (Type type in e.Value) placed.Add(t.gameObject.Find(type) ?? t.gameObject.AddComponent(type));
            }
            Runtime.EndBuild();
            Runtime.Guard(() => { if (sceneUnloaded != null) sceneUnloaded(new Scene(old)); });
            Runtime.Guard(() => { if (activeSceneChanged != null) activeSceneChanged(new Scene(old), new Scene(active)); });
            Runtime.Guard(() => { if (sceneLoaded != null) sceneLoaded(new Scene(active), LoadSceneMode.Single); });
        }
    }
}
