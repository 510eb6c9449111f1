// Stand-in for Unity's player loop: the host drives frames through EngineHost.Step; also UnityEngine.Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        internal static bool s_InFixed;
        internal static float s_Time, s_DeltaTime, s_FixedTime, s_LevelLoadTime;
        public static float time { get { return s_InFixed ? s_FixedTime : s_Time; } }
        public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_DeltaTime; } }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
        public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
        public static float fixedTime { get { return s_FixedTime; } }
        /// <summary>
        /// Returns the scaled fixed time; Unity's fixedUnscaledTime advances without timeScale, so
        /// the two differ whenever timeScale is not 1.
        /// </summary>
        public static float fixedUnscaledTime { get { return s_FixedTime; } }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Not read by Step, so a long frame is neither capped in deltaTime nor limited in how many
        /// FixedUpdate passes it runs, unlike Unity.
        /// </summary>
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float smoothDeltaTime { get; internal set; }
        /// <summary>
        /// Stored only; in Unity a non-zero value makes each frame advance time by exactly
        /// 1/captureFramerate, whatever real time passed.
        /// </summary>
        public static int captureFramerate { get; set; }
        public static bool inFixedTimeStep { get { return s_InFixed; } }
    }

    public static class EngineHost
    {
        /// Raised at the start of each Step, before Start/FixedUpdate/Update (input, event systems).
        public static event Action FrameStart;
        /// Raised after each FixedUpdate pass (physics).
        public static event Action FixedStep;
        /// Raised right before / after the OnGUI pass.
        public static event Action BeforeGUI, AfterGUI;
        /// Raised at the very end of each Step, after end-of-frame destroys.
        public static event Action FrameEnd;
        /// Called by SceneManager.LoadScene / Application.LoadLevel once the old scene is gone: builds the named scene.
        public static Action<string> SceneLoader;
        /// Set by Application.Quit.
        public static bool QuitRequested;
        /// Set by the host while it places components as a loaded scene or the inspector does (Unity deserializes them):
        /// AddComponent then gives their serialized fields Unity's defaults before Awake. A script's own AddComponent at
        /// run time leaves them as the constructor does, as a Unity player does.
        public static bool Deserializing;
        /// Every line Debug writes goes here too (type, text) if set.
        public static Action<LogType, string> Log;

        static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        static readonly HashSet<Behaviour> s_BehaviourSet = new HashSet<Behaviour>();
        static readonly List<Behaviour> s_PendingStart = new List<Behaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        class InvokeEntry { public MonoBehaviour owner; public string name; public float time, repeat; }
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static string s_PendingScene; static int s_PendingSceneIndex = -1;
        static bool s_InStep;

        // ---------- registration ----------
        internal static void Register(Behaviour b) { if (s_BehaviourSet.Add(b)) s_Behaviours.Add(b); }
        internal static void Unregister(Behaviour b) { if (s_BehaviourSet.Remove(b)) s_Behaviours.Remove(b); }
        internal static void QueueStart(Behaviour b) { if (!b.m_StartQueued) { b.m_StartQueued = true; s_PendingStart.Add(b); } }
        internal static void AddCoroutine(Coroutine c) { s_Coroutines.Add(c); }
        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in s_Coroutines) if (c.m_Owner == owner && !c.m_Done && match(c)) c.m_Done = true;
        }
        internal static void AddInvoke(MonoBehaviour o, string name, float t, float repeat)
        {
            s_Invokes.Add(new InvokeEntry { owner = o, name = name, time = Time.time + Math.Max(0f, t), repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour o, string name) { s_Invokes.RemoveAll(e => e.owner == o && (name == null || e.name == name)); }
        internal static bool IsInvoking(MonoBehaviour o, string name) { return s_Invokes.Exists(e => e.owner == o && (name == null || e.name == name)); }

        // ---------- messages ----------
        static readonly Dictionary<(Type, string), MethodInfo> s_MsgCache = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMessage(Type type, string name)
        {
            var key = (type, name);
            if (s_MsgCache.TryGetValue(key, out var mi)) return mi;
            mi = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == 0 && !m.IsAbstract) { mi = m; break; }
                if (mi != null) break;
            }
            s_MsgCache[key] = mi;
            return mi;
        }
        /// Calls a parameterless script message by name (Awake, OnEnable, Update...); exceptions are logged. Returns false if there is none.
        public static bool SendMessageTo(object target, string message)
        {
            var mi = FindMessage(target.GetType(), message);
            if (mi == null) return false;
            object r = SafeInvoke(target, mi, null);
            if (r is IEnumerator e && target is MonoBehaviour mb && mb.isActiveAndEnabled) mb.StartCoroutine(e);
            return true;
        }
        internal static void SendLifecycle(Behaviour b, string message) { SendMessageTo(b, message); }
        internal static object SafeInvoke(object target, MethodInfo mi, object[] args)
        {
            try { return mi.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); }
            catch (Exception e) { Debug.LogException(e, target as Object); }
            return null;
        }

        static void RunPass(string message)
        {
            foreach (var b in s_Behaviours.ToArray())
                if (b.m_Started && b.isActiveAndEnabled && FindMessage(b.GetType(), message) != null) SendMessageTo(b, message);
        }
        static void RunStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                var list = s_PendingStart.ToArray(); s_PendingStart.Clear();
                foreach (var b in list)
                {
                    b.m_StartQueued = false;
                    if (b.m_Started || !b.isActiveAndEnabled) continue;
                    b.m_Started = true;
                    SendMessageTo(b, "Start");
                }
            }
        }
        internal static bool Alive(Coroutine c) { return !c.m_Done && c.m_Owner != null && !c.m_Owner.m_Destroyed && c.m_Owner.gameObject != null && c.m_Owner.gameObject.activeInHierarchy; }
        internal static int s_Pass;
        static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            int pass = ++s_Pass;
            foreach (var c in s_Coroutines.ToArray())
            {
                if (!Alive(c)) { c.m_Done = true; continue; }
                if (c.m_SetPass != pass && ready(c)) c.Advance();
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }
        static void RunInvokes()
        {
            float now = Time.time;
            foreach (var e in s_Invokes.ToArray())
            {
                if (e.time > now || !s_Invokes.Contains(e)) continue;
                if (e.repeat >= 0f) e.time += Math.Max(e.repeat, 1e-4f); else s_Invokes.Remove(e);
                if (e.owner == null || e.owner.m_Destroyed) { s_Invokes.Remove(e); continue; }
                if (!e.owner.gameObject.activeInHierarchy) continue;
                var mi = MonoBehaviour.FindMethod(e.owner.GetType(), e.name);
                if (mi == null || mi.GetParameters().Length != 0) { Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called."); continue; }
                object r = SafeInvoke(e.owner, mi, null);
                if (r is IEnumerator en && e.owner.isActiveAndEnabled) e.owner.StartCoroutine(en);
            }
        }
        static void Raise(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
            {
                try { h(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---------- the frame ----------
        /// Runs one frame of deltaTime seconds (unscaled) in Unity's order.
        public static void Step(float deltaTime)
        {
            if (s_InStep) throw new InvalidOperationException("EngineHost.Step is not re-entrant");
            s_InStep = true;
            try
            {
                if (deltaTime < 0f) deltaTime = 0f;
                Time.frameCount++;
                Time.unscaledDeltaTime = deltaTime;
                Time.unscaledTime += deltaTime;
                Time.s_DeltaTime = deltaTime * Time.timeScale;
                Time.s_Time += Time.s_DeltaTime;
                Time.smoothDeltaTime = Time.frameCount <= 1 ? Time.s_DeltaTime : Time.smoothDeltaTime * 0.8f + Time.s_DeltaTime * 0.2f;

                Raise(FrameStart);
                RunStarts();
                while (Time.fixedDeltaTime > 0f && Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-5f)
                {
                    Time.s_FixedTime += Time.fixedDeltaTime;
                    Time.s_InFixed = true;
                    try
                    {
                        RunPass("FixedUpdate");
                        Raise(FixedStep);
                        ResumeCoroutines(c => c.m_Wait == Coroutine.Wait.Fixed);
                    }
                    finally { Time.s_InFixed = false; }
                }
                RunPass("Update");
                ResumeCoroutines(c => c.ReadyAfterUpdate());
                RunInvokes();
                RunPass("LateUpdate");
                Raise(BeforeGUI);
                // OnGUI runs once per frame here with no event, whereas Unity calls it once for
                // each GUI event, such as layout and repaint.
                RunPass("OnGUI");
                Raise(AfterGUI);
                ResumeCoroutines(c => c.m_Wait == Coroutine.Wait.EndOfFrame);
                Object.ProcessPendingDestroys();
                if (s_PendingScene != null || s_PendingSceneIndex >= 0) DoLoadScene();
                Raise(FrameEnd);
            }
            finally { s_InStep = false; }
        }

        // ---------- scenes ----------
        internal static void RequestScene(string name, int index) { s_PendingScene = name; s_PendingSceneIndex = name == null ? index : -1; if (!s_InStep) DoLoadScene(); }
        static void DoLoadScene()
        {
            string name = s_PendingScene; int index = s_PendingSceneIndex;
            s_PendingScene = null; s_PendingSceneIndex = -1;
            if (name == null) name = SceneManagement.SceneManager.NameOfIndex(index);
            foreach (var go in GameObject.AllSceneObjects())
                if (go.transform.m_Parent == null && !go.m_DontDestroy) Object.DestroyNow(go);
            SceneManagement.SceneManager.SetActive(name);
            Time.s_LevelLoadTime = Time.s_Time;
            Debug.Log("Loading scene: " + name);
            if (SceneLoader != null) { try { SceneLoader(name); } catch (Exception e) { Debug.LogException(e); } }
            SceneManagement.SceneManager.RaiseLoaded();
        }

        /// Destroys every object (a clean scene), clears timers, coroutines and pending work. Time keeps running.
        public static void Reset()
        {
            foreach (var go in GameObject.AllSceneObjects()) if (go.transform.m_Parent == null) Object.DestroyNow(go);
            foreach (var go in GameObject.AllSceneObjects()) Object.DestroyNow(go);
            Object.ClearPendingDestroys();
            s_Coroutines.Clear(); s_Invokes.Clear(); s_PendingStart.Clear(); s_Behaviours.Clear(); s_BehaviourSet.Clear();
            s_PendingScene = null; s_PendingSceneIndex = -1; QuitRequested = false;
            Resources.ClearCache();
        }
    }
}
