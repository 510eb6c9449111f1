// Stand-in for UnityEngine.RectTransform and RectTransformUtility: real anchor/pivot rect maths on top of Transform.
using System;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f), m_Pivot = new Vector2(0.5f, 0.5f);

        // Rect of the parent in the parent's local space (screen for a root).
        internal Rect ParentRect()
        {
            RectTransform p = parent as RectTransform;
            if (p != null) return p.rect;
            return new Rect(-Screen.width * 0.5f, -Screen.height * 0.5f, Screen.width, Screen.height);
        }

        // Point in parent space the anchoredPosition is measured from.
        Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
            float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
            return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
        }

        public Rect rect
        {
            get
            {
                Canvas c = GetComponent<Canvas>();
                if (c != null && c.isRootCanvas && c.renderMode != RenderMode.WorldSpace)
                {
                    c.SyncRootTransform();
                    float s = c.scaleFactor <= 0f ? 1f : c.scaleFactor;
                    float w = Screen.width / s, h = Screen.height / s;
                    return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
                }
                Rect pr = ParentRect();
                Vector2 size = new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x,
                                           pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 anchoredPosition
        {
            get { Vector3 lp = localPosition; Vector2 r = AnchorReference(); return new Vector2(lp.x - r.x, lp.y - r.y); }
            set { Vector2 r = AnchorReference(); Vector3 lp = localPosition; localPosition = new Vector3(value.x + r.x, value.y + r.y, lp.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { Vector2 r = AnchorReference(); localPosition = new Vector3(value.x + r.x, value.y + r.y, value.z); }
        }

        public Vector2 anchorMin { get { return m_AnchorMin; } set { Vector2 a = anchoredPosition; m_AnchorMin = value; anchoredPosition = a; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { Vector2 a = anchoredPosition; m_AnchorMax = value; anchoredPosition = a; } }
        public Vector2 pivot { get { return m_Pivot; } set { Vector2 a = anchoredPosition; m_Pivot = value; anchoredPosition = a; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

        // Lower-left corner offset from the lower-left anchor.
        public Vector2 offsetMin
        {
            get { return anchoredPosition - new Vector2(m_SizeDelta.x * m_Pivot.x, m_SizeDelta.y * m_Pivot.y); }
            set
            {
                Vector2 d = value - offsetMin;
                m_SizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1f - m_Pivot.x), d.y * (1f - m_Pivot.y));
            }
        }

        // Upper-right corner offset from the upper-right anchor.
        public Vector2 offsetMax
        {
            get { return anchoredPosition + new Vector2(m_SizeDelta.x * (1f - m_Pivot.x), m_SizeDelta.y * (1f - m_Pivot.y)); }
            set
            {
                Vector2 d = value - offsetMax;
                m_SizeDelta += d;
                anchoredPosition += new Vector2(d.x * m_Pivot.x, d.y * m_Pivot.y);
            }
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            if (corners == null || corners.Length < 4) { Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements."); return; }
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            if (corners == null || corners.Length < 4) return;
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect pr = ParentRect();
            if (axis == Axis.Horizontal) m_SizeDelta = new Vector2(size - pr.width * (m_AnchorMax.x - m_AnchorMin.x), m_SizeDelta.y);
            else m_SizeDelta = new Vector2(m_SizeDelta.x, size - pr.height * (m_AnchorMax.y - m_AnchorMin.y));
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1f : 0f;
            Vector2 ap = anchoredPosition;
            if (edge == Edge.Top || edge == Edge.Bottom)
            {
                m_AnchorMin = new Vector2(m_AnchorMin.x, a); m_AnchorMax = new Vector2(m_AnchorMax.x, a);
                m_SizeDelta = new Vector2(m_SizeDelta.x, size);
                ap.y = end ? -inset - size * (1f - m_Pivot.y) : inset + size * m_Pivot.y;
            }
            else
            {
                m_AnchorMin = new Vector2(a, m_AnchorMin.y); m_AnchorMax = new Vector2(a, m_AnchorMax.y);
                m_SizeDelta = new Vector2(size, m_SizeDelta.y);
                ap.x = end ? -inset - size * (1f - m_Pivot.x) : inset + size * m_Pivot.x;
            }
            anchoredPosition = ap;
        }

        /// <summary>
        /// Empty in this stub, unlike Unity, where it recomputes the rect data. Here rect and
        /// anchoredPosition are computed afresh from the fields on every read, so there is no
        /// cached layout to refresh.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            if (rect == null) return false;
            Canvas.SyncRoots();
            if (cam == null) { worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z); return true; }
            Ray ray = cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
            Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float enter;
            if (!plane.Raycast(ray, out enter)) return false;
            worldPoint = ray.GetPoint(enter);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 w;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out w)) return false;
            Vector3 l = rect.InverseTransformPoint(w);
            localPoint = new Vector2(l.x, l.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 l;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out l) && rect.rect.Contains(l);
        }

        /// <summary>
        /// Returns the rect unchanged in this stub and ignores the canvas, whereas Unity snaps it
        /// to whole pixels when the canvas renders pixel perfect.
        /// </summary>
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) { return rectTransform.rect; }

        /// <summary>
        /// Gives the point back untouched in this stub and ignores the transform and canvas,
        /// whereas Unity adjusts it to the pixel grid for a pixel-perfect canvas.
        /// </summary>
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) { return point; }
    }
}
