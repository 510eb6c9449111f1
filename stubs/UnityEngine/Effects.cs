// Stand-in for Unity's lighting and effects types (Light, Skybox, RenderSettings, QualitySettings, GL, Graphics, Gizmos, TextMesh, ParticleSystem, LODGroup, Projector, CullingGroup): state only.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f, range = 10f, spotAngle = 30f, bounceIntensity = 1f, shadowStrength = 1f;
        public LightShadows shadows = LightShadows.None;
        public LightRenderMode renderMode;
        public int cullingMask = -1;
        public Texture cookie;
    }

    public class Skybox : Behaviour { public Material material; }

    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public sealed class RenderSettings : Object
    {
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color ambientSkyColor = new Color(0.2f, 0.2f, 0.2f, 1f), ambientEquatorColor = new Color(0.2f, 0.2f, 0.2f, 1f), ambientGroundColor = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static float ambientIntensity = 1f;
        public static AmbientMode ambientMode = AmbientMode.Skybox;
        public static Material skybox;
        public static bool fog;
        public static Color fogColor = Color.gray;
        public static float fogDensity = 0.01f, fogStartDistance, fogEndDistance = 300f;
        public static FogMode fogMode = FogMode.ExponentialSquared;
        public static Light sun;
    }

    public sealed class QualitySettings : Object
    {
        static int s_Level = 3;
        public static readonly string[] names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int GetQualityLevel() { return s_Level; }
        /// <summary>
        /// Records only the clamped index, so the static settings below keep their values, whereas
        /// Unity applies the chosen level's settings, such as shadow distance and anti-aliasing.
        /// </summary>
        public static void SetQualityLevel(int index) { s_Level = Mathf.Clamp(index, 0, names.Length - 1); }
        /// <summary>
        /// applyExpensiveChanges is ignored, since no settings are applied at all.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { SetQualityLevel(index); }
        public static void IncreaseLevel() { SetQualityLevel(s_Level + 1); }
        public static void DecreaseLevel() { SetQualityLevel(s_Level - 1); }
        public static int vSyncCount = 1, antiAliasing, pixelLightCount = 4, masterTextureLimit;
        public static float shadowDistance = 150f, lodBias = 1f;
        public static ShadowQuality shadows = ShadowQuality.All;
    }
    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }

    // Immediate-mode drawing: nothing is drawn; begin/end pairing is kept.
    public sealed class GL
    {
        public const int LINES = 1, LINE_STRIP = 2, TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7;
        static int s_Depth, s_Mode = -1;
        public static void PushMatrix() { s_Depth++; }
        public static void PopMatrix() { if (s_Depth > 0) s_Depth--; }
        public static void LoadOrtho() { }
        public static void LoadIdentity() { }
        public static void LoadPixelMatrix() { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { s_Mode = mode; }
        public static void End() { s_Mode = -1; }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Vertex(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static bool wireframe;
    }

    public sealed class Graphics
    {
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
        /// <summary>
        /// Leaves dest unchanged; Unity copies source into dest, through the material's shader in
        /// the overload that takes one.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public sealed class Gizmos
    {
        public static Color color = UnityEngine.Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
    }

    public sealed class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
        public float characterSize = 1f, lineSpacing = 1f, tabSize = 4f, offsetZ;
        public TextAnchor anchor = TextAnchor.UpperLeft;
        public TextAlignment alignment = TextAlignment.Left;
        public FontStyle fontStyle = FontStyle.Normal;
        public bool richText = true;
        public Font font;
    }

    // ---- particles ----
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public struct MinMaxCurve
    {
        public float constant, constantMin, constantMax;
        public MinMaxCurve(float constant) { this.constant = constantMin = constantMax = constant; }
        public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
    }

    public struct MinMaxGradient
    {
        public Color color, colorMin, colorMax;
        public Gradient gradient;
        public MinMaxGradient(Color color) { this.color = colorMin = colorMax = color; gradient = null; }
        public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
    }

    public sealed partial class ParticleSystem : Component
    {
        internal float m_Duration = 5f, m_SimulationSpeed = 1f, m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartSize = 1f;
        internal bool m_Loop = true, m_Emitting = true;
        internal int m_MaxParticles = 1000;
        internal MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        internal ParticleSystemSimulationSpace m_Space;
        float m_PlayStart = -1f, m_PausedAt = -1f;
        int m_Count;

        public struct MainModule
        {
            readonly ParticleSystem p;
            internal MainModule(ParticleSystem p) { this.p = p; }
            public float duration { get { return p.m_Duration; } set { p.m_Duration = value; } }
            public bool loop { get { return p.m_Loop; } set { p.m_Loop = value; } }
            public float simulationSpeed { get { return p.m_SimulationSpeed; } set { p.m_SimulationSpeed = value; } }
            public MinMaxGradient startColor { get { return p.m_StartColor; } set { p.m_StartColor = value; } }
            /// <summary>
            /// Only the constant is kept, so a range given through constantMin and constantMax is
            /// lost; Unity keeps the curve's mode and can pick random values between two constants.
            /// </summary>
            public MinMaxCurve startSize { get { return p.m_StartSize; } set { p.m_StartSize = value.constant; } }
            public MinMaxCurve startSpeed { get { return p.m_StartSpeed; } set { p.m_StartSpeed = value.constant; } }
            public MinMaxCurve startLifetime { get { return p.m_StartLifetime; } set { p.m_StartLifetime = value.constant; } }
            public int maxParticles { get { return p.m_MaxParticles; } set { p.m_MaxParticles = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return p.m_Space; } set { p.m_Space = value; } }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem p;
            internal EmissionModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get { return p.m_Emitting; } set { p.m_Emitting = value; } }
            /// <summary>
            /// A plain field of the returned copy, so a value set here is not kept by the system,
            /// while Unity's module properties write through to the particle system.
            /// </summary>
            public MinMaxCurve rateOverTime;
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public bool enableEmission { get { return m_Emitting; } set { m_Emitting = value; } }
        public Color startColor { get { return m_StartColor.color; } set { m_StartColor = value; } }
        public float startSize { get { return m_StartSize; } set { m_StartSize = value; } }
        public float startSpeed { get { return m_StartSpeed; } set { m_StartSpeed = value; } }
        public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
        public float duration { get { return m_Duration; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float playbackSpeed { get { return m_SimulationSpeed; } set { m_SimulationSpeed = value; } }

        float Elapsed { get { return m_PlayStart < 0f ? 0f : ((m_PausedAt >= 0f ? m_PausedAt : Time.time) - m_PlayStart) * m_SimulationSpeed; } }
        // Plays for its duration plus the particles' lifetime unless looping.
        public bool isPlaying { get { return m_PlayStart >= 0f && m_PausedAt < 0f && (m_Loop || Elapsed < m_Duration + m_StartLifetime); } }
        public bool isPaused { get { return m_PausedAt >= 0f; } }
        public bool isStopped { get { return m_PlayStart < 0f || (!m_Loop && Elapsed >= m_Duration + m_StartLifetime); } }
        public bool isEmitting { get { return isPlaying && m_Emitting && (m_Loop || Elapsed < m_Duration); } }
        /// <summary>
        /// No particles are simulated or expire: the count rises only through Emit, up to
        /// maxParticles, falls to zero on Stop or Clear, and reads zero whenever the system is not
        /// playing.
        /// </summary>
        public int particleCount { get { return isPlaying ? System.Math.Max(m_Count, 0) : 0; } }
        public float time { get { return m_Loop ? Elapsed % m_Duration : Mathf.Min(Elapsed, m_Duration); } }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            if (m_PausedAt >= 0f) { m_PlayStart += Time.time - m_PausedAt; m_PausedAt = -1f; }
            else if (!isPlaying) m_PlayStart = Time.time;
            if (withChildren) foreach (ParticleSystem c in Children()) c.Play(false);
        }
        public void Stop() { Stop(true); }
        /// <summary>
        /// Always clears the count and the play state at once, and the stopBehavior overload
        /// ignores its argument; Unity's default Stop only stops emitting and lets live particles
        /// finish.
        /// </summary>
        public void Stop(bool withChildren) { m_PlayStart = -1f; m_PausedAt = -1f; m_Count = 0; if (withChildren) foreach (ParticleSystem c in Children()) c.Stop(false); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { Stop(withChildren); }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { if (isPlaying) m_PausedAt = Time.time; if (withChildren) foreach (ParticleSystem c in Children()) c.Pause(false); }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { m_Count = 0; if (withChildren) foreach (ParticleSystem c in Children()) c.Clear(false); }
        public void Emit(int count) { m_Count = System.Math.Min(m_MaxParticles, m_Count + count); if (m_PlayStart < 0f) m_PlayStart = Time.time; }
        public bool IsAlive() { return isPlaying; }
        /// <summary>
        /// withChildren is ignored and only this system's state is checked; Unity also counts
        /// children that are still alive.
        /// </summary>
        public bool IsAlive(bool withChildren) { return isPlaying; }

        IEnumerable<ParticleSystem> Children()
        {
            foreach (ParticleSystem c in GetComponentsInChildren<ParticleSystem>()) if (c != this) yield return c;
        }
    }

    public sealed class ParticleSystemRenderer : Renderer { }

    // ---- LOD / projector / culling ----
    public struct LOD
    {
        public float screenRelativeTransitionHeight, fadeTransitionWidth;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers) { this.screenRelativeTransitionHeight = screenRelativeTransitionHeight; this.renderers = renderers; fadeTransitionWidth = 0f; }
    }

    public class LODGroup : Component
    {
        LOD[] m_Lods = new LOD[0];
        public bool enabled = true;
        public float size = 1f;
        public Vector3 localReferencePoint;
        public int lodCount { get { return m_Lods.Length; } }
        public LOD[] GetLODs() { return (LOD[])m_Lods.Clone(); }
        public void SetLODs(LOD[] lods) { m_Lods = lods == null ? new LOD[0] : (LOD[])lods.Clone(); }
        public void RecalculateBounds() { }
        /// <summary>
        /// Both do nothing here; Unity's ForceLOD pins the group to the given level, and a negative
        /// index returns it to automatic choice.
        /// </summary>
        public void ForceLOD(int index) { }
    }

    public class Projector : Behaviour
    {
        public float nearClipPlane = 0.1f, farClipPlane = 100f, fieldOfView = 60f, aspectRatio = 1f, orthographicSize = 10f;
        public bool orthographic;
        public int ignoreLayers;
        public Material material;
    }

    public struct CullingGroupEvent
    {
        public int index;
        public bool isVisible, wasVisible;
        public int currentDistance, previousDistance;
        public bool hasBecomeVisible { get { return isVisible && !wasVisible; } }
        public bool hasBecomeInvisible { get { return !isVisible && wasVisible; } }
    }

    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;
        public BoundingSphere(Vector3 pos, float rad) { position = pos; radius = rad; }
    }

    public class CullingGroup : System.IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);
        public StateChanged onStateChanged;
        public Camera targetCamera;
        public bool enabled = true;
        BoundingSphere[] m_Spheres = new BoundingSphere[0];
        int m_Count;
        public void SetBoundingSpheres(BoundingSphere[] array) { m_Spheres = array ?? new BoundingSphere[0]; }
        public void SetBoundingSphereCount(int count) { m_Count = count; }
        /// <summary>
        /// No culling is done: any index below the count reports visible, onStateChanged is never
        /// raised and the spheres are never read; Unity tests each sphere against targetCamera.
        /// </summary>
        public bool IsVisible(int index) { return index < m_Count; }
        public void Dispose() { m_Spheres = new BoundingSphere[0]; m_Count = 0; }
    }
}
