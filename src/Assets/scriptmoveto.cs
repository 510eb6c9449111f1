/*
 * Glides an object across the horizontal plane toward a target while turning it to the target's
 * rotation, holding a ControlSystem lock throughout. After each enable, the first Update records
 * the start rotation and distance, and later frames derive the rotation from the share of distance
 * covered.
 */
using UnityEngine;

public class MoveTo : MonoBehaviour
{
    public GameObject NotifyWhenDone;
    public float Speed = 5;
    public float RotarySpeed = 60.0f;
    public Transform Target;
    public bool ScaleRotationToDistance = true;
    public bool ScaleSpeedToDistance = true;
    public bool WasLookActive = true;
    public bool WasMovementActive = true;

    Quaternion FromQuat;
    float StartTime;

    float TotalDistance;

    bool MLActive = true;

    void Update()
    {
        if (MLActive)
        {
            ControlSystem.LockControl(gameObject);
            FromQuat = transform.localRotation;
            TotalDistance = -1;
            MLActive = false;
        }

        Vector3 Dir;
        try
        {
            Dir = transform.position - Target.position;
        }
        catch
        {
            // A missing or destroyed Target throws here, so the lock is released and the component
            // is removed.
            ControlSystem.UnlockControl(gameObject);
            Destroy(this);
            return;
        }
        Dir.y = 0;

        float Dist = Dir.magnitude;
        if (TotalDistance == -1)
        {
            TotalDistance = Mathf.Abs(Dist);
        }

        float CurrentSpeed = Speed;
        if (ScaleSpeedToDistance)
        {
            // Speed never drops below 1. For example, an object 4 units away moves at 5 units per
            // second, so it still arrives as the gap closes.
            CurrentSpeed = Dist + 1;
        }

        if (Mathf.Abs(Dist) > 0.01)
        {
            Dir.Normalize();
            Dir *= CurrentSpeed;
            Dir *= Time.deltaTime;
            transform.localPosition -= Dir;
        }
        else
        {
            transform.position = Target.position;
        }

        // Example: starting 10 away and now 4 away gives 0.6, so the rotation is 60% of the way
        // there.
        float Progress = (TotalDistance - Dist) / TotalDistance;
        if (Progress < 0.98)
        {
            transform.rotation = Quaternion.Slerp(FromQuat, Target.rotation, Progress);
        }
        else
        {
            transform.rotation = Target.rotation;
            ControlSystem.UnlockControl(gameObject);
            MLActive = true;
            enabled = false;
        }
    }    
}
