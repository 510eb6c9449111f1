/*
 * Each frame, sets one world coordinate of this object to Target's, chosen by Axis, and leaves the
 * other two unchanged. Target must be assigned.
 */
using UnityEngine;

public class LockAxis : MonoBehaviour
{
    public Transform Target;
    public LockedAxis Axis = LockedAxis.yaxis;
    public enum LockedAxis { xaxis = 0, yaxis = 1, zaxis = 2 }

    void Update()
    {
        Vector3 start = transform.position;
        if (Axis == LockedAxis.xaxis)
        { transform.position = new Vector3(Target.position.x, start.y, start.z); }
        else if (Axis == LockedAxis.yaxis)
        { transform.position = new Vector3(start.x, Target.position.y, start.z); }
        else
        { transform.position = new Vector3(start.x, start.y, Target.position.z); }
    }
}
