/*
 * Flies the main camera rig to a point offset from a named asset and turns it to face the asset or
 * to a fixed rotation. Begin switches the orbital camera into flight mode, finds the target,
 * computes the end position and orientation and records the start time; OnUpdate then blends
 * rotation and position over Duration seconds and finishes the step. The camera's parent transform
 * carries the motion, so the camera's own local position is folded into the parent first and kept
 * at zero.
 */
using UnityEngine;


public class movecamera : ScriptStep
{
    public string Target = string.Empty;
    public string Position = "0,0,0";
    public string Offset = "1,0,0";
    public string Rotation = string.Empty;
    public string Duration = "1";
    public string UseMeshCenter = "true";



    GameObject CameraTarget;
    Vector3 OriginalCameraPos;
    Quaternion OriginalCameraOrientation;
    Vector3 TargetCameraPos;
    Quaternion TargetCameraOrientation;

    float dur;
    bool useMesh;
    GameObject TargetObject;

    bool UseRotation;
    bool AdjustCameraLocal;

    float TotalTravelTime = -1;
    float TotalTurnTime = -1;
    float StartTime = -1;

    public override void Begin()
    {
        OrbitalCamera cameraScript = Camera.main.transform.parent.GetComponent<OrbitalCamera>();
        if(cameraScript != null)
        {
            cameraScript.FlightMode = true;
            cameraScript.PerspUI.UnlockCameraFromAsset();
        }

        // Moving the parent to the camera's world position and zeroing the local offset keeps the
        // view in place while letting the parent alone move it.
        if (Camera.main.transform.localPosition != Vector3.zero)
        {
            Camera.main.transform.parent.position = Camera.main.transform.position;
            Camera.main.transform.localPosition = Vector3.zero;
        }

        useMesh = BoolActive(UseMeshCenter);

        TargetObject = VEAssetHierarchy.Find(Target, null);

        if (TargetObject == null)
        {
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            Debug.LogWarning("Instruction System: Camera Target Object Not Found");
            return;
        }

        // The start position comes from the parent, while the start orientation is the camera's
        // own world rotation.
        OriginalCameraPos = Camera.main.transform.parent.transform.position;
        OriginalCameraOrientation = Camera.main.transform.rotation;

        Vector3 Offset3 = new Vector3(1, 1, 1);
        bool UseOffset = false;
        // Offset is used when both Target and Offset are set, otherwise Position; either vector is
        // added to the bounds centre below, so the default "1,0,0" with a centre of (5,2,0) gives
        // an end position of (6,2,0).
        if (Target != string.Empty && Offset != string.Empty)
        {
            Offset3 = ParsePosition(Offset);
        }
        else
        {
            Offset3 = ParsePosition(Position);
        }

        Vector3 Rot = Vector3.zero;

        // A given Rotation is three comma-separated Euler angles and makes the camera end on that
        // fixed rotation instead of facing the target.
        if (Rotation != string.Empty)
        {
            UseRotation = true;
            string[] Split = Rotation.Split(',');
            Rot = new Vector3(float.Parse(Split[0]), float.Parse(Split[1]), float.Parse(Split[2]));
            
        }
        dur = float.Parse(Duration);

        Bounds objBounds = new Bounds();
        try
        {
            objBounds = scriptperspective.GetAssetBounds(TargetObject);
            if (UseOffset)
            {
                TargetCameraPos = Offset3;
            }
            else
            {
                TargetCameraPos = objBounds.center + Offset3;
            }
        }
        catch(System.Exception ex)
        {
            Debug.LogError("Error obtaining Meshrenderer().bounds: " + ex.Message);
        }

        // With a MeshRenderer and UseMeshCenter set, the camera faces the bounds centre; otherwise
        // it faces the object's transform position.
        if (TargetObject.GetComponent<MeshRenderer>() != null && useMesh)
        {
            Debug.Log("Moving camera to associate with mesh bounds center");
            if (!UseRotation)
            {
                TargetCameraOrientation = Quaternion.LookRotation(objBounds.center - TargetCameraPos);
            }
            else
            {
                TargetCameraOrientation = Quaternion.Euler(Rot);
            }

        }
        else
        {
            Debug.Log("Moving camera to associate with object center");
            if(Rotation == string.Empty)
            {
                TargetCameraOrientation = Quaternion.LookRotation(TargetObject.transform.position - TargetCameraPos);
            }
            else
            {
                TargetCameraOrientation = Quaternion.Euler(Rot);            
            }

        }
        StartTime = Time.time;
        TotalTravelTime = Time.time + ((TargetCameraPos - OriginalCameraPos).magnitude * dur);
        TotalTurnTime = Time.time + (dur);

    }
    public override void OnUpdate()
    {
        // TotalTurnTime minus StartTime equals Duration, so rotT is elapsed time over Duration;
        // with Duration 2, one second in gives 0.5, which SmoothStep also maps to 0.5.
        float rotT = (Time.time - StartTime) / (TotalTurnTime - StartTime);

        // The step finishes once more than Duration seconds have passed since Begin.
        if (rotT >= 1 && Time.time > StartTime + dur && Time.time > TotalTurnTime)
        {
            Finished();
        }
        if (rotT >= 1)
        {
            if (!UseRotation)
            {
                Camera.main.transform.parent.LookAt(TargetObject.transform.position, Vector3.up);
            }
            else
            {
                Camera.main.transform.parent.rotation = TargetCameraOrientation;
            }
        }
        else
        {
            Quaternion prevOri = Camera.main.transform.parent.rotation;

            // Looking at the target each frame and then blending from the start orientation toward
            // that look rotation lets the turn follow a target that moves.
            if (!UseRotation)
            {
                Camera.main.transform.parent.LookAt(TargetObject.transform.position, Vector3.up);

                Camera.main.transform.parent.rotation = Quaternion.Slerp(OriginalCameraOrientation, Camera.main.transform.parent.rotation, Mathf.SmoothStep(0, 1, rotT));
            }
            else
            {
                Camera.main.transform.parent.rotation = Quaternion.Slerp(OriginalCameraOrientation, TargetCameraOrientation, Mathf.SmoothStep(0, 1, rotT));
            }
        }

        float transT = (Time.time - StartTime) / dur;

        // At the end the parent snaps exactly to the end position and the local offset is cleared
        // again.
        if (transT >= 1)
        {
            Camera.main.transform.parent.position = TargetCameraPos;
            Camera.main.transform.localPosition = Vector3.zero;
        }
        else
        {
            Camera.main.transform.parent.position = Vector3.Lerp(OriginalCameraPos, TargetCameraPos, Mathf.SmoothStep(0, 1, transT));
        }
    }
    /// <summary>
    /// Skipping jumps to the end position but leaves rotation where it was.
    /// </summary>
    public override void Skip()
    {
        Camera.main.transform.parent.position = TargetCameraPos;
        Camera.main.transform.localPosition = Vector3.zero;
    }
    public override void Cleanup()
    {
        Object.Destroy(CameraTarget);
    }
}
