/*
 * Sets this object's world rotation every frame from Roll and Pitch, applied inside a reference
 * frame built from one parent axis and world up. That axis enters only through a cross product
 * with world up, so only its horizontal heading counts and the parent's tilt does not carry over.
 */
using UnityEngine;

public class AbsoluteAngle : MonoBehaviour
{
    public enum ForwardDirection
    {
        forward,
        backward,
        right,
        left,
        up,
        down,
    };

    public ForwardDirection World = ForwardDirection.forward;
    Quaternion Trans = Quaternion.identity;
    public float Pitch = 0;
    public float Roll = 0;
    /// <summary>
    /// Per-degree weights that turn Roll and Pitch into Euler angles; the defaults send Roll to the
    /// x angle and Pitch to the z angle.
    /// </summary>
    public Vector3 RollApply = new Vector3( 1, 0, 0 );
    public Vector3 PitchApply = new Vector3( 0, 0, 1 );

    void Start( )
    {
        Vector3 Forward = transform.parent.forward;
        if ( World == ForwardDirection.right )
        {
            Forward = transform.parent.right;
        }

        if ( World == ForwardDirection.left )
        {
            Forward = -transform.parent.right;
        }

        if ( World == ForwardDirection.up )
        {
            Forward = transform.parent.up;
        }

        if ( World == ForwardDirection.down )
        {
            Forward = -transform.parent.up;
        }

        if ( World == ForwardDirection.forward )
        {
            Forward = transform.parent.forward;
        }

        if ( World == ForwardDirection.backward )
        {
            Forward = -transform.parent.forward;
        }

        Vector3 Cross = Vector3.Cross( Forward, Vector3.up );
        Quaternion Relative = Quaternion.LookRotation( Vector3.up, Cross );

        Trans = transform.rotation * Quaternion.Inverse( Relative );
    }

    void Update( )
    {
        // A NaN angle, or an exception while building the rotation, skips the frame and keeps the
        // last rotation.
        if (float.IsNaN(Roll))
        {
            return;
        }

        if (float.IsNaN(Pitch))
        {
            return;
        }

        Quaternion ScreenTransform;

        try 
        {
            // With the default weights, Roll 30 and Pitch 10 give Euler(30, 0, 10).
            ScreenTransform = Quaternion.Euler( ( Roll * RollApply ) + ( Pitch * PitchApply ) );
        } 
        catch 
        {
            return;
        }

        Vector3 Forward = transform.parent.forward;
        if ( World == ForwardDirection.right )
        {
            Forward = transform.parent.right;
        }

        if ( World == ForwardDirection.left )
        {
            Forward = -transform.parent.right;
        }

        if ( World == ForwardDirection.up )
        {
            Forward = transform.parent.up;
        }

        if ( World == ForwardDirection.down )
        {
            Forward = -transform.parent.up;
        }

        if ( World == ForwardDirection.forward )
        {
            Forward = transform.parent.forward;
        }

        if ( World == ForwardDirection.backward )
        {
            Forward = -transform.parent.forward;
        }

        // The cross product is horizontal and perpendicular to the heading; LookRotation then aims
        // the frame's forward at world up, with that vector as its up.
        Vector3 Cross = Vector3.Cross( Forward, Vector3.up );
        Quaternion Relative = Quaternion.LookRotation( Vector3.up, Cross );

        // The angle rotation is applied in that frame's local axes and replaces any rotation the
        // object had.
        transform.rotation = Relative * ScreenTransform;
    }

    void OnDestroy( )
    {
        transform.rotation = Quaternion.identity;
    }
}
