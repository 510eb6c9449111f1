/*
 * Runs a two-stage map zoom. StartZoom turns a target latitude and longitude into a position on
 * the child meshes. Update then glides the main camera there over MoveTiming seconds and grows
 * this object's scale from 1 to MaxZoomLevel over ZoomTiming seconds. Stage holds 0 for idle, 1
 * for moving and 2 for zooming.
 */
using UnityEngine;

public class ScaleZoom : MonoBehaviour
{
    public Camera OrthoCamera;

    public float ZoomTiming = 5;
    public float MoveTiming = 1;

    public float StartLat = 0;
    public float StartLong = 0;
    public float EndLat = 100;
    public float EndLong = 100;
    public float MaxZoomLevel = 100;

    public float TargetLat = 50;
    public float TargetLong = 50;

    float StartT;
    float Stage = 0;
    float ZoomLevel;
    Vector3 StartPos;
    Vector3 EndPos;

    float ARatio = 1.5f;

    public string Target;

    public void StartZoom( )
    {
        StartT = Time.time;
        StartPos = OrthoCamera.transform.position;

        float MaxWidth = 0;
        float MaxHeight = 0;
        // The widest and tallest child mesh bounds set the map extent.
        MeshRenderer[ ] M = GetComponentsInChildren<MeshRenderer>( );
        foreach ( MeshRenderer M2 in M )
        {
            if ( M2.bounds.size.x > MaxWidth )
            {
                MaxWidth = M2.bounds.size.x;
            }

            if ( M2.bounds.size.y > MaxHeight )
            {
                MaxHeight = M2.bounds.size.y;
            }
        }

        float XPercent = ( TargetLat - StartLat ) / ( EndLat - StartLat );
        float YPercent = ( TargetLong - StartLong ) / ( EndLong - StartLong );

        XPercent *= MaxWidth;
        // Fractions are mapped onto a span centred on zero; with MaxWidth 20, TargetLat 75 in
        // 0..100 gives 0.75*20-10 = 5.
        XPercent -= MaxWidth / 2;

        YPercent *= MaxHeight;
        YPercent -= MaxHeight / 2;

        EndPos = new Vector3( XPercent, YPercent, OrthoCamera.transform.position.x );
        ARatio = MaxWidth / MaxHeight;

        Stage = 1; // Moving!
    }

    void Start( )
    {
        Stage = 0;
    }
    
    void Update( )
    {
        if ( Input.GetKeyDown( KeyCode.Z ) )
        {
            StartZoom( );
        }

        if ( Stage == 1 ) // Moving To Correct Position
        {
            float t = ( Time.time - StartT ) / MoveTiming;
            if ( t >= 1 )
            {
                t = 1;
            }

            Camera.main.transform.position = new Vector3( Mathf.SmoothStep( StartPos.x, EndPos.x, t ), Mathf.SmoothStep( StartPos.y, EndPos.y, t ), OrthoCamera.transform.position.z );

            if ( t == 1 )
            {
                Stage = 2;
                StartT = Time.time;
            }
        }

        // Checked after stage 1 in the same frame, so zooming begins on the frame the move
        // finishes.
        if ( Stage == 2 ) // Zooming!
        {
            ZoomLevel = ( Time.time - StartT ) / ZoomTiming;
            if ( ZoomLevel > 1 )
            {
                ZoomLevel = 1;
            }

            // 1-sqrt(1-z) starts at half speed and steepens toward the end; z 0.75 gives Move 0.5,
            // and SmoothStep then yields Size 50.5 for MaxZoomLevel 100.
            float Move = ( 1.0f - Mathf.Sqrt( 1 - ZoomLevel ) );
            float Size = Mathf.SmoothStep( 1, MaxZoomLevel, Move );

            // Width is scaled by the map's aspect ratio so the zoom keeps its proportions.
            transform.localScale = new Vector3( Size * ARatio, Size, 1 );

            if ( ZoomLevel > 1 )
            {
                StartT = 0;
                Stage = 0;
            }
        }
    }
}
