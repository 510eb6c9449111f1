/*
 * Holds one end of a named link between two game objects, meant to be mirrored by a matching
 * component on the target. DefineRelationship adds both ends, Start finds the mirror, and the
 * selection gizmo warns when it is missing.
 */
using UnityEngine;

/// <summary>
/// Links this object to a target object through a named relationship.
/// </summary>
public class RelatedTo : MonoBehaviour
{
    public GameObject Target;
    public GameObject LinkVia;

    [HideInInspector]
    public RelatedTo OppositeSide;

    public string Relationship = string.Empty;
    public bool Forwards = true;

    public string Properties = string.Empty;

    public string SubComponent = string.Empty;

    public Vector3 LinkPoint = Vector3.zero;

    public string LinkViaPoint = string.Empty;

    /// <summary>
    /// Returns early if the child already has this link to the parent; only the child is checked.
    /// Otherwise the child gets the reverse end and the parent the forward end.
    /// </summary>
    public static void DefineRelationship(string TypeName, GameObject Parent, GameObject Child)
    {
        RelatedTo[] RT = Child.GetComponents<RelatedTo>();
        foreach (RelatedTo E in RT)
        {
            if (E.Target == Parent && E.Relationship == TypeName) return;
        }

        RelatedTo R = Child.AddComponent<RelatedTo>();
        R.Target = Parent;
        R.Forwards = false;
        R.Relationship = TypeName;

        R = Parent.AddComponent<RelatedTo>();
        R.Target = Child;
        R.Forwards = true;
        R.Relationship = TypeName;
    }

    /// <summary>
    /// Matches on relationship name and a target that points back here; the first match becomes
    /// OppositeSide, otherwise a one-way warning is logged.
    /// </summary>
    private void Start()
    {
        if (Target != null)
        {
            RelatedTo[] C = Target.GetComponents<RelatedTo>();
            foreach (RelatedTo R in C)
            {
                if (R.Relationship == Relationship && R.Target == this.gameObject)
                {
                    OppositeSide = R;
                    return;
                }
            }
        }

        Debug.Log("WARNING: One-way relationship found - " + Relationship + " on " + this.gameObject.name + " with " + Target.name);
    }

    private void OnDrawGizmosSelected()
    {
        // A zero offset means no link point; the offset is added to the world position without
        // applying rotation.
        if (LinkPoint != Vector3.zero)
            Gizmos.DrawWireSphere(transform.position + LinkPoint, 0.5f);

        if (Target != null)
        {
            RelatedTo[] R = Target.GetComponents<RelatedTo>();
            foreach (RelatedTo Indi in R)
            {
                if (Indi.Relationship == Relationship && Indi.Target == this.gameObject)
                {
                    return;
                }
            }

            Debug.LogWarning("Broken Relationship: " + Relationship);
        }
    }
}
