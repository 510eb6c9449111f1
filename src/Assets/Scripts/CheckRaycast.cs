/*
 * Each frame casts a ray forward from Origin; once it hits this object, it reports ActionComplete
 * to Scenario and removes the checker.
 */
using UnityEngine;

public class CheckRaycast : MonoBehaviour
{
    public string ActionComplete;
    public GameObject Origin;
    public int Layer;

    private Ray ray;
    private MeshCollider MC;

    // Start is called before the first frame update
    private void Start()
    {
        Layer = gameObject.layer;
        // Gives the mesh a collider for the raycast to hit.
        MC = gameObject.AddComponent<MeshCollider>();
    }

    // Update is called once per frame
    private void Update()
    {
        ray.origin = Origin.transform.position;
        ray.direction = Origin.transform.forward;
        // The mask 1 << Layer keeps only this object's layer; layer 8 gives 256.
        if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, 1 << Layer) && hit.collider.gameObject == gameObject)
        {
            if (Scenario.Instance != null)
            {
                Scenario.ActionComplete(ActionComplete);
            }
            Destroy(MC);
            Destroy(this);
        }
    }
}
