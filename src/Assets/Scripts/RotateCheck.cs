/*
 * Reports ActionComplete once RotateObject has turned more than MaxRotate degrees from
 * BeginRotation, then disables itself.
 */
using UnityEngine;

public class RotateCheck : MonoBehaviour
{
    public float MaxRotate;
    public float CurrentRotation;
    public Quaternion BeginRotation;
    public string ActionComplete;
    public GameObject RotateObject;
    // Update is called once per frame
    void Update()
    {
        // The angle is unsigned and in degrees, so turning either way counts.
        CurrentRotation = Quaternion.Angle(BeginRotation, RotateObject.transform.rotation);
        if (CurrentRotation > MaxRotate)
        {
            Scenario.ActionComplete(ActionComplete);
            this.enabled = false;
        }
    }
}
