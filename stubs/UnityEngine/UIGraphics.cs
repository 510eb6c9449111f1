// Stand-in for UnityEngine.UI graphics (Graphic, Text, Image, RawImage, masks, effects), GraphicRaycaster, CanvasScaler, LayoutElement: state only, nothing drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        internal static readonly HashSet<Graphic> s_All = new HashSet<Graphic>();
        protected Graphic() { s_All.Add(this); }

        protected Color m_Color = Color.white;
        protected Material m_Material;
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual Material material { get { return m_Material; } set { m_Material = value; } }
        /// <summary>
        /// Null in this stub. In Unity, Graphic gives a white texture and Image gives its sprite's
        /// texture; Image does not override this here.
        /// </summary>
        public virtual Texture mainTexture { get { return null; } }
        public bool raycastTarget = true;

        public RectTransform rectTransform
        {
            get { RectTransform rt = transform as RectTransform; return rt != null ? rt : gameObject.AddComponent<RectTransform>(); }
        }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        public CanvasRenderer canvasRenderer
        {
            get { CanvasRenderer r = GetComponent<CanvasRenderer>(); return r != null ? r : gameObject.AddComponent<CanvasRenderer>(); }
        }
        /// <summary>
        /// Sibling index in this stub, whereas Unity gives the canvas renderer's absolute draw
        /// depth.
        /// </summary>
        public int depth { get { return transform.GetSiblingIndex(); } }

        protected override void OnEnable() { s_All.Add(this); }
        protected override void OnDestroy() { s_All.Remove(this); }

        /// <summary>
        /// Both cross-fades set the renderer at once, ignoring duration and ignoreTimeScale,
        /// whereas Unity tweens over the duration.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            Color c = canvasRenderer.GetColor();
            canvasRenderer.SetColor(useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, c.a));
        }
        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetLayoutDirty() { }
        /// <summary>
        /// Image and RawImage do not override this here, so it never resizes them, whereas Unity
        /// sizes the rect to the sprite or texture.
        /// </summary>
        public virtual void SetNativeSize() { }
        /// <summary>
        /// Tests only the rect, whereas Unity also consults ICanvasRaycastFilter components on the
        /// object and its parents.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) { return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera); }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable = true;
    }

    public class Text : MaskableGraphic
    {
        protected string m_Text = string.Empty;
        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle = FontStyle.Normal;
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public bool supportRichText = true;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize = 10, resizeTextMaxSize = 40;
        public HorizontalWrapMode horizontalOverflow = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow = VerticalWrapMode.Truncate;
        public float lineSpacing = 1f;
        public bool alignByGeometry;

        // Approximate metrics: half an em per character, 1.15 em per line.
        public virtual float preferredWidth
        {
            get { int max = 0; foreach (string l in m_Text.Split('\n')) max = Math.Max(max, l.Length); return max * fontSize * 0.5f; }
        }
        public virtual float preferredHeight { get { return m_Text.Split('\n').Length * fontSize * 1.15f * lineSpacing; } }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }

        public Sprite sprite;
        Sprite m_OverrideSprite;
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } set { m_OverrideSprite = value; } }
        public Type type = Type.Simple;
        public FillMethod fillMethod = FillMethod.Radial360;
        float m_FillAmount = 1f;
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        public bool fillClockwise = true;
        public int fillOrigin;
        public bool fillCenter = true;
        public bool preserveAspect;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
        public override Texture mainTexture { get { return texture; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Graphic graphic { get { return GetComponent<Graphic>(); } }
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic { get { return GetComponent<Graphic>(); } }
    }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);
        public bool useGraphicAlpha = true;
    }

    public class Outline : Shadow { }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }
        /// <summary>
        /// ignoreReversedGraphics and blockingObjects are never read by RaycastGraphics, so unlike
        /// Unity no graphic is dropped for facing away or for lying behind 2D or 3D colliders.
        /// </summary>
        public bool ignoreReversedGraphics = true;
        public BlockingObjects blockingObjects = BlockingObjects.None;

        public override Camera eventCamera { get { Canvas c = GetComponent<Canvas>(); return c != null ? c.EventCamera : null; } }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = GetComponent<Canvas>();
            if (c == null) return;
            RaycastGraphics(c, eventData, resultAppendList);
        }

        // Graphics (of one canvas, or all when null) containing the pointer, top-most first.
        internal static void RaycastGraphics(Canvas only, PointerEventData eventData, List<RaycastResult> results)
        {
            Canvas.SyncRoots();
            s_AllPrune();
            List<KeyValuePair<List<int>, RaycastResult>> hits = new List<KeyValuePair<List<int>, RaycastResult>>();
            foreach (Graphic g in Graphic.s_All)
            {
                if (!g.raycastTarget || !g.isActiveAndEnabled) continue;
                Canvas cv = g.canvas;
                if (cv == null || !cv.isActiveAndEnabled) continue;
                if (only != null && cv.rootCanvas != only.rootCanvas) continue;
                if (!Reachable(g.transform, eventData.position)) continue;
                Camera cam = cv.EventCamera;
                if (!g.Raycast(eventData.position, cam)) continue;
                RaycastResult r = new RaycastResult();
                r.gameObject = g.gameObject;
                r.module = only != null ? only.GetComponent<GraphicRaycaster>() : cv.rootCanvas.GetComponent<GraphicRaycaster>();
                r.worldPosition = g.transform.position;
                r.distance = cam != null ? Vector3.Distance(cam.transform.position, g.transform.position) : 0f;
                r.screenPosition = eventData.position;
                r.sortingOrder = cv.EffectiveSortingOrder;
                List<int> key = new List<int>();
                for (Transform t = g.transform; t != null; t = t.parent) key.Insert(0, t.GetSiblingIndex());
                // Hierarchy length here, not the draw depth Unity puts in this field.
                r.depth = key.Count;
                hits.Add(new KeyValuePair<List<int>, RaycastResult>(key, r));
            }
            hits.Sort((a, b) =>
            {
                if (a.Value.sortingOrder != b.Value.sortingOrder) return b.Value.sortingOrder.CompareTo(a.Value.sortingOrder);
                if (a.Value.distance != b.Value.distance) return a.Value.distance.CompareTo(b.Value.distance);
                int n = Math.Min(a.Key.Count, b.Key.Count);
                for (int i = 0; i < n; i++) if (a.Key[i] != b.Key[i]) return b.Key[i].CompareTo(a.Key[i]);
                return b.Key.Count.CompareTo(a.Key.Count);
            });
            for (int i = 0; i < hits.Count; i++) { RaycastResult r = hits[i].Value; r.index = results.Count; results.Add(r); }
        }

        static void s_AllPrune() { Graphic.s_All.RemoveWhere(g => g == null); }

        // Not blocked by a CanvasGroup (blocksRaycasts off) or clipped away by a Mask / RectMask2D above it.
        static bool Reachable(Transform t, Vector2 sp)
        {
            bool groupsCount = true;
            for (Transform p = t; p != null; p = p.parent)
            {
                if (groupsCount)
                {
                    CanvasGroup cg = p.GetComponent<CanvasGroup>();
                    if (cg != null && cg.enabled)
                    {
                        if (!cg.blocksRaycasts) return false;
                        if (cg.ignoreParentGroups) groupsCount = false;
                    }
                }
                if (p == t) continue;
                Mask m = p.GetComponent<Mask>();
                RectMask2D m2 = p.GetComponent<RectMask2D>();
                if ((m != null && m.isActiveAndEnabled) || (m2 != null && m2.isActiveAndEnabled))
                {
                    RectTransform rt = p as RectTransform;
                    Canvas cv = p.GetComponentInParent<Canvas>();
                    if (rt != null && !RectTransformUtility.RectangleContainsScreenPoint(rt, sp, cv != null ? cv.EventCamera : null)) return false;
                }
            }
            return true;
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters = 0, Millimeters = 1, Inches = 2, Points = 3, Picas = 4 }

        public ScaleMode uiScaleMode = ScaleMode.ConstantPixelSize;
        public float referencePixelsPerUnit = 100f;
        public float scaleFactor = 1f;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        public float matchWidthOrHeight;
        /// <summary>
        /// Ignored: Handle always divides the dpi by 72, whereas Unity divides by the unit's count
        /// per inch, which is 72 only for Points.
        /// </summary>
        public Unit physicalUnit = Unit.Points;
        public float fallbackScreenDPI = 96f, defaultSpriteDPI = 96f, dynamicPixelsPerUnit = 1f;

        protected override void OnEnable() { Handle(); }
        protected virtual void Update() { Handle(); }

        // Pushes the scale this mode gives for the current screen into the canvas.
        protected virtual void Handle()
        {
            Canvas c = GetComponent<Canvas>();
            if (c == null || !c.isRootCanvas || c.renderMode == RenderMode.WorldSpace) return;
            float s = scaleFactor;
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize && referenceResolution.x > 0f && referenceResolution.y > 0f)
            {
                float w = Screen.width / referenceResolution.x, h = Screen.height / referenceResolution.y;
                if (screenMatchMode == ScreenMatchMode.Expand) s = Math.Min(w, h);
                else if (screenMatchMode == ScreenMatchMode.Shrink) s = Math.Max(w, h);
                else s = (float)Math.Pow(2.0, (1f - matchWidthOrHeight) * Math.Log(w, 2.0) + matchWidthOrHeight * Math.Log(h, 2.0));
            }
            else if (uiScaleMode == ScaleMode.ConstantPhysicalSize) s = Screen.dpi > 0 ? Screen.dpi / 72f : fallbackScreenDPI / 72f;
            c.scaleFactor = s;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float minWidth = -1f, minHeight = -1f, preferredWidth = -1f, preferredHeight = -1f, flexibleWidth = -1f, flexibleHeight = -1f;
        public int layoutPriority = 1;
    }
}
