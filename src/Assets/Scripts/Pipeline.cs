/*
 * Draws a pipeline route over the map using the DynamicMapZoom on the same object: a line through
 * every stop and an instantiated marker at each stop. Update builds these lazily on the first
 * frame where the map component exists and has measured its size. After that, each frame recolours
 * the markers whose Status changed and resets every Status to 0. Anything that flags a stop as bad
 * must therefore set its Status to 1 again every frame.
 */
using UnityEngine;

[System.Serializable]
public class PipelineStop
{
    public string Name;
    public string Lat;
    public string Long;
    public int Status;

    public GameObject Point;
}

public class PipeLine : MonoBehaviour
{
    public Material GoodPoint;
    public Material BadPoint;

    public GameObject PipelinePoint;
    public PipelineStop[] Parts;
    /// <summary>
    /// Holds the Status values seen last frame, used to detect changes.
    /// </summary>
    private int[ ] OldStates;

    LineRenderer Rndr;
    GameObject[ ] Points;
    DynamicMapZoom MapInfo;

    void Start( )
    {

    }

    /// <summary>
    /// Deactivates G and all of its descendants, children before parents.
    /// </summary>
    private void HideIt( GameObject G )
    {
        for ( int n = 0; n < G.transform.childCount; n++ )
        {
            GameObject Child = G.transform.GetChild( n ).gameObject;
            HideIt( Child );
        }

        G.active = false;
    }

    /// <summary>
    /// Hides every marker and the line. Points and Rndr are assigned only by the setup in Update.
    /// </summary>
    public void Disable( )
    {
        foreach ( GameObject O in Points )
        {
            HideIt( O );
        }

        Rndr.enabled = false;
    }

    public void Enable( )
    {
    }

    void Update( )
    {
        // Setup retries each frame until DynamicMapZoom is present and its Start has set MaxWidth;
        // clearing MapInfo forces the retry. OldStates starts at zeros, so stops with status 0
        // keep the prefab's material.
        if ( MapInfo == null )
        {
            OldStates = new int[ Parts.Length ];
            MapInfo = GetComponent<DynamicMapZoom>( );
            if ( MapInfo == null )
            {
                return;
            }

            if ( MapInfo.MaxWidth == 0 )
            {
                MapInfo = null;
                return;
            }

            Rndr = GetComponent<LineRenderer>( );
            if ( Rndr == null )
            {
                Rndr = gameObject.AddComponent<LineRenderer>( );
            }

            Points = new GameObject[ Parts.Length ];

            // This Grabs The Dimensions Of The Map Asset!
            float MaxWidth = 0;
            float MaxHeight = 0;
            MeshRenderer[ ] M2 = GetComponentsInChildren<MeshRenderer>( );
            foreach ( MeshRenderer M in M2 )
            {
                if ( M.bounds.size.x > MaxWidth )
                {
                    MaxWidth = M.bounds.size.x;
                }

                if ( M.bounds.size.y > MaxHeight )
                {
                    MaxHeight = M.bounds.size.y;
                }
            }

            // Adds one line vertex per stop in array order at z -1, while the markers sit at z -2.
            Rndr.SetVertexCount( Parts.Length );
            for ( int n = 0; n < Parts.Length; n++ )
            {
                PipelineStop PS = Parts[ n ];

                Vector2 V = MapInfo.ConvertToWorld( PS.Long, PS.Lat );
                Rndr.SetPosition( n, new Vector3( V.x, V.y, -1 ) );
            }

            for ( int n = 0; n < Parts.Length; n++ )
            {
                GameObject GO = Object.Instantiate( PipelinePoint );
                GO.transform.parent = gameObject.transform;

                Vector2 V = MapInfo.ConvertToWorld( Parts[ n ].Long, Parts[ n ].Lat );
                GO.transform.position = new Vector3( V.x, V.y, -2 );
                Parts[ n ].Point = GO;

                GO.transform.localScale = new Vector3( 1, 1, 1 );
                GO.layer = 8;

                TextMesh Text = GO.GetComponentInChildren<TextMesh>( );
                if ( Text != null )
                {
                    Debug.Log( "Trying To Set Text!" );
                    Text.text = Parts[ n ].Name;
                }

                // The marker prefab must contain a ClickablePoint, which receives the raw DMS
                // strings.
                ClickablePoint C = GO.GetComponentInChildren<ClickablePoint>( );
                C.Name = Parts[ n ].Name;
                C.Lat = Parts[ n ].Lat;
                C.Long = Parts[ n ].Long;

                Points[ n ] = GO;
            }
        }

        if ( MapInfo != null )
        {
            for ( int n = 0; n < Parts.Length; n++ )
            {
                // Only changes are applied: status 1 gives the first child BadPoint, and any other
                // value gives GoodPoint.
                if ( OldStates[ n ] != Parts[ n ].Status )
                {
                    if ( Parts[ n ].Status == 1 )
                    {
                        Parts[ n ].Point.transform.GetChild( 0 ).gameObject.GetComponent<Renderer>( ).material = BadPoint;
                    }
                    else
                    {
                        Parts[ n ].Point.transform.GetChild( 0 ).gameObject.GetComponent<Renderer>( ).material = GoodPoint;
                    }
                }
            }

            // Status is consumed here, so a stop that is not set to 1 again before the next Update
            // reverts to GoodPoint.
            for ( int n = 0; n < Parts.Length; n++ )
            {
                OldStates[ n ] = Parts[ n ].Status;
                Parts[ n ].Status = 0;
            }
        }
    }
}
