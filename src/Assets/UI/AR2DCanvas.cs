/*
 * Keeps 2D UI elements on a screen-space canvas positioned over 3D objects. Registrations live in
 * a static list shared by all instances. Each frame, Update creates missing overlay elements for
 * IAR2D faces under the canvas's first child. It then projects each parent's world position, plus
 * an offset and optionally averaged over recent frames, through the main camera and writes the
 * screen point to the element. Unregister removes every entry for a parent and destroys its
 * element.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AR2DCanvas : MonoBehaviour {

    private GameObject WorkingCanvas;

    public Font TempFont;

    /// <summary>
    /// Moving average over the last five positions; until five are stored it averages only those
    /// added, e.g. (0,0,0) then (10,0,0) yields (5,0,0).
    /// </summary>
    class SmoothPosition {
        Vector3[] LastPositions;
        int Pos;
        int Count;
        public SmoothPosition() {
            LastPositions = new Vector3[5];
        }
        public Vector3 AddPosition(Vector3 V) {
            LastPositions[Pos] = V;
            Pos++;
            if (Pos >= LastPositions.Length) { Pos = 0; }
            if (Count < LastPositions.Length) { Count++; }
            Vector3 Retval = Vector3.zero;
            for (int i=0; i <Count; i++) {
                Retval += LastPositions[i];
            }
            return Retval / ((float)Count);
        }
    }

    class OverlayReg {
        public IAR2D Face;
        public GameObject Parent;
        public GameObject Element;
        public Vector3 Offset = Vector3.zero;
        public bool Fake = false;
        public bool Smoothing = false;
        public SmoothPosition Pos = null;
    }

    static List<OverlayReg> Registrations = new List<OverlayReg>();

	// Use this for initialization
	void Start () {
        // Overlay elements are parented here, so the canvas needs at least one child.
        WorkingCanvas = transform.GetChild(0).gameObject;	
	}

    void FalseMarker(int MarkerID, IAR2D Face) {
        OverlayReg R = new OverlayReg();
        R.Parent = null;
        R.Face = Face;
        Registrations.Add(R);
    }

    public static void Register(GameObject G, IAR2D Face) {
        OverlayReg R = new OverlayReg();
        R.Parent = G;
        R.Face = Face;
        Registrations.Add(R);
    }

    /// <summary>
    /// Walks from T up through its ancestors and returns the parent of the first registered element
    /// found, or null.
    /// </summary>
    public static GameObject GetParentFor(GameObject T) {
        for (Transform xform = T.transform; xform != null; xform = xform.parent) {
            foreach (OverlayReg R in Registrations) {
                if (R.Element.transform == xform) {
                    return R.Parent;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Registers an existing element with smoothing; having no face, it is never recreated by
    /// Update.
    /// </summary>
    public static void Register(GameObject G, GameObject Ele, Vector3 Offset) {
        OverlayReg R = new OverlayReg();
        R.Parent = G;
        R.Face = null;
        R.Element = Ele;
        R.Offset = Offset;
        R.Smoothing = true;
        R.Pos = new SmoothPosition();
        Registrations.Add(R);
    }

    public static void RegisterFakeMarker(int MarkerID, GameObject G, IAR2D Face) {
        OverlayReg R = new OverlayReg();
        R.Parent = G;
        R.Face = Face;
        R.Fake = true;
        Registrations.Add(R);
    }

    public static void Unregister(GameObject G) {
        for (int i=0; i < Registrations.Count; i++) {
            if (Registrations[i].Parent == G) {
                Destroy(Registrations[i].Element);
                Registrations.RemoveAt(i);
                // Steps back so the entry shifted into slot i is checked too.
                i--;
            }
        }
    }

    void Update() {
        for (int i=0; i < Registrations.Count; i++) {
            OverlayReg R = Registrations[i];
            if ((R.Element == null)&&(R.Face != null)) {
                R.Element = new GameObject();
                R.Element.name = R.Parent.name+" Overlay";
                R.Element.transform.SetParent(WorkingCanvas.transform, false);
                R.Face.SetOverlay(R.Element);
            }

            // Fake markers sit at a fixed quarter-screen point instead of tracking a parent.
            if (R.Fake) {
                R.Element.transform.position = new Vector3(Screen.width/4,Screen.height/4,0);
                continue;
            }
            try {
                Vector3 V = R.Parent.transform.position + R.Offset;
                if (R.Pos != null) {
                    V = R.Pos.AddPosition(V);
                }
                Vector3 Loc = Camera.main.WorldToScreenPoint(V);
                R.Element.transform.position = Loc;
            } catch {
                Unregister(R.Parent);
                break;
            }
        }
    }

}
