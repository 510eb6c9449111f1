/*
 * Adds a sub-camera, either as a world camera placed by optional Position and Rotation strings and
 * optionally attached to a named asset, or as a security feed camera when Type is "Feed". Any
 * other Type adds nothing, and the step finishes in the same call either way.
 */
using UnityEngine;

public class scriptaddsubcamera : ScriptStep
{
    public string Name;
    public string Position;
    public string Rotation;

    public string Type = "World";
    public string FeedName = string.Empty;

    public string AttachTo = string.Empty;

    public override void Begin()
    {
        base.Begin();

        if (Type == "World")
        {
            //Local attachment
            GameObject p = null;
            GameObject tmp = null;

            if (!string.IsNullOrEmpty(AttachTo))
            {
                // A missing asset only raises a minor alarm; p stays null and the camera is still
                // created unattached.
                p = VEAssetHierarchy.Find(AttachTo, null);
                if (p == null)
                {
                    AlarmManager.AddError("12Unable to locate asset: " + AttachTo, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                }
            }

            // Values not given fall back to the main camera's current position or rotation, so
            // only one of the two may be given.
            if (Position != null || Rotation != null)
            {
                Vector3 Pos = Camera.main.transform.position;
                Vector3 Rot;
                Quaternion ROX = Camera.main.transform.rotation;

                if (Position != null)
                {
                    // Expects three comma-separated floats such as "1,2,3"; fewer parts throw when
                    // indexed.
                    string[] Split = Position.Split(',');

                    Pos = new Vector3(float.Parse(Split[0]), float.Parse(Split[1]), float.Parse(Split[2]));
                }

                if (Rotation != null)
                {
                    string[] Split = Rotation.Split(',');

                    Rot = new Vector3(float.Parse(Split[0]), float.Parse(Split[1]), float.Parse(Split[2]));
                    ROX = Quaternion.Euler(Rot);
                }

                tmp = RoamingCameras.AddSubCamera(Pos, ROX, p);
            }
            else
            {
                tmp = RoamingCameras.AddSubCamera(p);                
            }

            // The name is applied only when one was given and AddSubCamera returned an object.
            if (Name != null && tmp != null)
            {
                tmp.name = Name;
            }
        }
        else if (Type == "Feed")
        {
            SubCameraUI.AddSecuritySubCamera(FeedName, Name);
        }

        Finished();
    }
}
