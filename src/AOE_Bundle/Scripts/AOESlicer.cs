using System.Collections.Generic;
using UnityEngine;
using Slicing;

// Cuts an AOE cluster hull open (while enabled) so the inside can be seen: the hull is hidden
// and the part below the cut plane is shown instead, coloured by the areas of effect.
public class AOESlicer : MonoBehaviour
{
    public AreaOfEffect[] AOEs;             // The areas the hull was made from
    public Vector3 Axis = new Vector3(0, 1, 0);
    public float Percentage = 0.5f;         // Where along the axis the hull is cut

    private GameObject Part;
    private MeshRenderer HullRenderer;
    private float[][] Weights;              // Per slice vertex, the share of each area

    void OnEnable()
    {
        MeshFilter MF = GetComponent<MeshFilter>();
        HullRenderer = GetComponent<MeshRenderer>();
        // If there is no mesh or no areas, the method stops with Part left null, so Recolour and
        // OnDisable do nothing and the hull stays visible.
        if (MF == null || MF.sharedMesh == null || AOEs == null || AOEs.Length == 0)
        {
            return;
        }

        ModelSlice Slice = new ModelSlice();
        Slice.mesh = MF.sharedMesh;
        Slice.Axis = Axis;
        Slice.Percentage = Percentage;
        Part = Slice.GetPart(false);
        Part.name = name + " Slice";
        Part.transform.SetParent(transform, false);
        Part.layer = gameObject.layer;
        if (HullRenderer != null)
        {
            Part.GetComponent<MeshRenderer>().sharedMaterials = HullRenderer.sharedMaterials;
            HullRenderer.enabled = false;
        }

        // Share out each vertex between the areas by inverse distance
        Vector3[] Verts = Part.GetComponent<MeshFilter>().sharedMesh.vertices;
        Weights = new float[Verts.Length][];
        for (int i = 0; i < Verts.Length; i++)
        {
            // Part was parented without keeping its world position, so its local space matches
            // this object's and this object's transform takes slice vertices to world space.
            Vector3 V = transform.TransformPoint(Verts[i]);
            float[] W = new float[AOEs.Length];
            float Sum = 0;
            for (int j = 0; j < AOEs.Length; j++)
            {
                if (AOEs[j] == null)
                {
                    continue;
                }
                // Weight is one over the squared distance, with the distance floored at 0.0001 so
                // a vertex on an area's centre gets 10000 rather than dividing by zero. Areas at
                // distances 1 and 2 get 1 and 0.25, which normalise to 0.8 and 0.2.
                W[j] = 1.0f / Mathf.Max((AOEs[j].transform.position - V).sqrMagnitude, 0.0001f);
                Sum += W[j];
            }
            // If every area is null, Sum stays 0 and the weights stay 0, so the vertex colours to
            // zero.
            for (int j = 0; j < AOEs.Length && Sum > 0; j++)
            {
                W[j] /= Sum;
            }
            Weights[i] = W;
        }
        Recolour();
    }

    void OnDisable()
    {
        if (Part != null)
        {
            Destroy(Part);
            Part = null;
        }
        if (HullRenderer != null)
        {
            HullRenderer.enabled = true;
        }
    }

    void Update()
    {
        Recolour();
    }

    /// <summary>
    /// This runs every frame so changes to Value show at once. Weights are fixed in OnEnable, so
    /// moved areas only take effect after a disable and enable.
    /// </summary>
    private void Recolour()
    {
        if (Part == null)
        {
            return;
        }
        Color[] Cols = new Color[Weights.Length];
        for (int i = 0; i < Weights.Length; i++)
        {
            float Value = 0;
            for (int j = 0; j < AOEs.Length; j++)
            {
                if (AOEs[j] != null)
                {
                    Value += AOEs[j].Value * Weights[i][j];
                }
            }
            Cols[i] = new Color(Value, 0, 0, 1);
        }
        Part.GetComponent<MeshFilter>().sharedMesh.colors = Cols;
    }
}
