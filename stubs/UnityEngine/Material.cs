// Stand-in for UnityEngine.Material and Shader: named properties kept in a table, keywords, render queue.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly List<string> s_Names = new List<string>();
        public int renderQueue = 2000;
        /// <summary>
        /// Fixed at true in this stub, whereas Unity reports whether the shader can run on the
        /// current graphics device.
        /// </summary>
        public bool isSupported { get { return true; } }

        // Every shader name resolves: nothing is compiled, so none can be missing.
        public static Shader Find(string name)
        {
            name = name ?? "";
            Shader s;
            if (!s_Shaders.TryGetValue(name, out s)) { s = new Shader(); s.name = name; s_Shaders[name] = s; }
            return s;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!s_Ids.TryGetValue(name, out id)) { id = s_Names.Count; s_Names.Add(name); s_Ids[name] = id; }
            return id;
        }
        internal static string IDToProperty(int id) { return s_Names[id]; }

        public static void SetGlobalColor(string name, Color value) { Globals[name] = value; }
        public static void SetGlobalFloat(string name, float value) { Globals[name] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { Globals[name] = value; }
        public static void SetGlobalTexture(string name, Texture value) { Globals[name] = value; }
        internal static readonly Dictionary<string, object> Globals = new Dictionary<string, object>();
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();
        Shader m_Shader;
        int m_RenderQueue = -1;

        public Material(Shader shader)
        {
            m_Shader = shader ?? Shader.Find("");
            name = "";
            m_Props["_Color"] = Color.white;
            m_Props["_MainTex"] = null;
        }

        public Material(Material source)
        {
            name = source.name;
            m_Shader = source.m_Shader;
            CopyPropertiesFromMaterial(source);
        }

        /// <summary>
        /// The string is looked up as a shader name in this stub; Unity's constructor of this shape
        /// took shader source text.
        /// </summary>
        public Material(string contents) : this(Shader.Find(contents)) { }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public int renderQueue { get { return m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader != null ? m_Shader.renderQueue : 2000); } set { m_RenderQueue = value; } }
        public string[] shaderKeywords { get { return new List<string>(m_Keywords).ToArray(); } set { m_Keywords.Clear(); if (value != null) foreach (string k in value) m_Keywords.Add(k); } }
        /// <summary>
        /// Fixed at 1 in this stub, whereas Unity reports the number of passes the shader defines.
        /// </summary>
        public int passCount { get { return 1; } }
        // Activates a pass for GL drawing: nothing is drawn.
        public bool SetPass(int pass) { return pass >= 0 && pass < passCount; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        /// <summary>
        /// Only names already stored in this material's table count, so a new material has just
        /// _Color and _MainTex; Unity instead checks the properties declared by the shader.
        /// </summary>
        public bool HasProperty(string name) { return name != null && m_Props.ContainsKey(name); }
        public bool HasProperty(int nameID) { return HasProperty(Shader.IDToProperty(nameID)); }

        T Get<T>(string name, T fallback) { object o; return name != null && m_Props.TryGetValue(name, out o) && o is T ? (T)o : fallback; }

        public void SetColor(string name, Color value) { m_Props[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.IDToProperty(nameID), value); }
        public Color GetColor(string name)
        {
            object o;
            if (name != null && m_Props.TryGetValue(name, out o)) { if (o is Color) return (Color)o; if (o is Vector4) { Vector4 v = (Vector4)o; return new Color(v.x, v.y, v.z, v.w); } }
            return new Color(0, 0, 0, 0);
        }
        public Color GetColor(int nameID) { return GetColor(Shader.IDToProperty(nameID)); }

        public void SetVector(string name, Vector4 value) { m_Props[name] = value; }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IDToProperty(nameID), value); }
        public Vector4 GetVector(string name)
        {
            object o;
            if (name != null && m_Props.TryGetValue(name, out o)) { if (o is Vector4) return (Vector4)o; if (o is Color) { Color c = (Color)o; return new Vector4(c.r, c.g, c.b, c.a); } }
            return Vector4.zero;
        }
        public Vector4 GetVector(int nameID) { return GetVector(Shader.IDToProperty(nameID)); }

        public void SetFloat(string name, float value) { m_Props[name] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToProperty(nameID), value); }
        public float GetFloat(string name) { object o; return name != null && m_Props.TryGetValue(name, out o) && o is float ? (float)o : 0f; }
        public float GetFloat(int nameID) { return GetFloat(Shader.IDToProperty(nameID)); }

        public void SetInt(string name, int value) { m_Props[name] = (float)value; }
        public void SetInt(int nameID, int value) { SetInt(Shader.IDToProperty(nameID), value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return GetInt(Shader.IDToProperty(nameID)); }

        public void SetTexture(string name, Texture value) { m_Props[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IDToProperty(nameID), value); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.IDToProperty(nameID)); }

        public void SetTextureOffset(string name, Vector2 value) { m_Offsets[name] = value; if (!m_Props.ContainsKey(name)) m_Props[name] = null; }
        public Vector2 GetTextureOffset(string name) { Vector2 v; return m_Offsets.TryGetValue(name, out v) ? v : Vector2.zero; }
        public void SetTextureScale(string name, Vector2 value) { m_Scales[name] = value; if (!m_Props.ContainsKey(name)) m_Props[name] = null; }
        public Vector2 GetTextureScale(string name) { Vector2 v; return m_Scales.TryGetValue(name, out v) ? v : Vector2.one; }

        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }
        public void SetOverrideTag(string tag, string value) { m_Props["tag:" + tag] = value; }
        /// <summary>
        /// searchFallbacks is ignored and only tags set with SetOverrideTag are found, whereas
        /// Unity also reads the tags written in the shader.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") { return Get<string>("tag:" + tag, defaultValue); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            foreach (KeyValuePair<string, object> kv in mat.m_Props) m_Props[kv.Key] = kv.Value;
            foreach (KeyValuePair<string, Vector2> kv in mat.m_Offsets) m_Offsets[kv.Key] = kv.Value;
            foreach (KeyValuePair<string, Vector2> kv in mat.m_Scales) m_Scales[kv.Key] = kv.Value;
            foreach (string k in mat.m_Keywords) m_Keywords.Add(k);
            m_RenderQueue = mat.m_RenderQueue;
        }

        public void Lerp(Material start, Material end, float t)
        {
            foreach (KeyValuePair<string, object> kv in start.m_Props)
            {
                object e;
                if (!end.m_Props.TryGetValue(kv.Key, out e)) continue;
                if (kv.Value is Color && e is Color) m_Props[kv.Key] = Color.Lerp((Color)kv.Value, (Color)e, t);
                else if (kv.Value is float && e is float) m_Props[kv.Key] = Mathf.Lerp((float)kv.Value, (float)e, t);
            }
        }
    }
}
