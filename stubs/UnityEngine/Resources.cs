// Stand-in for UnityEngine.Resources (files under UNITY_RESOURCES or ./Resources; blank placeholders otherwise), TextAsset, ResourceRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text
        {
            get
            {
                int start = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, start, m_Bytes.Length - start);
            }
        }
        public byte[] bytes { get { return m_Bytes; } }
        public override string ToString() { return text; }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset { get { return m_Asset; } }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        internal static void ClearCache() { s_Cache.Clear(); }   // a new run (EngineHost.Reset) loads afresh
        static string Root
        {
            get
            {
                string r = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
                return string.IsNullOrEmpty(r) ? Path.Combine(Directory.GetCurrentDirectory(), "Resources") : r;
            }
        }
        static readonly string[] s_TextExt = { ".txt", ".xml", ".bytes", ".json", ".csv", ".html", ".htm", ".yaml" };
        static readonly string[] s_ImageExt = { ".png", ".jpg", ".jpeg" };

        static string FindFile(string path, Type type)
        {
            string baseName = Path.Combine(Root, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(baseName);
            if (!Directory.Exists(dir)) return null;
            string stem = Path.GetFileName(baseName);
            foreach (var f in Directory.GetFiles(dir))
            {
                if (!string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase)) continue;
                string ext = Path.GetExtension(f).ToLowerInvariant();
                if (Array.IndexOf(s_TextExt, ext) >= 0 && (type == null || type.IsAssignableFrom(typeof(TextAsset)))) return f;
                if (Array.IndexOf(s_ImageExt, ext) >= 0 && (type == null || type.Name == "Texture2D" || type.Name == "Texture" || type == typeof(Object))) return f;
            }
            return null;
        }

        public static Object Load(string path) { return Load(path, null); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            // Load(path) and Load<T>(path) of the type the path stands for give the same asset (as in Unity)
            string key = path.ToLowerInvariant().Replace('\\', '/') + "|" + (systemTypeInstance ?? GuessType(path))?.FullName;
            if (s_Cache.TryGetValue(key, out var cached) && cached) return cached;
            Object o = null;
            try
            {
                string file = FindFile(path, systemTypeInstance);
                if (file != null)
                {
                    string ext = Path.GetExtension(file).ToLowerInvariant();
                    byte[] data = File.ReadAllBytes(file);
                    if (Array.IndexOf(s_ImageExt, ext) >= 0) o = MakeTexture(data);
                    else o = new TextAsset(data);
                }
            }
            catch (Exception e) { Debug.LogWarning("Resources.Load(" + path + "): " + e.Message); }
            // When no file matches, this stub builds a blank asset of the asked or guessed type
            // through Placeholder, unlike Unity, which returns null for a path with no resource
            // behind it.
            if (o == null) o = Placeholder(path, systemTypeInstance ?? GuessType(path));
            if (o == null) return null;
            o.name = Path.GetFileName(path.Replace('\\', '/'));
            s_Cache[key] = o;
            return o;
        }

        static Type GuessType(string path)
        {
            string p = path.ToLowerInvariant();
            if (p.Contains("material")) return GameObject.FindType("UnityEngine.Material");
            if (p.Contains("audio") || p.Contains("sound")) return GameObject.FindType("UnityEngine.AudioClip");
            if (p.Contains("texture") || p.Contains("icon")) return GameObject.FindType("UnityEngine.Texture2D");
            return typeof(GameObject);
        }

        static Object MakeTexture(byte[] data)
        {
            var tt = GameObject.FindType("UnityEngine.Texture2D");
            if (tt == null) return null;
            var tex = (Object)Activator.CreateInstance(tt, 2, 2);
            var load = tt.GetMethod("LoadImage", new[] { typeof(byte[]) });
            if (load != null) load.Invoke(tex, new object[] { data });
            else
            {
                var ic = GameObject.FindType("UnityEngine.ImageConversion");
                ic?.GetMethod("LoadImage", new[] { tt, typeof(byte[]) })?.Invoke(null, new object[] { tex, data });
            }
            return tex;
        }

        /// A blank asset of the asked type: a GameObject outside the scene, or a new default instance.
        static Object Placeholder(string path, Type type)
        {
            if (type == null || type == typeof(Object)) type = typeof(GameObject);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = GameObject.CreateAsset(Path.GetFileName(path.Replace('\\', '/')));
                if (type == typeof(GameObject)) return go;
                return type == typeof(Transform) ? go.transform : go.AddComponent(type);
            }
            if (type.IsAbstract) type = type.Name == "Texture" ? GameObject.FindType("UnityEngine.Texture2D") : null;
            if (type == null) return null;
            try
            {
                if (type.Name == "Texture2D") return (Object)Activator.CreateInstance(type, 2, 2);
                if (type.Name == "Material")
                {
                    var sh = GameObject.FindType("UnityEngine.Shader")?.GetMethod("Find", new[] { typeof(string) })?.Invoke(null, new object[] { "Standard" });
                    var ctor = type.GetConstructor(new[] { GameObject.FindType("UnityEngine.Shader") });
                    if (ctor != null) return (Object)ctor.Invoke(new[] { sh });
                }
                if (type.Name == "AudioClip")
                {
                    var create = type.GetMethod("Create", new[] { typeof(string), typeof(int), typeof(int), typeof(int), typeof(bool) });
                    if (create != null) return (Object)create.Invoke(null, new object[] { path, 44100, 1, 44100, false });
                }
                return (Object)Activator.CreateInstance(type, true);
            }
            catch (Exception) { return null; }
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var all = LoadAll(path, typeof(T));
            var r = new T[all.Length];
            for (int i = 0; i < r.Length; i++) r[i] = (T)all[i];
            return r;
        }
        public static Object[] LoadAll(string path, Type type)
        {
            var r = new List<Object>();
            string dir = Path.Combine(Root, path.Replace('\\', '/'));
            if (!Directory.Exists(dir)) return r.ToArray();
            foreach (var f in Directory.GetFiles(dir))
            {
                string rel = (path.TrimEnd('/', '\\') + "/" + Path.GetFileNameWithoutExtension(f)).TrimStart('/');
                if (FindFile(rel, type == typeof(Object) ? null : type) == null) continue;
                var o = Load(rel, type == typeof(Object) ? null : type);
                if (o != null && type.IsInstanceOfType(o)) r.Add(o);
            }
            return r.ToArray();
        }
        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // In this stub the asset is loaded synchronously and Complete is called before the
            // request is returned, unlike Unity, where the load runs in the background and the
            // request finishes on a later frame.
            var rq = new ResourceRequest { m_Asset = Load(path, type == typeof(Object) ? null : type) };
            rq.Complete();
            return rq;
        }
        /// <summary>
        /// Empty in this stub: the asset stays in s_Cache and later Load calls return it again,
        /// whereas Unity frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        /// <summary>
        /// In this stub it frees nothing and calls Complete before returning the operation, whereas
        /// Unity unloads assets that nothing references and finishes the operation later.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }
}
