/*
 * Finds a scene object by layername and adds a LockAxis on the y axis that targets this object. If
 * no object has that name, it only logs a warning and adds nothing.
 */
using UnityEngine;

/// <summary>
/// Lock a named layer by adding LockAxis to it
/// </summary>
public class DynamicLockLayer : DynamicBehaviour
{
    public string layername;

    override public Created Apply()
    {
        var Layer = GameObject.Find(layername);

        if (Layer != null)
        {
            var C = Layer.AddComponent<LockAxis>();
            C.Axis = LockAxis.LockedAxis.yaxis;
            C.Target = gameObject.transform;

            Internals.Add(C);

        }
        else
        {
            Debug.LogWarning("WARNING: Unable to locate layer named '" + layername + "'");
        }

        return new Created(Internals.ToArray());
    }
}
