/*
 * Builds a mesh from the corner points of another object's renderer bounds and attaches it to this
 * object through newly added MeshFilter and MeshRenderer components. Callers can then set this
 * object's local rotation through the Update overload.
 */
using System.Collections.Generic;
using UnityEngine;

public class DifferentialAngleDisplay : MonoBehaviour {
    public Quaternion Final;

    private Bounds Bnd;

    private void Start() {
        
    }

    private void Update() {
        
    }


    /// <summary>
    /// Each call adds another MeshFilter and MeshRenderer. If G has no Renderer, Bnd keeps whatever
    /// value it already held.
    /// </summary>
    public void Prepare(GameObject G) {
        // Fish out the Bounding Box
        if (G.GetComponent<Renderer>() != null) {
            Bnd = G.GetComponent<Renderer>().bounds;
        }
        MeshFilter filter = gameObject.AddComponent<MeshFilter>();
        MeshRenderer renderer = gameObject.AddComponent<MeshRenderer>();

        List<Vector3> Verts = new List<Vector3>();
        List<int> Triangles = new List<int>();

        // Corners 0 to 3 lie on the min-z face and 4 to 7 on the max-z face, each face in the same
        // order. These world-space bound values are used directly as local vertex positions.
        Verts.Add(new Vector3(Bnd.min.x, Bnd.min.y, Bnd.min.z));
        Verts.Add(new Vector3(Bnd.max.x, Bnd.min.y, Bnd.min.z));
        Verts.Add(new Vector3(Bnd.max.x, Bnd.max.y, Bnd.min.z));
        Verts.Add(new Vector3(Bnd.min.x, Bnd.max.y, Bnd.min.z));
        Verts.Add(new Vector3(Bnd.min.x, Bnd.min.y, Bnd.max.z));
        Verts.Add(new Vector3(Bnd.max.x, Bnd.min.y, Bnd.max.z));
        Verts.Add(new Vector3(Bnd.max.x, Bnd.max.y, Bnd.max.z));
        Verts.Add(new Vector3(Bnd.min.x, Bnd.max.y, Bnd.max.z));

        // Top
        Triangles.Add(0);
        Triangles.Add(1);
        Triangles.Add(2);
        
        Triangles.Add(1);
        Triangles.Add(3);
        Triangles.Add(2);

        // Bottom
        Triangles.Add(4);
        Triangles.Add(5);
        Triangles.Add(6);

        Triangles.Add(5);
        Triangles.Add(7);
        Triangles.Add(6);

        // Sides
        Triangles.Add(0);
        Triangles.Add(4);
        Triangles.Add(1);


        Mesh M = new Mesh();
        M.vertices = Verts.ToArray();
        M.triangles = Triangles.ToArray();
        filter.sharedMesh = M;
    }

    /// <summary>
    /// Unity calls only the parameterless Update, so this overload runs only when invoked directly.
    /// </summary>
    public void Update(Quaternion Alternative) {
        this.transform.localRotation = Alternative;
    }
}
