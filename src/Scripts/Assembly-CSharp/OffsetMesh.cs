using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bakes Offset and ROffset into the vertices of every child mesh at Start and applies the inverse
/// at OnDestroy.
/// </summary>
public class OffsetMesh : MonoBehaviour
{
    public Vector3 Offset;
    public Vector3 ROffset;
    public Boolean RandomRotateY = false;
    public float Variance = 0;
    // Use this for initialization
    void Start()
    {
        // A random Y angle replaces any ROffset.y set in the Inspector.
        if (RandomRotateY)
        {
            float Amt = UnityEngine.Random.Range(0.0f, 360.0f);
            ROffset.y = Amt;
        }

        // The jitter is written back into Offset so OnDestroy inverts the same values. For
        // example, Variance 2 moves x and z each by up to ±1.
        Offset.x = Offset.x + UnityEngine.Random.Range(-Variance / 2.0f, Variance / 2.0f);
        Offset.z = Offset.z + UnityEngine.Random.Range(-Variance / 2.0f, Variance / 2.0f);
        //we need to iterate all our children, find mesh objects and move their vertices and re-center
        MeshFilter[] mfs = transform.GetComponentsInChildren<MeshFilter>();
        //root vector will be converted to local
        Matrix4x4 m4 = Matrix4x4.TRS(transform.InverseTransformVector(Offset), Quaternion.Euler(ROffset), Vector3.one);
        // The inverse in OnDestroy matches only while this transform's rotation and scale are
        // unchanged, because InverseTransformVector is evaluated again there.
        if (mfs.Length > 0)
        {
            for (int i = 0; i < mfs.Length; i++)
            {
                // Reading .mesh gives each filter its own mesh copy, so other objects using the
                // same mesh are left alone.
                Mesh m = mfs[i].mesh;
                List<Vector3> verts = new List<Vector3>();
                Vector3[] v3s = m.vertices;
                Vector3 r = mfs[i].transform.rotation.eulerAngles;
                //we now have to rotate the vector by our local rotation, before combining.
                for (int j = 0; j < v3s.Length; j++)
                {
                    Vector3 p = v3s[j];
                    // Rotation comes before translation: p' = R·p + t.
                    p = m4.MultiplyPoint(p);
                    verts.Add(p);
                }
                m.SetVertices(verts);
                // Bounds must follow the moved vertices, or culling uses the old box.
                m.RecalculateBounds();
            }
        }
    }
    
    void OnDestroy()
    {
        //we need to iterate all our children, find mesh objects and move their vertices BACK
        MeshFilter[] mfs = transform.GetComponentsInChildren<MeshFilter>();
        //root vector will be converted to local
        Matrix4x4 m4 = Matrix4x4.TRS(transform.InverseTransformVector(Offset), Quaternion.Euler(ROffset), Vector3.one).inverse;
        if (mfs.Length > 0)
        {
            for (int i = 0; i < mfs.Length; i++)
            {
                Mesh m = mfs[i].mesh;
                List<Vector3> verts = new List<Vector3>();
                Vector3[] v3s = m.vertices;
                Vector3 r = mfs[i].transform.rotation.eulerAngles;
                //we now have to rotate the vector by our local rotation, before combining.
                for (int j = 0; j < v3s.Length; j++)
                {
                    Vector3 p = v3s[j];
                    p = m4.MultiplyPoint(p);
                    verts.Add(p);
                }
                m.SetVertices(verts);
                m.RecalculateBounds();
            }
        }
    }
}
