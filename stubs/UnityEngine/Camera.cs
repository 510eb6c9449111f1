// Stand-in for UnityEngine.Camera: real perspective/orthographic projection from the transform, nothing rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }

    public class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();

        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public int eventMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public DepthTextureMode depthTextureMode;
        public StereoTargetEyeMask stereoTargetEye = StereoTargetEyeMask.Both;
        public bool useOcclusionCulling = true, allowHDR, allowMSAA = true;
        public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;

        float m_Aspect = -1f;
        float[] m_CustomProj;

        public Camera() { s_All.Add(this); if (!s_Hooked) { s_Hooked = true; EngineHost.BeforeGUI += RenderAll; } }
        static bool s_Hooked;

        // The render step of the frame (after LateUpdate, before OnGUI): nothing is drawn, but camera scripts get their render messages, cameras in depth order.
        static void RenderAll()
        {
            Camera[] cams = allCameras;
            System.Array.Sort(cams, (a, b) => a.depth.CompareTo(b.depth));
            foreach (Camera c in cams) c.Render();
        }

        static bool Live(Camera c) { return c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy; }

        public static Camera main
        {
            get
            {
                s_All.RemoveAll(c => c == null);
                foreach (Camera c in s_All) if (Live(c) && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }
        static Camera s_Current;
        public static Camera current { get { return s_Current; } }
        public static Camera[] allCameras { get { s_All.RemoveAll(c => c == null); return s_All.FindAll(Live).ToArray(); } }
        public static int allCamerasCount { get { return allCameras.Length; } }
        public static int GetAllCameras(Camera[] cameras) { Camera[] a = allCameras; int n = System.Math.Min(a.Length, cameras.Length); System.Array.Copy(a, cameras, n); return n; }

        internal static int ScreenWidth { get { return Screen.width; } }
        internal static int ScreenHeight { get { return Screen.height; } }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : ScreenWidth, h = targetTexture != null ? targetTexture.height : ScreenHeight;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
            set
            {
                float w = targetTexture != null ? targetTexture.width : ScreenWidth, h = targetTexture != null ? targetTexture.height : ScreenHeight;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }
        public float aspect
        {
            get { if (m_Aspect > 0f) return m_Aspect; Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; }
            set { m_Aspect = value; }
        }
        public void ResetAspect() { m_Aspect = -1f; }

        // ---- matrices (row-major float[16] internally) ----
        float[] Proj()
        {
            if (m_CustomProj != null) return m_CustomProj;
            float n = nearClipPlane, f = farClipPlane, a = aspect;
            float[] m = new float[16];
            if (orthographic)
            {
                m[0] = 1f / (orthographicSize * a); m[5] = 1f / orthographicSize;
                m[10] = -2f / (f - n); m[11] = -(f + n) / (f - n); m[15] = 1f;
            }
            else
            {
                float t = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                m[0] = t / a; m[5] = t; m[10] = -(f + n) / (f - n); m[11] = -2f * f * n / (f - n); m[14] = -1f;
            }
            return m;
        }

        static Matrix4x4 ToMatrix(float[] r) { Matrix4x4 m = new Matrix4x4(); for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) m[i + j * 4] = r[i * 4 + j]; return m; }
        static float[] FromMatrix(Matrix4x4 m) { float[] r = new float[16]; for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) r[i * 4 + j] = m[i + j * 4]; return r; }

        static float[] Invert(float[] a)
        {
            float[] m = (float[])a.Clone(), inv = new float[16];
            for (int i = 0; i < 4; i++) inv[i * 5] = 1f;
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++) if (System.Math.Abs(m[r * 4 + c]) > System.Math.Abs(m[p * 4 + c])) p = r;
                if (m[p * 4 + c] == 0f) return new float[16];
                for (int k = 0; k < 4; k++) { float t = m[c * 4 + k]; m[c * 4 + k] = m[p * 4 + k]; m[p * 4 + k] = t; t = inv[c * 4 + k]; inv[c * 4 + k] = inv[p * 4 + k]; inv[p * 4 + k] = t; }
                float d = m[c * 4 + c];
                for (int k = 0; k < 4; k++) { m[c * 4 + k] /= d; inv[c * 4 + k] /= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    float f = m[r * 4 + c];
                    for (int k = 0; k < 4; k++) { m[r * 4 + k] -= f * m[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; }
                }
            }
            return inv;
        }

        static Vector4 Mul(float[] m, Vector4 v)
        {
            return new Vector4(m[0] * v.x + m[1] * v.y + m[2] * v.z + m[3] * v.w, m[4] * v.x + m[5] * v.y + m[6] * v.z + m[7] * v.w,
                               m[8] * v.x + m[9] * v.y + m[10] * v.z + m[11] * v.w, m[12] * v.x + m[13] * v.y + m[14] * v.z + m[15] * v.w);
        }

        // View space is right-handed, looking down -z (as Unity's worldToCameraMatrix).
        Vector3 ToView(Vector3 world) { Vector3 l = Quaternion.Inverse(transform.rotation) * (world - transform.position); return new Vector3(l.x, l.y, -l.z); }
        Vector3 FromView(Vector3 view) { return transform.position + transform.rotation * new Vector3(view.x, view.y, -view.z); }

        public Matrix4x4 projectionMatrix { get { return ToMatrix(Proj()); } set { m_CustomProj = FromMatrix(value); } }
        public void ResetProjectionMatrix() { m_CustomProj = null; }
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Vector3 o = ToView(Vector3.zero), x = ToView(Vector3.right) - o, y = ToView(Vector3.up) - o, z = ToView(Vector3.forward) - o;
                return ToMatrix(new float[] { x.x, y.x, z.x, o.x, x.y, y.y, z.y, o.y, x.z, y.z, z.z, o.z, 0, 0, 0, 1 });
            }
        }
        public Matrix4x4 cameraToWorldMatrix
        {
            get
            {
                Vector3 o = FromView(Vector3.zero), x = FromView(Vector3.right) - o, y = FromView(Vector3.up) - o, z = FromView(Vector3.forward) - o;
                return ToMatrix(new float[] { x.x, y.x, z.x, o.x, x.y, y.y, z.y, o.y, x.z, y.z, z.z, o.z, 0, 0, 0, 1 });
            }
        }

        // ---- conversions ----
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = ToView(position);
            Vector4 c = Mul(Proj(), new Vector4(v.x, v.y, v.z, 1f));
            float w = c.w == 0f ? 1e-6f : c.w;
            return new Vector3(c.x / w * 0.5f + 0.5f, c.y / w * 0.5f + 0.5f, -v.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 p) { Rect r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { Rect r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        // Point of the viewport line at view depth, plus the near/far ends of that line in view space.
        void ViewportLine(Vector3 vp, out Vector3 nearV, out Vector3 farV)
        {
            float[] inv = Invert(Proj());
            float nx = vp.x * 2f - 1f, ny = vp.y * 2f - 1f;
            Vector4 a = Mul(inv, new Vector4(nx, ny, -1f, 1f)), b = Mul(inv, new Vector4(nx, ny, 1f, 1f));
            nearV = new Vector3(a.x / a.w, a.y / a.w, a.z / a.w); farV = new Vector3(b.x / b.w, b.y / b.w, b.z / b.w);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 n, f;
            ViewportLine(position, out n, out f);
            float dz = f.z - n.z;
            float t = dz == 0f ? 0f : (-position.z - n.z) / dz;
            return FromView(n + (f - n) * t);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 n, f;
            ViewportLine(position, out n, out f);
            Vector3 wn = FromView(n), wf = FromView(f);
            return new Ray(wn, (wf - wn).normalized);
        }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        /// <summary>
        /// Draws nothing and sends only OnPreCull, OnPreRender and OnPostRender to the camera's own
        /// GameObject; Unity also renders into the target and sends further messages such as
        /// OnRenderImage.
        /// </summary>
        public void Render()
        {
            if (gameObject == null) return;
            Camera prev = s_Current; s_Current = this;
            try
            {
                gameObject.SendMessage("OnPreCull", SendMessageOptions.DontRequireReceiver);
                gameObject.SendMessage("OnPreRender", SendMessageOptions.DontRequireReceiver);
                gameObject.SendMessage("OnPostRender", SendMessageOptions.DontRequireReceiver);
            }
            finally { s_Current = prev; }
        }
        /// <summary>
        /// Empty: no render happens, whereas Unity renders the scene once with the given shader.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag) { }
        /// <summary>
        /// Ignored; Unity would use the shader for all later renders of this camera.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag) { }
        public void ResetReplacementShader() { }
        /// <summary>
        /// Copies a subset: stereoTargetEye, useOcclusionCulling, allowHDR, allowMSAA and
        /// renderingPath keep their own values, while Unity copies all camera settings; position
        /// and rotation are matched as in Unity.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; orthographic = other.orthographic; orthographicSize = other.orthographicSize;
            nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; depth = other.depth; cullingMask = other.cullingMask;
            eventMask = other.eventMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; targetTexture = other.targetTexture;
            rect = other.rect; depthTextureMode = other.depthTextureMode; m_Aspect = other.m_Aspect;
            m_CustomProj = other.m_CustomProj == null ? null : (float[])other.m_CustomProj.Clone();
            transform.position = other.transform.position; transform.rotation = other.transform.rotation;
        }
    }

    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
}
