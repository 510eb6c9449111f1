using UnityEngine;

// This Script Moves An Assets Major Axis To Fit Between
// 3 Arbitrary Points
public class FitMesh : MonoBehaviour
{
    // Possible Dominant Vectors
    // Have to be orthoganal to they point towards
    // Not each other.
    public enum DominantVector
    {
        Right,
        Back
    }

    // Where Does The Ditching Point Point In
    // Relation To The Plane?
    public DominantVector Dominant = DominantVector.Back;

    // Object That Are The Origin If They Have Been Assigned
    public Transform OriginOb;
    public Transform RightOb;
    public Transform BackwardOb;

    // How Much To Stretch The Asset
    public float WorldHeight = 20;

    // Local Coordinate Points Of The Plane
    // Origin, (0,0,0 of the model)
    public Vector3 Origin = Vector3.zero;

    // X
    public Vector3 Right = Vector3.zero;

    // Z
    public Vector3 Backward = Vector3.zero;

    public GameObject Asset;
    MeshRenderer MR;

    public bool AlwaysUpdate = false;

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Without a transform, the offset is used directly as a world position.
    /// </summary>
    public Vector3 GetWorldPoint(Transform T, Vector3 Offset)
    {
        if (T == null)
            return Offset;

        // Otherise, the position mapped with the offset..
        return T.position + Offset;
    }

    public void Adjust()
    {
        // Acquire and define the 3 points that decide the scale..
        // Origin, X, Z (say corners of meter square)
        Vector3 O = GetWorldPoint(OriginOb, this.Origin);
        Vector3 X = GetWorldPoint(RightOb, this.Right);
        Vector3 Z = GetWorldPoint(BackwardOb, this.Backward);

        // Normalised Plane Vectors..
        Vector3 XD, YD, ZD;

        // With Back dominant, the Z direction is kept exactly and the X point is moved to be
        // perpendicular to it. The directions run from each point toward O.
        if (Dominant == DominantVector.Back)
        {
            // Z Vector
            // Produce Z Vector First
            Vector3 ZU;
            ZU = O - Z;
            ZD = ZU.normalized;

            // Produce Y Vector
            Vector3 XRU;
            XRU = O - X;
            // Normalized because the two edges are generally not perpendicular. Collinear points
            // give a zero normal.
            YD = Vector3.Cross(XRU.normalized, ZD).normalized;

            // Produce X Vector
            XD = Vector3.Cross(YD, ZD);

            // Square the X point up with the plane
            X = O + XD * Vector3.Distance(O, X);
        }
        else
        {
            Vector3 XU;
            XU = O - X;
            XD = XU.normalized;

            Vector3 ZSU;
            ZSU = O - Z;
            YD = Vector3.Cross(ZSU.normalized, XD).normalized;

            ZD = Vector3.Cross(YD, XD);

            // Square the Z point up with the plane
            Z = O + ZD * Vector3.Distance(O, Z);

        }

        // Scale and rotation are reset first so the bounds are the unscaled extents, which keeps
        // the scale from compounding on every Update.
        Asset.transform.localScale = Vector3.one;
        Asset.transform.rotation = Quaternion.identity;

        // Adjust Final Asset..

        MR = this.Asset.GetComponent<MeshRenderer>();
        Bounds AB = MR.bounds;


        // Scale makes the bounds span |OX| in x, WorldHeight in y and |OZ| in z. For example, a
        // bounds width of 2 with |OX| of 10 gives an x scale of 5. A zero bounds size divides by
        // zero.
        Asset.transform.localScale = new Vector3(Vector3.Distance(X, O) / AB.size.x, WorldHeight / AB.size.y, Vector3.Distance(Z, O) / AB.size.z);

        // Then need to position it at the correct coordinates to match the 2d vectors..
        float AX = (Asset.transform.position.x - AB.min.x) / AB.size.x;
        float AZ = (Asset.transform.position.z - AB.min.z) / AB.size.z;

        Vector3 NewPos = O + (X - O) * AX + (Z - O) * AZ;
        Asset.transform.position = NewPos;

        // Rotation is set last, with forward along ZD and up along YD.
        Asset.transform.rotation = Quaternion.LookRotation(ZD, YD);
    }

    void OnDestroy()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // With AlwaysUpdate set, the asset is refitted every frame to follow the point objects.
        if (AlwaysUpdate == true)
            Adjust();
    }
}
