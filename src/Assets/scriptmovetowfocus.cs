/*
 * Moves this object to Target over a time set by MovementSpeed while keeping it aimed at
 * LookAtTarget and never closer than MinRange to it. Go locks control, records the start state and
 * starts the timer; Update then eases position each frame, turns the main camera toward the target
 * over about a second, and calls Finish when the move completes, which unlocks control and stops
 * updates.
 */
using UnityEngine;

public class MoveToWithFocus : MonoBehaviour
{
    float StartTime = -1;
    public float MovementSpeed = 2.0f;

    float TotalTime;

    public Transform Target;
    public Transform LookAtTarget;

    Vector3 OriginPosition;
    Quaternion InitialRotation;
    Quaternion FinalRotation;

    bool Rotating;

    public float MinRange = 0.5f;
    bool WasLookEnabled = true;

    public void Go()
    {
        WasLookEnabled = true;

        ControlSystem.LockControl(gameObject);

        OriginPosition = transform.position;
        InitialRotation = Camera.main.transform.rotation;

        Camera.main.transform.LookAt(LookAtTarget);

        Rotating = true;
        StartTime = Time.time;

        // Duration follows distance over speed, for example 10 units at the default speed 2 takes
        // 5 seconds.
        TotalTime = (Target.position - transform.position).magnitude / MovementSpeed;
    }

    void Finish()
    {
        ControlSystem.UnlockControl(gameObject);
        StartTime = -1;
    }

    void Update()
    {
        if (StartTime != -1)
        {
            float interp = (Time.time - StartTime) / TotalTime;
            if (interp >= 1)
            {
                interp = 1.0f;
                Finish();
            }
            // Each axis is eased separately with SmoothStep, so motion starts and ends slowly.
            transform.position = new Vector3(Mathf.SmoothStep(OriginPosition.x, Target.position.x, interp),
                                                    Mathf.SmoothStep(OriginPosition.y, Target.position.y, interp),
                                                    Mathf.SmoothStep(OriginPosition.z, Target.position.z, interp));


            Vector3 Dir = transform.position - LookAtTarget.position;
            float Dist = Dir.magnitude;

            //If we're inside of the look at targer, we're gonna have to readjust
            if (Dist < MinRange)
            {
                float scale = MinRange / Dist;
                transform.position -= Dir;
                transform.position += (Dir * scale);
            }

            transform.LookAt(LookAtTarget);

            FinalRotation = transform.rotation;


            if (Rotating == true)
            {
                // The blend uses raw elapsed seconds, so the camera's turn takes one second
                // whatever the move's length.
                float interpR = Mathf.SmoothStep(0, 1, Time.time - StartTime);
                if (interpR > 1)
                {
                    Camera.main.transform.rotation = FinalRotation;
                    Rotating = false;
                }

                Camera.main.transform.rotation = Quaternion.Slerp(InitialRotation, FinalRotation, interpR);
            }
        }
    }
}
