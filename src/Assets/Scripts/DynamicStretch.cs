/*
 * Adds a StretchModel to each child mesh renderer except those named "End" or "Start", giving it
 * the parsed axis and a list of stretch points converted from ARDI to Unity coordinates. Points
 * come from numbered "point1", "point2"… entries in other, or, when there are none, from the
 * pipe-separated points string. Apply also records every child MeshFilter mesh so that Unapply,
 * which needs Apply to have run first, can remove the StretchModels and put those meshes back by
 * index.
 */
using UnityEngine;
using System.Collections.Generic;

public class DynamicStretch : DynamicBehaviour
{
    /*
     * 
     * DTStrech
     * 
     * Stretches the object in a direction to match a value
     * */

    public string axis = "1,0,0";
    public string points = string.Empty;

    private List<Mesh> OriginalMeshes;

    public DynamicStretch()
        : base()
    {
        Priority = 20;
    }

    // Use this for initialization
    public override Created Apply()
    {

        EnvironmentConstraints ec = DataCore.GetCore().GetComponent<EnvironmentConstraints>();

        MeshRenderer[] amrs = gameObject.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer mr in amrs)
        {
            // Objects named End or Start get no StretchModel.
            if (mr.gameObject.name == "End")
                continue;
            if (mr.gameObject.name == "Start")
                continue;

            StretchModel sm = mr.gameObject.AddComponent<StretchModel>();
            sm.Axis = ParseVector3(axis);
            sm.StretchPoints = new List<Vector3>();

            int i = 1;

            // Keys are read from point1 upward and stop at the first gap, so point1, point2,
            // point4 yields two points.
            while (other.ContainsKey("point" + i))
            {
                Vector3 arditemp = ParseVector3(other["point" + i]);
                Vector3 unitytemp = EnvironmentConstraints.ARDIToUnity(arditemp);

                sm.StretchPoints.Add(unitytemp);
                i++;
            }

            // i still being 1 means no point1 key existed; for example, "0,0,0|0,1,0" then gives
            // two points.
            if (i == 1)
            {
                string[] A = this.points.Split('|');

                foreach (string p in A)
                {
                    Vector3 arditemp = ParseVector3(p);
                    Vector3 unitytemp = EnvironmentConstraints.ARDIToUnity(arditemp);

                    sm.StretchPoints.Add(unitytemp);
                }
            }

            Internals.Add(sm);
        }


        // Meshes are stored in GetComponentsInChildren order, which Unapply must match, so
        // children must not be added or removed in between.
        OriginalMeshes = new List<Mesh>();

        MeshFilter[] mfs = gameObject.GetComponentsInChildren<MeshFilter>();

        foreach (MeshFilter MF in mfs)
        {
            OriginalMeshes.Add(MF.mesh);
        }

        return new Created(Internals.ToArray());
    }

    // Remove the created behaviours..
    public override void Unapply()
    {
        foreach (StretchModel sm in gameObject.GetComponentsInChildren<StretchModel>())
            sm.Remove();

        MeshFilter[] mfs = gameObject.GetComponentsInChildren<MeshFilter>();

        int pos = 0;
        foreach (MeshFilter MF in mfs)
        {
            MF.mesh = OriginalMeshes[pos];
            pos += 1;
        }

        base.Unapply();
    }
}
