/*
 * Disables each Collider on the object and its children, adding no component of its own.
 */
using UnityEngine;

public class DynamicUnselectable : DynamicBehaviour
{
    // Use this for initialization
    public override Created Apply()
    {
        Collider[] cls = gameObject.GetComponentsInChildren<Collider>();

        foreach (Collider cl in cls)
        {
            cl.enabled = false;
        }

        return new Created(Internals.ToArray());
    }
}
