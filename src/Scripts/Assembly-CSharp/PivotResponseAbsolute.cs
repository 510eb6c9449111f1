/*
 * Each frame, resets the object to the world rotation captured at Start and then turns it by
 * -amount degrees about axis, or by +amount when invert is set. The base rotation is restored on
 * destroy.
 */
using UnityEngine;

public class PivotResponseAbsolute : MonoBehaviour
{

    public bool invert = false;
    public float amount = 45;
    public Vector3 axis = new Vector3(0, 1, 0);

    Quaternion Base;
    // Use this for initialization
    void Start()
    {
        Base = transform.rotation;
    }
    
    void Update()
    {
        float UseAmount = amount;

        if (invert)
        {
            UseAmount = -amount;
        }


        transform.rotation = Base;
        // Multiplying on the right turns about axis in the object's own frame after Base.
        transform.rotation *= Quaternion.AngleAxis(-UseAmount, axis);
    }
    
    void OnDestroy()
    {
        transform.rotation = Base;

    }
}
