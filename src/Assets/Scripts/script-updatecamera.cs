/*
 * Script step that moves the main camera's parent transform from its pose at Begin to a position
 * and rotation given as comma-separated text, over Duration seconds. Begin parses the strings and
 * records the start time and the start pose. OnUpdate, called each frame, slerps the rotation and
 * lerps the position with SmoothStep easing, snapping to the target once the fraction reaches 1.
 * It calls Finished once the time has passed the end. Skip jumps straight to the target pose.
 */
using UnityEngine;

public class scriptupdatecamera : ScriptStep
{
    GameObject CameraTarget;

    Vector3 OriginalCameraPos;

    Quaternion OriginalCameraOrientation;

    Vector3 TargetCameraPos;

    Quaternion TargetCameraOrientation;

    public string Position = "0,0,0";

    /// <summary>
    /// Four raw quaternion components x,y,z,w, not Euler angles, passed to the Quaternion
    /// constructor as given.
    /// </summary>
    public string QRotation = "0,0,0,0";

    public string Duration = "1";

    float dur;

    float TotalTravelTime = -1;

    float TotalTurnTime = -1;

    bool useMesh;

    GameObject TargetObject;

    float StartTime = -1;

    public override void Begin()
    {
        OriginalCameraPos = Camera.main.transform.parent.position;
        OriginalCameraOrientation = Camera.main.transform.parent.rotation;

        Vector3 P = new Vector3(1, 1, 1);

        if (Position != string.Empty)
        {
            string[] Bits = Position.Split(new char[] { ',' });

            // At least three numbers are needed, since fewer makes the indexing throw, and any
            // extras are ignored.
            P = new Vector3(float.Parse(Bits[0]), float.Parse(Bits[1]), float.Parse(Bits[2]));
        }
        
        Quaternion Q = Quaternion.Euler(Vector3.zero);
        if (QRotation != string.Empty)
        {
            string[] Bits = QRotation.Split(new char[] { ',' });
            Q = new Quaternion(float.Parse(Bits[0]), float.Parse(Bits[1]), float.Parse(Bits[2]), float.Parse(Bits[3]));
        }


        dur = float.Parse(this.Duration);

        TargetCameraOrientation = Q;
        TargetCameraPos = P;

        StartTime = Time.time;

        TotalTravelTime = Time.time + (TargetCameraPos - OriginalCameraPos).magnitude * dur;
        // End time of the turn, for example Duration "1" starting at time 10 gives 11.
        TotalTurnTime = Time.time + dur;
    }

    public override void OnUpdate()
    {
        if (Time.time > StartTime + dur && Time.time > TotalTurnTime)
        {
            Finished();
        }

        // Fraction of the turn elapsed, for example 0.5 s into a 2 s duration gives 0.25 before
        // SmoothStep eases it.
        float Iter = (Time.time - StartTime) / (TotalTurnTime - StartTime);
        if (Iter >= 1)
        {
            Camera.main.transform.parent.rotation = TargetCameraOrientation;
        }
        else {
            Quaternion Stored = Camera.main.transform.parent.rotation;
            Camera.main.transform.parent.rotation = Quaternion.Slerp(OriginalCameraOrientation, TargetCameraOrientation, Mathf.SmoothStep(0,1,Iter));
        }

        // Position divides by the same duration, so the move and the turn finish together.
        Iter = (Time.time - StartTime) / dur;
        if (Iter >= 1)
        {
            Camera.main.transform.parent.position = TargetCameraPos;
        }
        else {
            Camera.main.transform.parent.position = Vector3.Lerp(OriginalCameraPos, TargetCameraPos, Mathf.SmoothStep(0,1,Iter));
        }
        
    }

    public override void Skip()
    {
        Camera.main.transform.parent.position = TargetCameraPos;
        Camera.main.transform.parent.rotation = TargetCameraOrientation;
    }
}
