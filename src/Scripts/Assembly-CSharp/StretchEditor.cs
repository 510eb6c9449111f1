/*
 * Handles and stretch points share indices: SetStretchTarget makes sphere i at StretchPoints[i],
 * and Update writes a dragged sphere's position back into that slot and calls Reapply. Dragging
 * holds the held index, or -1 when nothing is held. ClearHandles destroys the spheres and resets
 * it, so a new target or EndEdit leaves no stale handles.
 */
using UnityEngine;
using System.Collections.Generic;

// Edits the stretch points of a StretchModel: a handle per point, dragged with the mouse in the plane facing
// the camera; the model is re-stretched as a handle moves. Escape or right click ends the edit.
public class StretchEditor : MonoBehaviour
{
    public static StretchEditor Instance;

    public Material HandleMaterial;
    public float HandleSize = 0.2f;

    public StretchModel Target;
    private List<GameObject> Handles = new List<GameObject>();
    private int Dragging = -1;
    private Plane DragPlane;

    void Awake()
    {
        Instance = this;
    }

    public void SetStretchTarget(GameObject G)
    {
        // Old handles go first, so a failed lookup leaves no handles and a null Target.
        ClearHandles();
        Target = G.GetComponent<StretchModel>();
        if (Target == null)
            Target = G.GetComponentInChildren<StretchModel>();
        if (Target == null)
        {
            Debug.Log("No stretch model on " + G.name);
            return;
        }

        for (int i = 0; i < Target.StretchPoints.Count; i++)
        {
            // CreatePrimitive gives the sphere a collider, which the pick raycast in Update needs.
            GameObject H = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            H.name = "Stretch Point " + i;
            H.transform.position = Target.StretchPoints[i];
            H.transform.localScale = new Vector3(HandleSize, HandleSize, HandleSize);
            if (HandleMaterial != null)
                H.GetComponent<MeshRenderer>().material = HandleMaterial;
            Handles.Add(H);
        }
    }

    public void EndEdit()
    {
        ClearHandles();
        Target = null;
    }

    void ClearHandles()
    {
        foreach (GameObject H in Handles)
            Destroy(H);
        Handles.Clear();
        Dragging = -1;
    }

    void Update()
    {
        if (Target == null)
        {
            if (Handles.Count > 0)
                ClearHandles();
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1))
        {
            EndEdit();
            return;
        }

        Ray R = Camera.main.ScreenPointToRay(Input.mousePosition);

        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit RH;
            if (Physics.Raycast(R, out RH, 1000f))
            {
                // IndexOf gives -1 when the hit is not a handle, so no drag starts.
                Dragging = Handles.IndexOf(RH.collider.gameObject);
                // Anchored at the handle, the plane keeps the handle at its current depth along
                // the view.
                if (Dragging >= 0)
                    DragPlane = new Plane(-Camera.main.transform.forward, Handles[Dragging].transform.position);
            }
        }

        if (Dragging >= 0 && Input.GetMouseButton(0))
        {
            float Dist;
            if (DragPlane.Raycast(R, out Dist))
            {
                Vector3 P = R.GetPoint(Dist);
                // An unchanged position skips Reapply while the mouse is still, and the count
                // check guards against StretchPoints shrinking after the handles were made.
                if (P != Handles[Dragging].transform.position && Dragging < Target.StretchPoints.Count)
                {
                    Handles[Dragging].transform.position = P;
                    Target.StretchPoints[Dragging] = P;
                    Target.Reapply();
                }
            }
        }

        if (Input.GetMouseButtonUp(0))
            Dragging = -1;
    }
}
