// Stand-in for UnityEngine.SceneManagement: Scene, SceneManager (loading goes through EngineHost.SceneLoader).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal string m_Name; internal int m_Index;
        public string name { get { return m_Name ?? ""; } }
        public int buildIndex { get { return m_Index; } }
        public string path { get { return "Assets/Scenes/" + name + ".unity"; } }
        public bool isLoaded { get { return m_Name != null; } }
        public bool IsValid() { return m_Name != null; }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public GameObject[] GetRootGameObjects()
        {
            var r = new List<GameObject>();
            foreach (var go in GameObject.AllSceneObjects()) if (go.transform.parent == null) r.Add(go);
            return r.ToArray();
        }
        public static bool operator ==(Scene a, Scene b) { return a.m_Name == b.m_Name; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Name != b.m_Name; }
        public override bool Equals(object o) { return o is Scene s && s == this; }
        public override int GetHashCode() { return name.GetHashCode(); }
    }

    public static class SceneManager
    {
        /// Build settings: scene names by build index (the host may replace this list).
        public static List<string> BuildScenes = new List<string> { "Virtual Environment" };
        static Scene s_Active = new Scene { m_Name = "Virtual Environment", m_Index = 0 };
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;
        /// <summary>
        /// Fixed at 1, while Unity counts every loaded scene.
        /// </summary>
        public static int sceneCount { get { return 1; } }
        public static int sceneCountInBuildSettings { get { return BuildScenes.Count; } }

        public static Scene GetActiveScene() { return s_Active; }
        /// <summary>
        /// The index is ignored and the active scene comes back for any value, while Unity returns
        /// the loaded scene at that index.
        /// </summary>
        public static Scene GetSceneAt(int index) { return s_Active; }
        public static Scene GetSceneByName(string name) { return name == s_Active.name ? s_Active : default; }
        public static void LoadScene(string sceneName) { EngineHost.RequestScene(sceneName, -1); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { if (mode == LoadSceneMode.Additive) Debug.LogWarning("Additive scene loading is not supported; loading single"); LoadScene(sceneName); }
        public static void LoadScene(int sceneBuildIndex) { EngineHost.RequestScene(null, sceneBuildIndex); }
        /// <summary>
        /// The mode is dropped without the warning that the string overload logs, so additive loads
        /// become single loads.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(sceneBuildIndex); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Action<Scene, LoadSceneMode> h = null;
            h = (s, m) => { sceneLoaded -= h; op.Complete(); };
            sceneLoaded += h;
            LoadScene(sceneName, mode);
            return op;
        }
        public static AsyncOperation LoadSceneAsync(int index) { return LoadSceneAsync(NameOfIndex(index)); }

        internal static string NameOfIndex(int index) { return index >= 0 && index < BuildScenes.Count ? BuildScenes[index] : "Scene" + index; }
        internal static void SetActive(string name)
        {
            var old = s_Active;
            sceneUnloaded?.Invoke(old);
            int idx = BuildScenes.IndexOf(name);
            s_Active = new Scene { m_Name = name, m_Index = idx };
            activeSceneChanged?.Invoke(old, s_Active);
        }
        internal static void RaiseLoaded() { sceneLoaded?.Invoke(s_Active, LoadSceneMode.Single); }
    }
}
