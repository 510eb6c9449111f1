// Stand-in for UnityEngine.Canvas, CanvasGroup, CanvasRenderer and RenderMode: state only; a root screen-space canvas sits at screen pixels.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        internal static readonly HashSet<Canvas> s_All = new HashSet<Canvas>();
        public Canvas() { s_All.Add(this); }

        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public int sortingLayerID;
        public bool overrideSorting;
        public bool pixelPerfect;
        public float planeDistance = 100f;
        public float referencePixelsPerUnit = 100f;
        public int targetDisplay;
        float m_ScaleFactor = 1f;
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value > 0f ? value : 1f; } }

        public bool isRootCanvas
        {
            get { Transform p = transform.parent; return p == null || p.GetComponentInParent<Canvas>() == null; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas c = this;
                Transform p = transform.parent;
                while (p != null) { Canvas pc = p.GetComponent<Canvas>(); if (pc != null) c = pc; p = p.parent; }
                return c;
            }
        }

        // Sorting order that decides which canvas is on top (nested canvases inherit unless overrideSorting).
        internal int EffectiveSortingOrder
        {
            get
            {
                Canvas c = this;
                while (!c.overrideSorting && !c.isRootCanvas) c = c.transform.parent.GetComponentInParent<Canvas>();
                return c.sortingOrder;
            }
        }

        // Event camera for pointer maths (null = screen space: world units are screen pixels).
        internal Camera EventCamera
        {
            get
            {
                Canvas r = rootCanvas;
                if (r.renderMode != RenderMode.WorldSpace) return null;
                return r.worldCamera != null ? r.worldCamera : Camera.main;
            }
        }

        // A root screen-space canvas covers the screen: centre at screen centre, scale = scaleFactor.
        internal void SyncRootTransform()
        {
            // Only root canvases that are not world space are placed. A ScreenSpaceCamera canvas
            // is laid out in screen pixels, the same as an overlay one, whereas Unity places a
            // camera-space canvas that has a worldCamera planeDistance in front of that camera.
            if (renderMode == RenderMode.WorldSpace || transform.parent != null) return;
            Vector3 pos = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            Vector3 sc = new Vector3(scaleFactor, scaleFactor, scaleFactor);
            if (transform.localPosition != pos) transform.localPosition = pos;
            if (transform.localScale != sc) transform.localScale = sc;
            if (transform.localRotation != Quaternion.identity) transform.localRotation = Quaternion.identity;
        }

        internal static void SyncRoots()
        {
            s_All.RemoveWhere(c => c == null);
            foreach (Canvas c in s_All) c.SyncRootTransform();
        }

        public static void ForceUpdateCanvases() { SyncRoots(); }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }

    public class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        public bool cull;
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
        public float GetAlpha() { return m_Color.a; }
        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() { return m_Color; }
        /// <summary>
        /// Does nothing in this stub; in Unity, Clear removes the geometry the renderer holds.
        /// </summary>
        public void Clear() { }
    }
}
