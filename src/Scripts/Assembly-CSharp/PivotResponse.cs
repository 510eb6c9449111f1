/*
 * Each frame, rotates the object by amount degrees about axis, negated when invert is set, on top
 * of the local rotation captured at Start. That rotation is restored on destroy.
 */
using UnityEngine;

public class PivotResponse : MonoBehaviour
{
    public bool invert=false;
    public float amount=45;
    public Vector3 axis=new Vector3(0, 1, 0);
    public Quaternion Initial=Quaternion.identity;
    void Start()
    {
        Initial = transform.localRotation;
    }


    void Update()
    {
       
        // A NaN amount leaves the last rotation in place.
        if(float.IsNaN(amount))
        {
            return;
        }
        if (!invert)
        {
            transform.localRotation = Quaternion.Euler(axis * amount)*Initial;
        }
        else
        {
            transform.localRotation = Quaternion.Euler(axis * -amount)*Initial;
        }
    }
    
    void OnDestroy()
    {
        transform.localRotation = Initial;
    }
}
