using UnityEngine;


/// <summary>
/// Write the distance between 2 objects to a shared property.
/// </summary>

public class DistanceMeasurement : MonoBehaviour, ISharedPropertyUser
{
    public GameObject A; // Distance from this.. or this gameobject if not set
    public GameObject B; // to this

    public string Property;
    public float Multiplier = 1.0f; // Factor a meter by

    SharedProperty Prop; // The property to write to
    LatePropertyBinding LP;

    // Use this for initialization
    void Start()
    {
        LP = InteractionSystem.DependLate(gameObject, this, Property);
        
        if (A == null)
            A = gameObject;
    }

    // Update is called once per frame
    void Update()
    {

        float fDistance = (A.transform.position - B.transform.position).magnitude;

        if (LP.Prop != null)
        {
            LP.Prop.SetNumeric(fDistance * Multiplier);
        }

    }

    #region Late Property Binder

    public void PropertyUpdated()
    {


    }

    #endregion

}
