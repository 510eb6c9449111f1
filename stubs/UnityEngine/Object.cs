// Stand-in for UnityEngine.Object: names, instance ids, Unity null semantics, Destroy, Instantiate (deep clone), Find*.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public partial class Object
    {
        static int s_NextId;
        readonly int m_InstanceID = System.Threading.Interlocked.Decrement(ref s_NextId);
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value ?? ""; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return m_InstanceID; }
        public override int GetHashCode() { return m_InstanceID; }
        public override bool Equals(object other) { return other is Object o ? this == o : (other == null && m_Destroyed); }
        public override string ToString() { return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        // ---------- Destroy ----------
        struct PendingDestroy { public Object obj; public float time; }
        static readonly List<PendingDestroy> s_Pending = new List<PendingDestroy>();

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            s_Pending.Add(new PendingDestroy { obj = obj, time = Time.time + Math.Max(0f, t) });
        }
        public static void DestroyImmediate(Object obj) { DestroyNow(obj); }
        /// <summary>
        /// allowDestroyingAssets is ignored here and any object is destroyed the same way, while
        /// Unity refuses to destroy an asset unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyNow(obj); }
        public static void DestroyObject(Object obj) { Destroy(obj); }
        public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }

        internal static void ProcessPendingDestroys()
        {
            if (s_Pending.Count == 0) return;
            float now = Time.time;
            var due = new List<Object>();
            for (int i = 0; i < s_Pending.Count; i++)
                if (s_Pending[i].time <= now) { due.Add(s_Pending[i].obj); s_Pending.RemoveAt(i); i--; }
            foreach (var o in due) DestroyNow(o);
        }
        internal static void ClearPendingDestroys() { s_Pending.Clear(); }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c)
            {
                if (c is Transform && c.gameObject != null && !c.gameObject.m_Destroyed)
                {
                    Debug.LogError("Destroying the transform component is not allowed. Destroy the GameObject instead.");
                    return;
                }
                c.DestroyComponent();
            }
            else { obj.OnEngineDestroy(); obj.m_Destroyed = true; }
        }
        /// Hook for engine stand-in objects (Material, Texture...) that free something on Destroy.
        internal virtual void OnEngineDestroy() { }

        // ---------- DontDestroyOnLoad ----------
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // Here a child object marks its root as kept across loads; Unity applies
            // DontDestroyOnLoad only to root GameObjects or components on them, and logs a warning
            // otherwise.
            go.transform.root.gameObject.m_DontDestroy = true;
        }

        // ---------- Find ----------
        public static Object FindObjectOfType(Type type)
        {
            var all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var all = FindObjectsOfType(typeof(T));
            var r = new T[all.Length];
            for (int i = 0; i < r.Length; i++) r[i] = (T)all[i];
            return r;
        }
        /// Live scene objects of a type: active GameObjects, or components on active GameObjects.
        public static Object[] FindObjectsOfType(Type type)
        {
            var r = new List<Object>();
            bool wantGo = type.IsAssignableFrom(typeof(GameObject));
            bool wantComp = typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object);
            foreach (var go in GameObject.s_Scene.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                if (wantGo) r.Add(go);
                if (wantComp) foreach (var c in go.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) r.Add(c);
            }
            // as in Unity, the array is of the type asked for: callers cast it, e.g. (GameObject[])
            var a = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), r.Count);
            r.CopyTo(a);
            return a;
        }
        /// <summary>
        /// Gives the same result as FindObjectsOfType: only live objects in active hierarchies.
        /// Unity's version also returns inactive objects, assets and hidden objects.
        /// </summary>
        public static Object[] FindObjectsOfTypeAll(Type type) { return FindObjectsOfType(type); }

        // ---------- Instantiate ----------
        public static Object Instantiate(Object original) { return CloneRoot(original, null, false, false, default, default); }
        public static Object Instantiate(Object original, Transform parent) { return CloneRoot(original, parent, false, false, default, default); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return CloneRoot(original, parent, instantiateInWorldSpace, false, default, default); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return CloneRoot(original, null, false, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return CloneRoot(original, parent, false, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        static Object CloneRoot(Object original, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var map0 = new Dictionary<Object, Object>();
                var copy = (Object)CreateBlank(original.GetType());
                map0[original] = copy;
                CopyFields(original, copy, original.GetType(), typeof(Object), map0, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTreeShell(srcGo, map);
            foreach (var kv in map)
                if (kv.Key is Component sc) CopyComponentFields(sc, (Component)kv.Value, map);
            clone.name = srcGo.name + "(Clone)";
            Transform st = srcGo.transform, ct = clone.transform;
            ct.m_LocalPosition = st.m_LocalPosition; ct.m_LocalRotation = st.m_LocalRotation; ct.m_LocalScale = st.m_LocalScale;
            if (setPose || parent != null)
            {
                Vector3 wp = setPose ? pos : st.position; Quaternion wr = setPose ? rot : st.rotation;
                if (parent != null) ct.SetParentRaw(parent);
                if (setPose || worldStays) { ct.position = wp; ct.rotation = wr; }
                if (worldStays && parent != null && !setPose) ct.SetLossyScale(st.lossyScale);
            }
            else if (st.parent != null) { ct.m_LocalPosition = st.position; ct.m_LocalRotation = st.rotation; ct.m_LocalScale = st.lossyScale; }
            clone.RegisterTree();
            if (clone.activeInHierarchy) clone.ActivateTree();
            Object result = original is GameObject ? clone : map[original];
            return result;
        }

        static GameObject CloneTreeShell(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src, true);
            map[src] = go;
            foreach (var c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                var nc = (Component)CreateBlank(c.GetType());
                map[c] = nc;
                go.AttachRaw(nc);
            }
            foreach (var ch in src.transform.m_Children)
            {
                var cg = CloneTreeShell(ch.gameObject, map);
                cg.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cg.transform);
            }
            return go;
        }

        static object CreateBlank(Type t)
        {
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) { try { return ctor.Invoke(null); } catch (TargetInvocationException) { } }
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        static void CopyComponentFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            dst.name = src.name;
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            if (src is Transform ts)
            {
                var td = (Transform)dst;
                td.m_LocalPosition = ts.m_LocalPosition; td.m_LocalRotation = ts.m_LocalRotation; td.m_LocalScale = ts.m_LocalScale;
            }
            Type stop = src is Transform ? typeof(Transform) : src is MonoBehaviour ? typeof(MonoBehaviour) : src is Behaviour ? typeof(Behaviour) : typeof(Component);
            CopyFields(src, dst, src.GetType(), stop, map, 0);
        }

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static void CopyFields(object src, object dst, Type t, Type stop, Dictionary<Object, Object> map, int depth)
        {
            for (; t != null && t != stop && t != typeof(object); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && !engine) continue;
                    if (!engine)
                    {
                        if (f.IsNotSerialized) continue;
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        if (!IsSerializableType(f.FieldType, 0)) continue;
                    }
                    f.SetValue(dst, CopyValue(f.GetValue(src), engine, map, depth));
                }
            }
        }

        // Unity's serializer on a new script component: its serialized fields (public or [SerializeField], of a serializable
        // type) that are still null get their defaults: "" for a string, an empty array or list, a new [Serializable] class
        // (whose own fields get the same).
        internal static void FillSerializedDefaults(object obj, int depth)
        {
            for (Type t = obj.GetType(); t != null && t != typeof(object) && !IsEngineType(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type ft = f.FieldType;
                    if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                    if (ft.IsValueType || typeof(Object).IsAssignableFrom(ft) || !IsSerializableType(ft, 0)) continue;
                    object v = f.GetValue(obj);
                    if (v == null)
                    {
                        bool list = ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>);
                        if (ft == typeof(string)) v = "";
                        else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                        else if (list || (depth < 7 && ft.IsSerializable && !ft.IsGenericType && ft.GetConstructor(Type.EmptyTypes) != null)) v = Activator.CreateInstance(ft);
                        else continue;
                        f.SetValue(obj, v);
                    }
                    if (depth < 7 && !(v is string) && !(v is IList)) FillSerializedDefaults(v, depth + 1);
                }
        }

        static bool IsSerializableType(Type t, int nest)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            if (t.IsArray) return nest == 0 && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return nest == 0 && IsSerializableType(t.GetGenericArguments()[0], 1);
            if (IsEngineType(t)) return !t.IsInterface;
            if (t.IsAbstract || t.IsInterface || t.IsGenericType) return false;
            return t.IsSerializable;
        }

        static object CopyValue(object v, bool engine, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || typeof(Delegate).IsAssignableFrom(t)) return v;
            if (depth > 7) return v;
            if (v is Array a)
            {
                if (a.Rank != 1) return a.Clone();
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), engine, map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, engine, map, depth + 1));
                return nl;
            }
            if (v is IDictionary d)
            {
                if (!engine) return v;
                var nd = (IDictionary)CreateBlank(t);
                foreach (DictionaryEntry e in d) nd[e.Key] = CopyValue(e.Value, engine, map, depth + 1);
                return nd;
            }
            if (t.IsValueType) return v;
            bool eng = IsEngineType(t);
            if (eng && HasBase(t, "UnityEventBase")) return CreateBlank(t);
            if (!eng && !t.IsSerializable) return v;
            if (eng && (v is IEnumerable || t.IsAbstract)) return v;
            var copy = CreateBlank(t);
            CopyFields(v, copy, t, typeof(object), map, depth + 1);
            return copy;
        }

        static bool HasBase(Type t, string name)
        {
            for (; t != null; t = t.BaseType) if (t.Name == name) return true;
            return false;
        }
    }
}
