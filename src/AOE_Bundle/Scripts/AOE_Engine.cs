/*
 * Turns every AreaOfEffect in the scene into visible geometry and keeps that geometry coloured by
 * each effect's current Value. OnEnable runs Cluster, which links nearby effects into clusters and
 * collects AOEConnection links. Cluster then projects lone effects onto nearby meshes and builds
 * one laneway mesh for the connections. Visualise then draws a sphere for each single-point
 * cluster and a convex hull for each larger one. Afterwards, Update periodically rewrites vertex
 * colours or shader floats from the live Values, using the per-vertex Map or weighted
 * SurfaceDistribution stored in each ClusterDetail. OnDisable destroys what was created and
 * restores the materials that were replaced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MIConvexHull;

/// <summary>
/// Must be disabled and re-enabled to rebuild clusters, because clustering and mesh creation happen
/// only in OnEnable.
/// </summary>
public class AOEEngine : MonoBehaviour
{
    /// <summary>
    /// Used by hull and laneway meshes, which take their colour from the red channel of vertex
    /// colours.
    /// </summary>
    public Material AOEMaterial;
    /// <summary>
    /// Used by single-point spheres and single-effector projected meshes, which read the
    /// "_Measurement" float instead of vertex colours.
    /// </summary>
    public Material AOEPointMaterial;
    /// <summary>
    /// Assigned as "_MainTex" on every material this component puts on a renderer.
    /// </summary>
    public Texture2D ResponseTexture;

    /// <summary>
    /// Decides in ProjectOntoSurface whether a hit mesh gets a graph-spread weighted colouring
    /// (Distribute) or only the vertices inside an effect's radius (OnlyInArea).
    /// </summary>
    public SurfacingMode SurfaceMode;
    public Material SolidMaterial;
    public Material IncompleteSolidMaterial;

    /// <summary>
    /// Next free cluster id; each code path that adds to Clusters takes this value and then
    /// increments it, so ids stay unique within one Cluster pass.
    /// </summary>
    private int ClusterMax = 0;
    /// <summary>
    /// GameObjects built by this component (spheres, hulls, laneways), destroyed in OnDisable.
    /// </summary>
    private List<GameObject> Created = new List<GameObject>();

    /// <summary>
    /// Remembers a scene renderer's original materials before they are replaced, so OnDisable can
    /// put them back.
    /// </summary>
    private class MaterialSwap
    {
        public MeshRenderer Ren;
        public Material[] Materials;
    }

    private List<MaterialSwap> MSwap = new List<MaterialSwap>();

    /// <summary>
    /// Time of the last hull build; Update waits 0.1 s past it before refreshing colours.
    /// </summary>
    private float LastUpdate = -1f;

    /// <summary>
    /// One group of effects plus the renderer that displays it; Update reads Style to pick how the
    /// display is refreshed.
    /// </summary>
    private class ClusterDetail
    {
        public int id;
        public MeshFilter MF = null;
        public MeshRenderer MR = null;
        public ClusterStyle Style;
        public bool CastOntoAssets = false;
        public List<AreaOfEffect> Points = new List<AreaOfEffect>();
        /// <summary>
        /// Vertex index to the effect whose Value is written into that vertex's red channel; used
        /// when Surf is null.
        /// </summary>
        public Dictionary<int, AreaOfEffect> Map = new Dictionary<int, AreaOfEffect>();
        /// <summary>
        /// When set, Update colours the mesh from these per-vertex weights instead of from Map.
        /// </summary>
        public SurfaceDistribution Surf = null;
        public enum ClusterStyle { circle = 0, solid = 1, surface = 2, mesh = 3, link = 4 }
    }

    /// <summary>
    /// Filled in parallel with InputContributors, so index i of one is the position of entry i of
    /// the other; DrawClusterHull relies on that pairing.
    /// </summary>
    List<Vector3> InputVectors = new List<Vector3>();
    List<AreaOfEffect> InputContributors = new List<AreaOfEffect>();

    Dictionary<int, ClusterDetail> Clusters = new Dictionary<int, ClusterDetail>();

    /// <summary>
    /// AOEConnection components gathered during Cluster; Laneways builds one prism per entry.
    /// </summary>
    private List<AOEConnection> Connections = new List<AOEConnection>();

    /// <summary>
    /// When true, hull vertices are pushed outward from the hull centroid by their effect's Size.
    /// </summary>
    public bool ApplySizeOffsets = true;

    /// <summary>
    /// Work item for the cluster flood fill: a point index and the cluster id it should join, or -1
    /// to start a new cluster.
    /// </summary>
    private class ClusterStackItem
    {
        public int id;
        public int cluster;

        public ClusterStackItem(int i, int cl)
        {
            id = i;
            cluster = cl;
        }
    }

    /// <summary>
    /// A scene object hit by at least one effect, and every effect that overlaps it.
    /// </summary>
    private class SurfaceProjectionDetail
    {
        public GameObject Obj;
        public int Cluster;
        public List<AreaOfEffect> Effectors = new List<AreaOfEffect>();
    }

    /// <summary>
    /// Per-vertex list of (effect, weight) pairs; a vertex's displayed value is the weighted sum of
    /// its effects' Values.
    /// </summary>
    private class SurfaceDistribution
    {
        public GameObject Obj;
        public Dictionary<int, List<Distribution>> Points = new Dictionary<int, List<Distribution>>();

        public class Distribution
        {
            public float Weight;
            public AreaOfEffect Origin;
        }

        /// <summary>
        /// Every vertex starts transparent black, and each vertex key then gets red equal to its
        /// weighted sum with alpha 1. For example, weights 0.75 and 0.25 on Values 10 and 2 give
        /// red 8.
        /// </summary>
        public void Apply(MeshFilter MF)
        {
            // The colour list must match the mesh vertex count, or assigning mesh.colors is
            // rejected.
            int its = MF.sharedMesh.vertexCount;
            List<Color> Cols = new List<Color>();
            for (int i = 0; i < its; i++)
            {
                Cols.Add(new Color(0, 0, 0, 0));
            }
            foreach(KeyValuePair<int, List<Distribution>> kvp in Points)
            {
                float tV = 0f;
                foreach(Distribution D in kvp.Value)
                {
                    tV += D.Origin.Value * D.Weight;
                }
                Cols[kvp.Key] = new Color(tV, 0, 0, 1);
            }
            MF.sharedMesh.colors = Cols.ToArray();
        }
    }

    /// <summary>
    /// Queue entry for DistributeAcrossSurface: a vertex, the effect index (Layer) it belongs to,
    /// and the strength to give it.
    /// </summary>
    private class Spreader
    {
        public int VertexID;
        public int Layer;
        public float Amount;

        public Spreader(int vid, int layer, float am = 1f)
        {
            VertexID = vid;
            Layer = layer;
            Amount = am;
        }
    }

    public enum SurfacingMode { OnlyInArea, Distribute}

    private void Start()
    {
    }

    /// <summary>
    /// Each MeshRenderer.material access works on that renderer's own material instance, so only
    /// these cluster renderers change.
    /// </summary>
    public void UpdateResponseTexture(Texture2D Tex)
    {
        if(enabled)
        {
            foreach(KeyValuePair<int, ClusterDetail> kvp in Clusters)
            {
                if (kvp.Value.MR == null) continue;
                kvp.Value.MR.material.SetTexture("_Response", Tex);
            }
        }
    }

    private void Update()
    {
        // Nothing was built, so there is nothing to recolour.
        if (Clusters.Count == 0) return;    
        // LastUpdate is only set when a hull is built, so this check holds refreshes back for 0.1
        // s after the most recent hull and lets them run from then on.
        if ((Time.time - LastUpdate) < .1f) return;

        foreach (ClusterDetail CD in Clusters.Values)
        {
            // These styles are driven by per-vertex colour, either from the weighted distribution
            // or from the Map.
            if (CD.Style == ClusterDetail.ClusterStyle.solid || CD.Style == ClusterDetail.ClusterStyle.surface || CD.Style == ClusterDetail.ClusterStyle.link)
            {
                if (CD.MF == null) continue;
                if (CD.Surf != null)
                {
                    CD.Surf.Apply(CD.MF);
                }
                else
                {
                    // Vertices with no Map entry become fully transparent.
                    Color Trans = new Color(1, 1, 1, 0);
                    Color[] Cols = new Color[CD.MF.sharedMesh.vertexCount];
                    for (int i = 0; i < CD.MF.sharedMesh.vertexCount; i++)
                    {
                        Cols[i] = Trans;
                    }

                    // A three-argument Color has alpha 1, so mapped vertices are opaque with red
                    // equal to the live Value.
                    foreach (KeyValuePair<int, AreaOfEffect> kvp in CD.Map)
                    {
                        Cols[kvp.Key] = new Color(kvp.Value.Value, 0, 0);
                    }

                    CD.MF.sharedMesh.colors = Cols;
                }
            }
            else if (CD.Style == ClusterDetail.ClusterStyle.circle || CD.Style == ClusterDetail.ClusterStyle.mesh)
            {
                // Spheres and single-effector meshes carry a single value, always taken from the
                // first point.
                if (CD.MR == null) continue;
                CD.MR.material.SetFloat("_Measurement", CD.Points[0].Value);
            }
        }
    }

    /// <summary>
    /// Only sphere-shaped effects are added to the shared hull input lists.
    /// </summary>
    private void Instantiate(AreaOfEffect AOE)
    {
        if (AOE.Shape == AreaOfEffect.shape.sphere)
        {
            InputVectors.Add(AOE.gameObject.transform.position);
            InputContributors.Add(AOE);
        }
    }

    /// <summary>
    /// Gathers, per hit scene object, every single-point cluster whose sphere overlaps it. These
    /// are gathered first and projected afterwards because ProjectOntoSurface adds to Clusters, and
    /// a Dictionary cannot be changed while it is being enumerated.
    /// </summary>
    private void SurfaceProjection()
    {
        List<SurfaceProjectionDetail> SP = new List<SurfaceProjectionDetail>();
        foreach (ClusterDetail cd in Clusters.Values)
        {
            // Only clusters flagged CastOntoAssets are projected, and of those only circle
            // (single-point) clusters.
            if (!cd.CastOntoAssets) continue;
            if (cd.Style == ClusterDetail.ClusterStyle.circle)
            {
                // The overlap radius is the effect's Size, the same radius as its drawn sphere.
                Collider[] Colliders = Physics.OverlapSphere(cd.Points[0].gameObject.transform.position, cd.Points[0].Size);
                if (Colliders.Length > 0)
                {

                    foreach (Collider C in Colliders)
                    {
                        if (C.gameObject == cd.Points[0].gameObject) continue;
                        Debug.Log("Hit An Object!");
                        
                        bool found = false;
                        // Other effect objects are never treated as surfaces to paint.
                        if (C.GetComponent<AreaOfEffect>() != null) continue;
                        // Entries in SP have unique Obj values, so an object hit by several
                        // effects collects all of them in one entry.
                        foreach (SurfaceProjectionDetail spD in SP)
                        {
                            if (spD.Obj == C.gameObject)
                            {
                                spD.Effectors.Add(cd.Points[0]);
                                found = true;
                            }
                        }
                        if (!found)
                        {
                            SurfaceProjectionDetail spD2 = new SurfaceProjectionDetail();
                            spD2.Obj = C.gameObject;
                            spD2.Effectors.Add(cd.Points[0]);
                            spD2.Cluster = cd.id;
                            SP.Add(spD2);
                        }
                    }
                }
            }
        }
        Debug.Log("There are " + SP.Count + " items that are being struck by nearby areas-of-effect");
        foreach (SurfaceProjectionDetail s in SP)
        {
            // A failure on one object is logged and the remaining objects are still processed.
            try
            {
                ProjectOntoSurface(s);
            }
            catch
            {
                Debug.Log("Surface Projection Failed");
            }
        }
    }

    /// <summary>
    /// Chooses among three treatments. In Distribute mode an object hit by exactly one effect shows
    /// that effect's value uniformly. In Distribute mode an object hit by several effects gets
    /// weighted spreading. In OnlyInArea mode only vertices inside an effect's radius are coloured.
    /// </summary>
    private void ProjectOntoSurface(SurfaceProjectionDetail SD)
    {
        if (SD.Effectors.Count == 1 && SurfaceMode == SurfacingMode.Distribute)
        {
            MeshRenderer MR = SD.Obj.GetComponent<MeshRenderer>();
            MeshFilter MF = SD.Obj.GetComponent<MeshFilter>();

            // The renderer is tracked as a mesh-style cluster so Update keeps its "_Measurement"
            // current.
            ClusterDetail CD = new ClusterDetail();
            CD.id = ClusterMax;
            CD.MF = MF;
            CD.MR = MR;
            CD.Points = SD.Effectors;
            CD.Style = ClusterDetail.ClusterStyle.mesh;
            Clusters.Add(CD.id, CD);
            ClusterMax++;

            MaterialSwap MS = new MaterialSwap();
            MS.Ren = MR;
            // The original materials are saved before being overwritten so OnDisable can restore
            // them.
            MS.Materials = MR.materials;
            MSwap.Add(MS);

            MR.material = AOEPointMaterial;
            MR.material.SetTexture("_MainTex", ResponseTexture);
            MR.material.SetFloat("_Measurement", SD.Effectors[0].Value);
            return;
        }
        else
        {
            if (SurfaceMode == SurfacingMode.Distribute)
            {
                DistributeAcrossSurface(SD);
                return;
            }
            MeshFilter MF = SD.Obj.GetComponent<MeshFilter>();
            if (MF == null) return;
            // Vertices are moved to world space so they can be compared directly against effect
            // positions.
            Vector3[] Vertices = MF.sharedMesh.vertices;
            Matrix4x4 tForm = SD.Obj.transform.localToWorldMatrix;
            for (int i = 0; i < Vertices.Length; i++)
            {
                Vertices[i] = tForm.MultiplyPoint(Vertices[i]);
            }
            
            List<Color> Cols = new List<Color>();
            for(int i = 0; i < Vertices.Length; i++)
            {
                Cols.Add(new Color(0, 0, 0, 0));
            }
            
            MeshRenderer MR = SD.Obj.GetComponent<MeshRenderer>();
            
            ClusterDetail CD = new ClusterDetail();
            CD.id = ClusterMax;
            CD.MF = MF;
            CD.MR = MR;
            CD.Points = SD.Effectors;
            CD.Style = ClusterDetail.ClusterStyle.surface;
            CD.Map = new Dictionary<int, AreaOfEffect>();
            
            // Map membership toggles for each effect that covers a vertex. A vertex inside two
            // effects is added and then removed, so it ends unmapped. A vertex inside three
            // effects ends mapped to the third.
            foreach (AreaOfEffect Effector in SD.Effectors)
            {
                int i = -1;
                foreach (Vector3 Vertex in Vertices)
                {
                    i++;
                    float dist;
                    dist = (Effector.gameObject.transform.position - Vertex).magnitude;
                    if (dist < Effector.Size)
                    {
                        if (!CD.Map.ContainsKey(i))
                        {
                            CD.Map.Add(i, Effector);
                        }
                        else
                        {
                            CD.Map.Remove(i);
                        }
                        // The initial colour is the last covering effect's Value. Update later
                        // rewrites all colours from Map, which turns unmapped vertices
                        // transparent.
                        Cols[i] = new Color(Effector.Value, 0, 0, 1);
                    }
                }
            }
            Clusters.Add(CD.id, CD);
            ClusterMax++;
            MF.sharedMesh.colors = Cols.ToArray(); ;
            
            MaterialSwap MS = new MaterialSwap();
            MS.Ren = MR;
            MS.Materials = MR.materials;
            MSwap.Add(MS);
            
            // The hit object now shows the vertex-coloured surface material; its originals are
            // held in MSwap.
            MR.material = IncompleteSolidMaterial;
            MR.material.SetTexture("_MainTex", ResponseTexture);
        }
    }

    /// <summary>
    /// Spreads each effect across the mesh's triangle graph with strength halving per hop, then
    /// turns the strengths at each vertex into normalised per-effect weights.
    /// </summary>
    private void DistributeAcrossSurface(SurfaceProjectionDetail SD)
    {
        MeshFilter MF = SD.Obj.GetComponent<MeshFilter>();
        if (MF == null) return;
        Vector3[] Vertices = MF.sharedMesh.vertices;
        Matrix4x4 tForm = SD.Obj.transform.localToWorldMatrix;
        for (int i = 0; i < Vertices.Length; i++)
        {
            Vertices[i] = tForm.MultiplyPoint(Vertices[i]);
        }

        MeshRenderer MR = SD.Obj.GetComponent<MeshRenderer>();

        ClusterDetail CD = new ClusterDetail();
        CD.id = ClusterMax;
        CD.MF = MF;
        CD.MR = MR;
        CD.Points = SD.Effectors;
        CD.Style = ClusterDetail.ClusterStyle.surface;
        CD.Map = new Dictionary<int, AreaOfEffect>();

        SurfaceDistribution S = new SurfaceDistribution();

        List<Spreader> Spread = new List<Spreader>();
        // One row per vertex, one column per effect; a negative value means the effect has not
        // reached that vertex yet.
        float[,] Assignments = new float[Vertices.Length, SD.Effectors.Count];
        for(int i = 0; i < Vertices.Length; i++)
        {
            for(int j = 0; j < SD.Effectors.Count; j++)
            {
                Assignments[i, j] = float.MinValue;
            }
        }
        int ctr = 0;
        int RowIndex = 0;
        // Every vertex inside an effect's radius is a seed for that effect, marked with the
        // sentinel 99999.
        foreach (AreaOfEffect Effector in SD.Effectors)
        {
            int i = -1;
            foreach (Vector3 Vertex in Vertices)
            {
                i++;
                float dist;
                dist = (Effector.gameObject.transform.position - Vertex).magnitude;
                if (dist < Effector.Size)
                {
                    Spread.Add(new Spreader(i, RowIndex, 99999f));
                    Assignments[i, RowIndex] = 99999f;
                    ctr++;
                }
            }
            RowIndex++;
        }

        Debug.Log("Finished Assigning - There Are " + ctr + " / " + MF.sharedMesh.vertexCount + " points within AOE radiuses!");
        int[] Triangles = MF.sharedMesh.GetTriangles(0);
        // First-in, first-out processing makes this a breadth-first spread, so each vertex keeps
        // the strength from its shortest hop path to a seed.
        while(Spread.Count > 0)
        {
            Spreader S2 = Spread[0];
            Spread.RemoveAt(0);
            
            // Processes a vertex only once per effect. It passes if the vertex is still unreached
            // (negative), or if it is a seed carrying the sentinel; later duplicate entries find a
            // positive value below 99999 and are skipped.
            if (Assignments[S2.VertexID, S2.Layer] < 0.0f || Assignments[S2.VertexID, S2.Layer] >= 99999f)
            {
                Assignments[S2.VertexID, S2.Layer] = S2.Amount;
                // Halving with a cap: a seed's 99999 halves to 49999.5, which exceeds 1000, so
                // direct neighbours get 100. Later hops get 50, then 25, and so on.
                float newAm = S2.Amount * .5f;
                if (newAm > 1000)
                {
                    newAm = 100;
                }
                float tolerance = 0f;
                // Neighbours are found by scanning submesh 0's index buffer for every triangle
                // that uses this vertex; only unreached vertices are queued.
                for (int i = 0; i < Triangles.Length; i++)
                {
                    if(Triangles[i] == S2.VertexID)
                    { 
                        // Rounds the position down to the start of its triangle, so for i = 7 the
                        // triangle is indices 6, 7 and 8.
                        int OffSet = i - (i % 3);
                        int Id = Triangles[OffSet];
                        if (Id != S2.VertexID && Assignments[Id, S2.Layer] < 0)
                        {
                            Spread.Add(new Spreader(Id, S2.Layer, newAm-tolerance));
                        }
                        Id = Triangles[OffSet+1];
                        if (Id != S2.VertexID && Assignments[Id, S2.Layer] < 0)
                        {
                            Spread.Add(new Spreader(Id, S2.Layer, newAm - tolerance));
                        }
                        Id = Triangles[OffSet+2];
                        if (Id != S2.VertexID && Assignments[Id, S2.Layer] < 0)
                        {
                            Spread.Add(new Spreader(Id, S2.Layer, newAm - tolerance));
                        }
                    }
                }
                // Vertices sharing a position with this one (split at UV or normal seams) get the
                // same strength rather than a halved one.
                float newAm2 = S2.Amount;
                if (newAm2 > 1000)
                {
                    newAm2 = 100;
                }
                // The squared-distance threshold of 0.01 means vertices closer than 0.1 units
                // count as the same point.
                for (int j = 0; j < Vertices.Length; j++)
                {
                    if (Mathf.Abs((Vertices[j]-Vertices[S2.VertexID]).sqrMagnitude) < 0.01f && Assignments[j, S2.Layer] < 0)
                    {
                        Spread.Add(new Spreader(j, S2.Layer, newAm2));
                    }
                }
            }
        }

        int num = SD.Effectors.Count;
        float[] dists = new float[num];
        for(int i = 0; i < Vertices.Length; i++)
        {
            List<SurfaceDistribution.Distribution> D = new List<SurfaceDistribution.Distribution>();
            float sum = 0;
            for (int j = 0; j < num; j++)
            {
                // Unreached cells still hold float.MinValue and are clamped to 0, so they carry no
                // weight.
                dists[j] = Mathf.Max(Assignments[i, j], 0f);
                sum += dists[j];
            }
            float kept = 0;
            for(int j = 0; j < num; j++)
            {
                // Each effect's share is dropped when it is under 5%, and the remainder is
                // renormalised. Strengths 99999 and 100 give shares of about 0.999 and 0.001, so
                // the second is cut and the first becomes 1. A vertex no effect reached gets
                // all-zero weights and displays 0.
                dists[j] = sum > 0 ? dists[j] / sum : 0;
                if(dists[j] < 0.05f)
                {
                    dists[j] = 0;
                }
                kept += dists[j];
            }
            for(int j = 0; j < num && kept > 0; j++)
            {
                dists[j] /= kept;
            }
            // A Distribution entry is stored for every effect on every vertex, including zero
            // weights.
            for(int j = 0; j < SD.Effectors.Count; j++)
            {
                SurfaceDistribution.Distribution D2 = new SurfaceDistribution.Distribution();
                D2.Origin = SD.Effectors[j];
                D2.Weight = dists[j];
                D.Add(D2);
            }
            S.Points.Add(i, D);
        }

        // Colours are written once now; Update repeats Apply so later Value changes show up.
        S.Apply(MF);
        Debug.Log("Initial Application Complete!");
        CD.Surf = S;
        Clusters.Add(CD.id, CD);
        ClusterMax++;

        MaterialSwap MS = new MaterialSwap();
        MS.Ren = MR;
        MS.Materials = MR.materials;
        MSwap.Add(MS);

        // The original materials were saved in MSwap just above.
        MR.material = SolidMaterial;
        MR.material.SetTexture("_MainTex", ResponseTexture);
    }

    /// <summary>
    /// Rebuilds every cluster from scratch, then adds projected-surface clusters and the laneway
    /// cluster. Those later steps take ids after the proximity clusters.
    /// </summary>
    private void Cluster()
    {
        Clusters.Clear();
        ClusterMax = 0;
        // Array positions become the point indices used by Closest, Paths and the flood-fill
        // items.
        AreaOfEffect[] Points = FindObjectsOfType<AreaOfEffect>();

        Dictionary<AreaOfEffect, List<AreaOfEffect>> Paths = new Dictionary<AreaOfEffect, List<AreaOfEffect>>();
        Dictionary<AreaOfEffect, int> PointIndexes = new Dictionary<AreaOfEffect, int>();
        // Counts links per point during linking; during the flood fill, -1 marks a point already
        // placed in a cluster.
        int[] Closest = new int[Points.Length];
        for (int i = 0; i < Closest.Length; i++)
        {
            Closest[i] = 0;
            PointIndexes.Add(Points[i], i);
        }

        //Calculate all of the connections between the particles
        for (int i = 0; i < Closest.Length; i++)
        {
            // A point carrying AOEConnection components is joined only through explicit laneways
            // and skips proximity linking as the earlier point of a pair.
            AOEConnection[] Conns = Points[i].GetComponents<AOEConnection>();
            if (Conns != null && Conns.Length > 0)
            {
                foreach (AOEConnection AC in Conns)
                {
                    Connections.Add(AC);
                }
            }
            else
            {
                for (int j = i + 1; j < Closest.Length; j++)
                {
                    Vector3 Separation = Points[i].gameObject.transform.position - Points[j].gameObject.transform.position;
                    // Two points link when their distance is under the larger of their two Sizes.
                    // Sizes 2 and 5 at 4 units apart link, because 4 < 5.
                    if (Mathf.Abs(Separation.magnitude) < Mathf.Max(Points[i].Size, Points[j].Size))
                    {
                        if (Points[i].PreventClustering || Points[j].PreventClustering)
                        {
                            continue;
                        }
                        // A later point that has its own connections is also kept out of proximity
                        // links, so such points always end up as single-point clusters.
                        AOEConnection AC = Points[j].GetComponent<AOEConnection>();
                        if (AC != null)
                        {
                            continue;
                        }
                        Closest[i]++;
                        Closest[j]++;
                        if (!Paths.ContainsKey(Points[i]))
                        {
                            Paths.Add(Points[i], new List<AreaOfEffect>());
                        }
                        if (!Paths.ContainsKey(Points[j]))
                        {
                            Paths.Add(Points[j], new List<AreaOfEffect>());
                        }
                        // Links are stored both ways so the flood fill can walk from either end.
                        Paths[Points[i]].Add(Points[j]);
                        Paths[Points[j]].Add(Points[i]);
                    }
                }
            }
        }
        int mostolinkedto = -1;
        ClusterDetail CD = null;
        // Every point is queued once as a possible cluster start, with cluster -1.
        List<ClusterStackItem> TS = new List<ClusterStackItem>();
        for (int i = 0; i < Points.Length; i++)
        {
            TS.Add(new ClusterStackItem(i, -1));
        }
        // A depth-first flood fill. Neighbours are pushed to the front, so a whole component is
        // finished before the next start item is reached. With A linked to B and C alone, A opens
        // cluster 0 and B joins it. The seed entry for B is then skipped, and C opens cluster 1.
        while (TS.Count > 0)
        {
            ClusterStackItem CSI = TS[0];
            TS.RemoveAt(0);
            // Already placed; also absorbs the repeat entries pushed from both ends of each link.
            if (Closest[CSI.id] == -1)
            {
                continue;
            }
            else
            {
                // When the item carries an id, CD is still the cluster opened for this component;
                // the front-insertion order above keeps that true.
                mostolinkedto = CSI.cluster;
                if (mostolinkedto == -1)
                {
                    CD = new ClusterDetail();
                    CD.id = ClusterMax;
                    Clusters.Add(CD.id, CD);
                    mostolinkedto = CD.id;
                    ClusterMax++;
                }
                CD.Points.Add(Points[CSI.id]);
                if (Paths.ContainsKey(Points[CSI.id]))
                {
                    foreach (AreaOfEffect AOE in Paths[Points[CSI.id]])
                    {
                        int index = PointIndexes[AOE];
                        TS.Insert(0, new ClusterStackItem(index, mostolinkedto));
                    }
                }
            }
            // Marking after processing stops a point from joining twice, even though neighbours
            // already placed are still pushed.
            Closest[CSI.id] = -1;
        }

        // One point becomes a sphere; two or more become a hull. A two-point cluster is rejected
        // by DrawClusterHull's three-point minimum and gets no mesh.
        foreach (KeyValuePair<int, ClusterDetail> kvp in Clusters)
        {
            if (kvp.Value.Points.Count == 1)
            {
                kvp.Value.Style = ClusterDetail.ClusterStyle.circle;
            }
            else
            {
                kvp.Value.Style = ClusterDetail.ClusterStyle.solid;
            }
        }

        Debug.Log("Created " + Clusters.Keys.Count + " Clusters From The Provided Points");
        SurfaceProjection();
        Laneways();
    }

    /// <summary>
    /// Surface and link clusters already have their meshes from projection and Laneways, so only
    /// spheres and hulls are drawn here.
    /// </summary>
    private void Visualise()
    {
        Cluster();
        foreach (KeyValuePair<int, ClusterDetail> kvp in Clusters)
        {
            if (kvp.Value.Style == ClusterDetail.ClusterStyle.circle)
            {
                DrawClusterSphere(kvp.Key);
            }
            else if(kvp.Value.Style == ClusterDetail.ClusterStyle.surface || kvp.Value.Style == ClusterDetail.ClusterStyle.link)
            {
                continue;
            }
            else
            {
                try
                {
                    DrawClusterHull(kvp.Key);
                } catch {
                    Debug.LogError("Failed To Draw Cluster Hull");
                    // The partly built hull is removed and its references cleared, so Update skips
                    // this cluster.
                    if (kvp.Value.MF != null) Destroy(kvp.Value.MF.gameObject);
                    kvp.Value.MF = null;
                    kvp.Value.MR = null;
                    continue;
                }

            }
        }
    }

    private void OnEnable()
    {
        Visualise();
    }

    /// <summary>
    /// Created objects are destroyed first, then replaced materials are restored. A renderer that
    /// no longer exists throws, and that exception is silently ignored.
    /// </summary>
    private void OnDisable()
    {
        foreach(GameObject G in Created)
        {
            Destroy(G);
        }

        foreach(MaterialSwap MS in MSwap)
        {
            try
            {
                MS.Ren.materials = MS.Materials;
            }
            catch
            {
            }
        }
        Clusters.Clear();
    }

    /// <summary>
    /// Unity's primitive sphere has a diameter of 1, so scaling by twice Size gives a radius equal
    /// to the effect's Size.
    /// </summary>
    private void DrawClusterSphere(int id)
    {
        ClusterDetail CD = Clusters[id];
        GameObject S = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        S.transform.position = CD.Points[0].gameObject.transform.position;
        S.transform.rotation = Quaternion.identity;
        float Diameter = CD.Points[0].Size * 2f;
        S.transform.localScale = new Vector3(Diameter, Diameter, Diameter);
        S.name = "AOE Radius Sphere #" + id;
        Clusters[id].MR = S.GetComponent<MeshRenderer>();
        Clusters[id].MR.material = AOEPointMaterial;
        Clusters[id].MR.material.SetTexture("_MainTex", ResponseTexture);
        Clusters[id].MR.material.SetFloat("_Measurement", CD.Points[0].Value);
        Created.Add(S);
    }

    public class TriCell : TriangulationCell<TriVertex, TriCell>
    {
    }

    /// <summary>
    /// Wraps a Vector3 as the double[3] position that MIConvexHull's IVertex needs; Vec3 converts
    /// it back.
    /// </summary>
    public class TriVertex : IVertex
    {
        private double[] pos;

        public TriVertex(Vector3 V)
        {
            pos = new double[3] { V.x, V.y, V.z };
        }

        public double[] Position
        {
            get { return pos; }
            set { pos = value; }
        }

        public Vector3 Vec3()
        {
            return new Vector3((float)pos[0], (float)pos[1], (float)pos[2]);
        }
    }

    /// <summary>
    /// Builds a world-space convex hull around a cluster's points. Hull vertices that sit on an
    /// effect are mapped to it for colouring and optionally pushed outward by its Size. The hull is
    /// registered so Update can recolour it.
    /// </summary>
    private void DrawClusterHull(int id)
    {
        ClusterDetail CD = Clusters[id];
        if(CD.Points.Count < 3)
        {
            Debug.Log("Unable to create cluster hull from a cluster of less than three points!");
            return;
        }
        // The GameObject has an identity transform, so the hull's world-space vertex positions
        // render where the effects are.
        GameObject Hull = new GameObject();
        Hull.transform.position = Vector3.zero;
        Hull.transform.rotation = Quaternion.identity;
        Hull.transform.localScale = Vector3.one;
        Hull.name = "AOE Cluster Hull #" + id;
        MeshRenderer MR = Hull.GetComponent<MeshRenderer>();
        MeshFilter MF = Hull.GetComponent<MeshFilter>();

        // A new empty GameObject has no MeshFilter or MeshRenderer, so both are added here.
        if (MF == null)
        {
            MF = Hull.AddComponent<MeshFilter>();
        }

        if(MR == null)
        {
            MR = Hull.AddComponent<MeshRenderer>();
        }

        Clusters[id].MF = MF;
        Clusters[id].MR = MR;

        MR.material = AOEMaterial;
        MR.material.SetTexture("_MainTex", ResponseTexture);

        Mesh M = new Mesh();
        M.name = "Generated Mesh";

        AreaOfEffect[] AOEs = CD.Points.ToArray();
        InputVectors.Clear();
        InputContributors.Clear();
        foreach (AreaOfEffect AOE in AOEs)
        {
            InputVectors.Add(AOE.gameObject.transform.position);
            InputContributors.Add(AOE);
        }

        //Check whether the allocated input contributors are all in the same plane
        bool Planar = true;
        Vector3 ExtrusionAmount = Vector3.zero;
        // A plane through the first three points is tested against the rest. With exactly three
        // points the loop does not run, so the set always counts as flat.
        if (InputVectors.Count > 2)
        {
            Plane P = new Plane(InputVectors[0], InputVectors[1], InputVectors[2]);
            for (int i = 3; i < InputVectors.Count; i++)
            {
                float dist = Mathf.Abs(P.GetDistanceToPoint(InputVectors[i]));
                if (dist > 0.01f)
                {
                    Planar = false;
                    break;
                }
            }
            if (Planar)
            {
                Debug.LogError("WARNING: This is FLAT!");
                // The unit normal is flipped to have a non-negative z component and used as a
                // one-unit offset.
                ExtrusionAmount = P.normal.z < 0 ? -P.normal : P.normal;
            }
        }

        List<HullVertex> Vertices = new List<HullVertex>();
        foreach (Vector3 V in InputVectors)
        {
            HullVertex HV = new HullVertex();
            double[] Vector = new double[3];
            Vector[0] = V.x;
            Vector[1] = V.y;
            Vector[2] = V.z;
            HV.Position = Vector;
            Vertices.Add(HV);
        }
        // A duplicate layer one unit off the plane gives flat point sets a 3D volume for the hull.
        if (Planar)
        {
            foreach (Vector3 V in InputVectors)
            {
                HullVertex HV = new HullVertex();
                double[] Vector = new double[3];
                Vector[0] = V.x + ExtrusionAmount.x;
                Vector[1] = V.y + ExtrusionAmount.y;
                Vector[2] = V.z + ExtrusionAmount.z;
                HV.Position = Vector;
                Vertices.Add(HV);
            }
        }
        
        // Points strictly inside the hull are not returned in HullC.Points.
        var HullC = MIConvexHull.ConvexHull.Create<HullVertex, Face>(Vertices);
        
        //Go through the data and set the stuff here
        List<Vector3> NewVectors = new List<Vector3>();
        List<int> Triangles = new List<int>();
        
        // The centroid of the hull points is the origin for the outward size offset below.
        double MidX = 0, MidY = 0, MidZ = 0;
        foreach (HullVertex HV in HullC.Points)
        {
            double[] Verts = HV.Position;
            MidX += Verts[0];
            MidY += Verts[1];
            MidZ += Verts[2];
        }
        
        int ctr2 = 0;
        foreach (HullVertex HV in HullC.Points)
        {
            ctr2++;
        }
        MidX /= ctr2;
        MidY /= ctr2;
        MidZ /= ctr2;

        Dictionary<int, AreaOfEffect> Map = new Dictionary<int, AreaOfEffect>();
        int ctr3 = 0;
        // Each hull vertex is matched to an input effect within an L1 distance of 0.1. Extruded
        // copies sit one unit along a unit normal, so their L1 distance is at least 1 and they
        // stay unmapped and transparent.
        foreach (HullVertex HV in HullC.Points)
        {
            double[] Verts = HV.Position;
            int ctr = 0;
            bool exists = false;
            foreach (Vector3 V in InputVectors)
            {
                double v = Math.Abs(V.x - Verts[0]) + Math.Abs(V.y - Verts[1]) + Math.Abs(V.z - Verts[2]);
                if (Math.Abs(v) < 0.1f)
                {
                    exists = true;
                    break;
                }
                ctr++;
            }
            if (!exists)
            {
                Debug.Log("I couldn't find a hull vertex close enough to the object verticies!");
            }
            // When nothing matched, ctr equals the input count, and the vertex is left out of Map.
            if(ctr < InputVectors.Count)
            {
                Map.Add(ctr3, InputContributors[ctr]);
            }
            NewVectors.Add(new Vector3((float)Verts[0], (float)Verts[1], (float)Verts[2]));
            ctr3++;
        }

        // Face vertices are turned into mesh indices by exact float comparison with NewVectors,
        // which holds the same doubles cast to float. The lookup must come before the size offsets
        // move NewVectors.
        foreach(Face F in HullC.Faces)
        {
            double[] Verts = F.Vertices[0].Position;
            for (int i = 0; i < NewVectors.Count; i++)
            {
                if (NewVectors[i].x == (float)Verts[0])
                {
                    if (NewVectors[i].y == (float)Verts[1])
                    {
                        if (NewVectors[i].z == (float)Verts[2])
                        {
                            Triangles.Add(i);
                            break;
                        }
                    }
                }
            }

            Verts = F.Vertices[1].Position;
            for (int i = 0; i < NewVectors.Count; i++)
            {
                if (NewVectors[i].x == (float)Verts[0])
                {
                    if (NewVectors[i].y == (float)Verts[1])
                    {
                        if(NewVectors[i].z == (float)Verts[2])
                        {
                            Triangles.Add(i);
                            break;
                        }
                    }
                }
            }

            Verts = F.Vertices[2].Position;
            for (int i = 0; i < NewVectors.Count; i++)
            {
                if (NewVectors[i].x == (float)Verts[0])
                {
                    if(NewVectors[i].y == (float)Verts[1])
                    {
                        if (NewVectors[i].z == (float)Verts[2])
                        {
                            Triangles.Add(i);
                            break;
                        }
                    }
                }
            }
        }

        // Unmapped vertices default to transparent white.
        List<Color> Colors = new List<Color>();
        for (int i = 0; i < NewVectors.Count; i++)
        {
            Colors.Add(new Color(1, 1, 1, 0));
        }
        foreach(KeyValuePair<int, AreaOfEffect> kvp in Map)
        {
            Vector3 Nv = NewVectors[kvp.Key];
            // Each mapped vertex moves outward from the centroid by its effect's Size. With the
            // centroid at the origin, a vertex at (3,0,0) and Size 2 moves to (5,0,0).
            if (ApplySizeOffsets)
            {
                Vector3 Dist = (new Vector3((float)(Nv.x - MidX), (float)(Nv.y - MidY), (float)(Nv.z - MidZ))).normalized * kvp.Value.Size;
                NewVectors[kvp.Key] += Dist;
            }
            Colors[kvp.Key] = new Color(kvp.Value.Value, 0, 0);
        }

        M.SetVertices(NewVectors);
        M.SetTriangles(Triangles.ToArray(), 0);
        M.SetColors(Colors);
        M.RecalculateBounds();
        M.RecalculateNormals();
        MF.sharedMesh = M;
        Clusters[id].Map = Map;
        // Surf is cleared so Update colours this hull from Map.
        Clusters[id].Surf = null;
        LastUpdate = Time.time;

        // The AOESlicer is attached disabled and given the cluster's effects.
        AOESlicer S = Hull.AddComponent<AOESlicer>();
        S.AOEs = CD.Points.ToArray();
        S.enabled = false;
        Created.Add(Hull);
    }

    /// <summary>
    /// Collects every connection into one link cluster with a single mesh: a triangular prism from
    /// each source effect to its Target. Each end is coloured by its own effect's Value through
    /// Map.
    /// </summary>
    private void Laneways()
    {
        int ctr = 0;
        if (Connections.Count == 0) return;
        // The cluster is registered before its mesh exists; MF and MR are attached at the end.
        ClusterDetail CD = new ClusterDetail();
        CD.id = ClusterMax;
        CD.Style = ClusterDetail.ClusterStyle.link;
        Clusters.Add(CD.id, CD);
        int id = CD.id;
        ClusterMax++;
        Dictionary<int, AreaOfEffect> Map = new Dictionary<int, AreaOfEffect>();
        List<Vector3> NewVectors = new List<Vector3>();
        List<int> Triangles = new List<int>();

        GameObject Hull = new GameObject();
        Hull.transform.position = Vector3.zero;
        Hull.transform.rotation = Quaternion.identity;
        Hull.transform.localScale = Vector3.one;
        Hull.name = "AOE Laneway #" + id;
        ctr++;
        Created.Add(Hull);
        MeshRenderer MR = Hull.GetComponent<MeshRenderer>();
        MeshFilter MF = Hull.GetComponent<MeshFilter>();

        if (MF == null)
        {
            MF = Hull.AddComponent<MeshFilter>();
        }

        if (MR == null)
        {
            MR = Hull.AddComponent<MeshRenderer>();
        }

        MR.material = AOEMaterial;
        MR.material.SetTexture("_MainTex", ResponseTexture);

        Mesh M = new Mesh();
        M.name = "Generated Laneway Mesh";

        // Connections with no Target are skipped and add no vertices.
        foreach(AOEConnection AC in Connections)
        {
            if (AC.Target == null) continue;
            Debug.Log("Establishing Connection From " + AC.name);
            // The local z axis runs from the target toward the source, so the triangles built in
            // the local xy plane are perpendicular to the link.
            Quaternion Rot = Quaternion.LookRotation(AC.gameObject.transform.position - AC.Target.transform.position, Vector3.up);
            AreaOfEffect A = AC.gameObject.GetComponent<AreaOfEffect>();
            // The end triangle is scaled by the effect's Size, so Size 4 puts its corners 1 unit
            // from the centre.
            Matrix4x4 MLocal = Matrix4x4.TRS(A.transform.position, Rot, new Vector3(A.Size, A.Size, A.Size));
            float sizeDivisor = .25f;
            int startInd = NewVectors.Count;
            NewVectors.Add(MLocal.MultiplyPoint(new Vector3(sizeDivisor, sizeDivisor, 0)));
            NewVectors.Add(MLocal.MultiplyPoint(new Vector3(0, -sizeDivisor, 0)));
            NewVectors.Add(MLocal.MultiplyPoint(new Vector3(-sizeDivisor, sizeDivisor, 0)));
            startInd = NewVectors.Count - 3;
            // All three vertices at each end map to that end's effect, so colour blends along the
            // prism between the two Values.
            Map.Add(startInd, A);
            Map.Add(startInd + 1, A);
            Map.Add(startInd + 2, A);
            A = AC.Target;
            MLocal = Matrix4x4.TRS(A.transform.position, Rot, new Vector3(A.Size, A.Size, A.Size));
            NewVectors.Add(MLocal.MultiplyPoint(new Vector3(sizeDivisor, sizeDivisor, 0)));
            NewVectors.Add(MLocal.MultiplyPoint(new Vector3(0, -sizeDivisor, 0)));
            NewVectors.Add(MLocal.MultiplyPoint(new Vector3(-sizeDivisor, sizeDivisor, 0)));
            startInd = NewVectors.Count - 3;
            Map.Add(startInd, AC.Target);
            Map.Add(startInd + 1, AC.Target);
            Map.Add(startInd + 2, AC.Target);
            // Six vertices per connection (0-2 source, 3-5 target) are joined by three side quads
            // of two triangles each, on edges 0-1, 1-2 and 2-0. The ends are left open.
            int j = NewVectors.Count - 6;
            Triangles.Add(j);
            Triangles.Add(j+1);
            Triangles.Add(j+3);
            Triangles.Add(j+1);
            Triangles.Add(j+4);
            Triangles.Add(j+3);
            Triangles.Add(j+1);
            Triangles.Add(j+2);
            Triangles.Add(j+4);
            Triangles.Add(j+2);
            Triangles.Add(j+5);
            Triangles.Add(j+4);
            Triangles.Add(j+2);
            Triangles.Add(j);
            Triangles.Add(j+5);
            Triangles.Add(j);
            Triangles.Add(j+3);
            Triangles.Add(j+5);
        }
        // No colours are set here; Update fills them from Map because this link cluster has no
        // Surf.
        M.SetVertices(NewVectors);
        M.SetTriangles(Triangles.ToArray(), 0);
        M.RecalculateBounds();
        M.RecalculateNormals();
        MF.sharedMesh = M;
        CD.Map = Map;
        CD.MF = MF;
        CD.MR = MR;
    }
}
