/*
 * Keeps a cylinder body aimed at RodEnd and slides Rod along its starting local offset in
 * proportion to the body-to-RodEnd distance, scaled against the distance measured in Start.
 */
using UnityEngine;

public class CylinderMove : MonoBehaviour
{
    public Vector3 RotationAxis = new Vector3( 0.0f, 1.0f, 0.0f );
    public Vector3 RotationOffset = new Vector3( 0.0f, 0.0f, 90.0f );

    /// Target in parent space
    private Vector3 m_Target = Vector3.zero; 
    
    public Transform ConnectedTo;
    public Transform Rod;
    public Transform RodEnd;

    /// distance between two points at retracted position
    private float m_OriginalDist; 

    private Vector3 m_OriginalDiff = Vector3.zero;

    private Vector3 LastDiff = Vector3.zero;

    private float CylLength;

    void Start( )
    {
        m_Target = ConnectedTo.InverseTransformPoint( RodEnd.position ); 

        CylLength = ( Rod.transform.position - transform.position ).magnitude;

        // Rod extension at startup: the distance to RodEnd minus the fixed body-to-Rod length.
        float OriginalDist = ( RodEnd.transform.position - transform.position ).magnitude - CylLength;

        m_OriginalDiff = Rod.transform.localPosition;
        m_OriginalDist = OriginalDist;
    }

    void Update( )
    {
        Vector3 CurrentDiff = RodEnd.transform.position - transform.position;
        // Work is skipped while RodEnd holds the same offset from the body as in the previous
        // frame.
        if ( CurrentDiff == LastDiff )
        {
            return;
        }
        LastDiff = CurrentDiff;

        float ThisLength = CurrentDiff.magnitude - CylLength;

        // Example: CylLength 2 and a start distance of 3 give m_OriginalDist 1; a current distance
        // of 3.5 gives perc 1.5, so Rod sits at 1.5 times its start offset.
        float perc = ThisLength / m_OriginalDist;
        transform.LookAt( RodEnd.transform, Vector3.up );
        // Multiplying on the right applies RotationOffset in the body's local axes after LookAt
        // aims its forward at RodEnd.
        transform.rotation *= Quaternion.Euler( RotationOffset );

        Rod.transform.localPosition = m_OriginalDiff * perc; 
    }

    void OnDrawGizmos( )
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine( transform.position, Rod.position );
        Gizmos.color = Color.red;
        Gizmos.DrawLine( Rod.position, RodEnd.position );
    }
}
