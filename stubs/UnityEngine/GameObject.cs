// Stand-in for UnityEngine.GameObject: components, activation, tags/layers, Find, messages, primitives; plus LayerMask.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed partial class GameObject
    {
        internal static readonly List<GameObject> s_Scene = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;      // prefab/resource placeholder: not in the scene, scripts do not run
        internal bool m_InScene;
        internal bool m_DontDestroy;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AttachRaw(new Transform());
            m_InScene = true; s_Scene.Add(this);
            if (components != null) foreach (var t in components) AddComponent(t);
        }
        // Clone shell / asset: no transform yet (clone) or not registered.
        internal GameObject(GameObject src, bool clone)
        {
            name = src.name; m_ActiveSelf = src.m_ActiveSelf; m_Tag = src.m_Tag; layer = src.layer; isStatic = src.isStatic;
        }
        internal static GameObject CreateAsset(string name)
        {
            var go = new GameObject((object)null, name);
            return go;
        }
        GameObject(object marker, string name) { this.name = name; m_IsAsset = true; AttachRaw(new Transform()); }

        internal void AttachRaw(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is Transform t) m_Transform = t;
        }
        internal void RegisterTree()
        {
            if (!m_InScene) { m_InScene = true; s_Scene.Add(this); }
            foreach (var c in m_Components) if (c is Behaviour b) EngineHost.Register(b);
            foreach (var ch in transform.m_Children) ch.gameObject.RegisterTree();
        }

        Transform m_Transform;
        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any string is accepted, and null becomes "Untagged". Unity reports an error when a tag
        /// is not defined in the project's tag list, both when setting it and in CompareTag.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }
        public bool CompareTag(string t) { return m_Tag == t; }
        /// <summary>
        /// This always returns the active scene. In Unity, the property returns the scene the
        /// object actually belongs to.
        /// </summary>
        public UnityEngine.SceneManagement.Scene scene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene(); } }

        // ---------- activation ----------
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf || m_IsAsset || m_Destroyed) return false;
                var p = m_Transform?.m_Parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            bool after = activeInHierarchy;
            if (!before && after) ActivateTree();
            else if (before && !after) DeactivateTree();
        }
        public void SetActiveRecursively(bool state)
        {
            foreach (Transform c in transform.m_Children.ToArray()) c.gameObject.SetActiveRecursively(state);
            SetActive(state);
        }
        internal void ActivateTree()
        {
            foreach (var c in m_Components.ToArray())
                if (c is Behaviour b && !b.m_Destroyed && activeInHierarchy) b.OnBecameActive();
            foreach (var ch in m_Transform.m_Children.ToArray())
                if (ch.gameObject.activeInHierarchy) ch.gameObject.ActivateTree();
        }
        internal void DeactivateTree()
        {
            foreach (var ch in m_Transform.m_Children.ToArray())
                if (ch.gameObject.m_ActiveSelf) ch.gameObject.DeactivateTree();
            foreach (var c in m_Components.ToArray())
                if (c is Behaviour b && !b.m_Destroyed) b.OnBecameInactive();
        }
        internal void DestroyTree()
        {
            if (m_Destroyed) return;
            if (activeInHierarchy) DeactivateTree();
            foreach (var ch in m_Transform.m_Children.ToArray()) ch.gameObject.DestroyTree();
            for (int i = m_Components.Count - 1; i >= 0; i--)
                if (i < m_Components.Count) m_Components[i].DestroyComponent(true);
            var p = m_Transform.m_Parent;
            if (p != null) p.m_Children.Remove(m_Transform);
            m_Transform.m_Parent = null;
            m_Components.Clear();
            s_Scene.Remove(this); m_InScene = false;
            m_Destroyed = true;
        }

        // ---------- components ----------
        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            { Debug.LogError("AddComponent: invalid component type " + type); return null; }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(m_Transform)) return m_Transform;
                var nt = (Transform)Activator.CreateInstance(type, true);
                m_Transform.ReplaceWith(nt);
                int idx = m_Components.IndexOf(m_Transform);
                nt.m_GameObject = this; m_Components[idx] = nt; m_Transform.m_Destroyed = true; m_Transform = nt;
                return nt;
            }
            // Only Renderers and MeshFilter are limited to one per object here, and
            // DisallowMultipleComponent is not checked, whereas Unity honours that attribute.
            Type single = typeof(Renderer).IsAssignableFrom(type) ? typeof(Renderer) : type == typeof(MeshFilter) ? type : null;   // one per object
            if (single != null && GetComponent(single) != null)
            { Debug.LogError("Can't add component '" + type.Name + "' to " + name + " because such a component is already added to the game object!"); return null; }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = (Component)Activator.CreateInstance(type, true);
            if (EngineHost.Deserializing) FillSerializedDefaults(c, 0);
            AttachRaw(c);
            if (m_IsAsset) return c;
            if (c is Behaviour b)
            {
                EngineHost.Register(b);
                if (activeInHierarchy) b.OnBecameActive();
            }
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(string className) { return AddComponent(FindType(className)); }

        internal static Type FindType(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = a.GetType(name, false) ?? a.GetType("UnityEngine." + name, false);
                if (t != null) return t;
            }
            return null;
        }

        public Component GetComponent(Type type)
        {
            if (type == null) return null;
            foreach (var c in m_Components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(string type)
        {
            foreach (var c in m_Components) if (c.GetType().Name == type || c.GetType().FullName == type) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public Component[] GetComponents(Type type)
        {
            var r = new List<Component>();
            foreach (var c in m_Components) if (type.IsInstanceOfType(c)) r.Add(c);
            return r.ToArray();
        }
        public T[] GetComponents<T>() { return Cast<T>(GetComponents(typeof(T))); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var c = GetComponent(type);
            if (c != null) return c;
            foreach (var ch in m_Transform.m_Children)
            {
                c = ch.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }
        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var r = new List<Component>();
            CollectInChildren(type, includeInactive, r);
            return r.ToArray();
        }
        void CollectInChildren(Type type, bool includeInactive, List<Component> r)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_Components) if (type.IsInstanceOfType(c)) r.Add(c);
            foreach (var ch in m_Transform.m_Children) ch.gameObject.CollectInChildren(type, includeInactive, r);
        }
        public T[] GetComponentsInChildren<T>() { return Cast<T>(GetComponentsInChildren(typeof(T), false)); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive)); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var r = new List<Component>();
            for (var t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.gameObject.activeInHierarchy) r.AddRange(t.gameObject.GetComponents(type));
            return r.ToArray();
        }
        public T[] GetComponentsInParent<T>() { return Cast<T>(GetComponentsInParent(typeof(T))); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return Cast<T>(GetComponentsInParent(typeof(T), includeInactive)); }

        internal static T[] Cast<T>(Component[] a)
        {
            var r = new T[a.Length];
            for (int i = 0; i < a.Length; i++) r[i] = (T)(object)a[i];
            return r;
        }

        // ---------- messages ----------
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!SendLocal(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            for (var t = m_Transform; t != null; t = t.m_Parent) any |= t.gameObject.SendLocal(methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = Broadcast(methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        bool Broadcast(string m, object v)
        {
            bool any = SendLocal(m, v);
            foreach (var ch in m_Transform.m_Children.ToArray()) if (ch.gameObject.activeInHierarchy) any |= ch.gameObject.Broadcast(m, v);
            return any;
        }
        bool SendLocal(string methodName, object value)
        {
            bool any = false;
            foreach (var c in m_Components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
                for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo found = null;
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (mi.Name != methodName) continue;
                        var ps = mi.GetParameters();
                        if (ps.Length == 0 || (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))) { found = mi; break; }
                    }
                    if (found == null) continue;
                    any = true;
                    object ret = EngineHost.SafeInvoke(c, found, found.GetParameters().Length == 0 ? null : new[] { value });
                    if (ret is System.Collections.IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
                    break;
                }
            }
            return any;
        }

        // ---------- find ----------
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                bool rooted = name.StartsWith("/");
                string[] parts = name.Trim('/').Split('/');
                foreach (var go in s_Scene.ToArray())
                {
                    if (go.m_Destroyed || !go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                    Transform t = go.transform; bool ok = true;
                    for (int i = parts.Length - 2; i >= 0; i--)
                    {
                        t = t.m_Parent;
                        if (t == null || t.name != parts[i]) { ok = false; break; }
                    }
                    if (ok && (!rooted || t.m_Parent == null)) return go;
                }
                return null;
            }
            foreach (var go in s_Scene.ToArray()) if (!go.m_Destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in s_Scene.ToArray()) if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var r = new List<GameObject>();
            foreach (var go in s_Scene.ToArray()) if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy) r.Add(go);
            return r.ToArray();
        }
        /// All live scene GameObjects, active or not (for other stand-in parts and the host).
        public static GameObject[] AllSceneObjects() { return s_Scene.ToArray(); }

        // ---------- primitives ----------
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mf = go.AddComponent(FindType("UnityEngine.MeshFilter"));
            var mesh = PrimitiveMeshes.Make(type);
            mf?.GetType().GetProperty("sharedMesh")?.SetValue(mf, mesh);
            var mr = go.AddComponent(FindType("UnityEngine.MeshRenderer")) as Renderer;
            if (mr != null) { var mat = new Material(Shader.Find("Standard")); mat.name = "Default-Material"; mr.sharedMaterial = mat; }   // as Unity's primitives
            string col = type == PrimitiveType.Sphere ? "SphereCollider" : type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? "CapsuleCollider"
                : type == PrimitiveType.Cube ? "BoxCollider" : "MeshCollider";
            // If the collider type cannot be found by name, the primitive is returned without a
            // collider. Unity always adds the collider that matches the primitive.
            var ct = FindType("UnityEngine." + col);
            if (ct != null)
            {
                var cc = go.AddComponent(ct);
                if (col == "MeshCollider") cc.GetType().GetField("sharedMesh")?.SetValue(cc, mesh);
            }
            return go;
        }
    }

    public struct LayerMask
    {
        // Built-in layers plus the project's named layers (indices as the scripts' literals suggest: Interactive 8, where the
        // builders put the assets and VRControls hits them; Unfaded 14, Editor 27).
        static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Interactive", "",
            "", "", "", "", "Unfaded", "", "", "", "", "", "", "", "", "", "", "", "", "Editor", "", "", "", "" };
        int m_Mask;
        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static implicit operator int(LayerMask m) { return m.m_Mask; }
        public static implicit operator LayerMask(int i) { return new LayerMask { m_Mask = i }; }
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < s_Names.Length; i++) if (s_Names[i] == layerName && layerName != "") return i;
            return -1;
        }
        public static string LayerToName(int layer) { return layer >= 0 && layer < s_Names.Length ? s_Names[layer] : ""; }
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }
}
