/*
 * Colours the meshes under this object in bands along one axis, one band per listed property,
 * giving each vertex a grey colour from its band's normalised value. Activate must run first: it
 * caches the child mesh filters and renderers, merges their mesh bounds and records starting
 * values from this object's SharedProperty components. UpdateRequired refreshes those values,
 * splits the bounds into equal bands and colours each vertex by the band its coordinate falls in.
 * SetResponseTexture puts a texture on each cached renderer's material and registers it with
 * ShaderHistory, which Deactivate undoes.
 */
using System.Collections.Generic;
using UnityEngine;

//this handles a colour gradient style rendering

public class DisplayGradient : DisplayComplexData
{
    public enum Alignment
    {
        x,
        y,
        z,

    }
    //axis visible properties are a component of the direction vector
    public Vector3 Axis;
    public List<Color> PropColors = new List<Color>();
    public List<string> Properties = new List<string>();

    /// <summary>
    /// Latest float value per property name; filled only for names in Properties that match a
    /// SharedProperty on this same object.
    /// </summary>
    private Dictionary<string, float> Values = new Dictionary<string, float>();
    //shortcut for rendering, override previous Axis, using x = 0, y = 1, z = 2;
    public Alignment AlignedAxis = Alignment.y;
    /// <summary>
    /// Cached by Activate; UpdateRequired and SetResponseTexture need it to have run.
    /// </summary>
    private MeshFilter[] MFs;
    private MeshRenderer[] MRs;
    public override void Activate()
    {
        MFs = GetComponentsInChildren<MeshFilter>();
        // A new Bounds is a zero-size box at the origin, so the merged bounds also contain the
        // local origin; each mesh's bounds are in its own local space.
        theBounds = new Bounds();

        foreach (MeshFilter MF in MFs)
        {
            Mesh M = MF.mesh;

            theBounds.Encapsulate(M.bounds);
        }



        //record the values we need
        SharedProperty[] SPs = GetComponents<SharedProperty>();

        // Only components on this object are read, not children; a listed property with no
        // matching component gets no entry, and GetRange and UpdateRequired then throw
        // KeyNotFoundException for it.
        foreach (SharedProperty SP in SPs)
        {
            foreach (string S in Properties)
            {
                if (SP.Name == S)
                    Values[S] = SP.AsFloat;
            }
        }

        MRs = GetComponentsInChildren<MeshRenderer>();
    }
    public override void Deactivate()
    {
        ShaderHistory.Unassign(gameObject, this, true);
    }
    /// <summary>
    /// Scans the current value of every listed property for the smallest and largest, returned as x
    /// and y; the running extremes are seeded from the inherited Maximum and Minimum.
    /// </summary>
    public override Vector2 GetRange()
    {
        Vector2 T = new Vector2();
        float Min = Maximum, Max = Minimum;
        foreach (string S in Properties)
        {
            if (Values[S] < Min)
                Min = Values[S];
            if (Values[S] > Max)
                Max = Values[S];
        }

        T.x = Min;
        T.y = Max;

        return T;
    }

    public override void SetResponseTexture(Texture2D Tex)
    {
        foreach (MeshRenderer MR in MRs)
        {
            // Reading material gives this renderer its own material instance, so the texture
            // change stays off any shared material.
            Material M = MR.material;

            M.SetTexture("_MainTex", Tex);
            ShaderHistory.AssignMaterial(gameObject, M, this, true, 50, false, false);
        }
    }

    Bounds theBounds;
    public override void UpdateRequired()
    {
        //the live values now
        foreach (SharedProperty SP in GetComponents<SharedProperty>())
            if (Properties.Contains(SP.Name))
                Values[SP.Name] = SP.AsFloat;

        foreach (MeshFilter MF in MFs)
        {
            Mesh M = MF.mesh;

            //redo colours
            List<Vector3> Vs = new List<Vector3>();
            List<Color> Cs = new List<Color>(); ;
            M.GetVertices(Vs);



            //get bounds
            float upperbound = float.NegativeInfinity;
            float lowerbound = float.PositiveInfinity;

            // AVs is the value range over all properties. Below, an exactly unit Axis selects and
            // stores the alignment, and any other vector falls back to the stored AlignedAxis.
            Vector2 AVs = GetRange();
            //find aligned axis
            if (Axis.x == 0 && Axis.y == 1 && Axis.z == 0)
            {
                AlignedAxis = Alignment.y;
                upperbound = theBounds.max.y;
                lowerbound = theBounds.min.y;
            }
            else if (Axis.x == 1 && Axis.y == 0 && Axis.z == 0)
            {
                AlignedAxis = Alignment.x;
                upperbound = theBounds.max.x;
                lowerbound = theBounds.min.x;
            }
            else if (Axis.x == 0 && Axis.y == 0 && Axis.z == 1)
            {
                AlignedAxis = Alignment.z;
                upperbound = theBounds.max.z;
                lowerbound = theBounds.min.z;
            }
            else
            {
                switch (AlignedAxis)
                {
                    case Alignment.x: upperbound = theBounds.max.x; lowerbound = theBounds.min.x; break;
                    case Alignment.y: upperbound = theBounds.max.y; lowerbound = theBounds.min.y; break;
                    case Alignment.z: upperbound = theBounds.max.z; lowerbound = theBounds.min.z; break;
                }
            }


            ///current index denotes where we are on the Value scale
            float Step = (upperbound - lowerbound) / Values.Count;
            float StepD = 1 / Values.Count;

            //linear step through the directed, preload Cs as we go
            for (int j = 0; j < Vs.Count; j++)
            {
                float Proj = 0;
                switch (AlignedAxis)
                {
                    case Alignment.y: Proj = Vs[j].y; break;
                    case Alignment.x: Proj = Vs[j].x; break;
                    case Alignment.z: Proj = Vs[j].z; break;
                }
                // Step is one band's height: bounds 0 to 10 with two properties give 5, so a
                // vertex at 7 lands in band 1, and the top vertex at 10 computes 2 and the clamp
                // keeps it in the last band.
                int index = (int)((Proj - lowerbound) / Step);
                index = Mathf.Clamp(index, 0, Properties.Count - 1);
                string P = Properties[index];
                float Value = Values[P];

                //normalize value
                float scaledvalue = (AVs.y - AVs.x) != 0 ? (Value - AVs.x) / (AVs.y - AVs.x) : 0;

                // Maps the value onto 0..1 over the range of all properties, 30 in 20..40 giving
                // 0.5 and an empty range giving 0, and stores it as grey in vertex order so
                // SetColors matches each vertex.
                Cs.Add(new Color(scaledvalue, scaledvalue, scaledvalue));
            }

            //deliver new colour stack
            M.SetColors(Cs);
        }
    }
}
