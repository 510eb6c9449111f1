using UnityEngine;

public class LinkPoints : MonoBehaviour
{
    public GameObject Target;
    public GameObject Origin;

    public Vector3 TargetOffset=Vector3.zero;
    public Vector3 OriginOffset=Vector3.zero;

    private float BaseLength;
    private Vector3 InitialScale = Vector3.one;
    
    // Use this for initialization
    void Start()
    {
        MeshRenderer r = gameObject.GetComponent<MeshRenderer>();
        MeshFilter mf = gameObject.GetComponent<MeshFilter>();

        Bounds b = mf.sharedMesh.bounds;
        BaseLength = b.size.z;
        //we assume the capsule is aligned along the z axis....

        Debug.Log("Physical Model Dimensions @ " + BaseLength + " (" + b.ToString() + ")");
        InitialScale = gameObject.transform.localScale;
    }
    
    void OnDestroy()
    {
        transform.localScale = InitialScale;
    }

    // Update is called once per frame
    void Update()
    {

        if (Origin != null)
        {
            gameObject.transform.position = Origin.transform.position + Origin.transform.parent.TransformVector(OriginOffset);
        }

        Vector3 offset = Target.transform.parent.TransformVector(TargetOffset);

        Vector3 d = Target.transform.position + offset - gameObject.transform.position;
        Vector3 n = d.normalized;
        Vector3 crossUp = Vector3.Cross(n, Vector3.up);
        gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x, gameObject.transform.localScale.y, d.magnitude / BaseLength);
        Vector3 cross2 = Vector3.Cross(d.normalized, crossUp.normalized);
        cross2.x = Mathf.Abs(cross2.x);
        cross2.y = Mathf.Abs(cross2.y); // cant be negative because we want the other transformation
        cross2.z = Mathf.Abs(cross2.z); // cant be negative because we want the other transformation
        gameObject.transform.LookAt(Target.transform.position + offset, cross2);
    }
}
