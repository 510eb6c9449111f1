/*
 * Animates a zoom from a base map into a stack of nested map quads built for a chosen target, then
 * whites the screen out and loads the Outdoor scene. Start measures the map's world size from its
 * child meshes and converts the DMS corner coordinates into decimal degrees. ConvertToPercentage
 * and ConvertToWorld then place any DMS coordinate pair on the map, and PipeLine uses them too.
 * StartZoom must run after Start: it builds the levels from a sequence file under Resources and
 * sets Stage to 1. Update then pans the base texture toward the target in stage 1 and scales this
 * object up in stage 2, while OnGUI watches WhiteoutLevel to load the next scene.
 */
using UnityEngine;
using System;
using System.Xml;

/// <summary>
/// Serializable record of a named asset with a float latitude, a float longitude and an integer
/// status.
/// </summary>
[System.Serializable]
public class VirtualAsset
{
    public string Name;
    public float Lat;
    public float Long;
    public int Status;
}

public class AssetList : MonoBehaviour
{
    public VirtualAsset[] Assets;
}

/// <summary>
/// PipeLine copies each stop's name and raw DMS coordinate strings into this component on the
/// marker it creates, without converting them.
/// </summary>
public class ClickablePoint : MonoBehaviour
{
    public string Name;
    public string Lat;
    public string Long;

    void Start() { }
    void Update() { }
}

public class DynamicMapZoom : MonoBehaviour
{
    public Camera OrthoCamera;
    public GameObject Base;
    public Material MapMaterial;

    /// <summary>
    /// Corners of the map as DMS strings of degrees, minutes and seconds, split by spaces or
    /// commas. Start converts them into the *Dec fields, which bound every percentage conversion.
    /// </summary>
    public string StartLat;
    public string StartLong;
    public string EndLat;
    public string EndLong;

    /// <summary>
    /// Target names the Resources folder Map/&lt;Target&gt; that holds the sequence file and the
    /// numbered level textures. TargetLat and TargetLong are the DMS strings of the point to pan
    /// to.
    /// </summary>
    public string Target;
    public string TargetLat;
    public string TargetLong;

    /// <summary>
    /// ZoomTiming and MoveTiming are durations in seconds for stages 2 and 1. MaxZoomLevel is the
    /// final uniform scale of this object.
    /// </summary>
    public float ZoomTiming = 5;
    public float MoveTiming = 1;
    public float MaxZoomLevel = 100;

    private float StartLatDec = 0;
    private float StartLongDec = 0;
    private float EndLatDec = 0;
    private float EndLongDec = 0;

    public Texture2D Whiteout;
    public GameObject Overlay;
    /// <summary>
    /// Rises from 0 to 1 over the last tenth of the zoom, and OnGUI loads the Outdoor scene once it
    /// reaches 1.
    /// </summary>
    float WhiteoutLevel = 0.0f;

    private float StartT;
    /// <summary>
    /// 0 is idle, 1 is panning, 2 is zooming and 3 is fading the whiteout back down.
    /// </summary>
    private float Stage = 0;

    /// <summary>
    /// Largest child mesh width in world units, found in Start. PipeLine treats 0 as not yet
    /// measured and waits.
    /// </summary>
    public float MaxWidth;
    private float MaxHeight;

    private float ZoomLevel;
    private Vector3 EndPos;

    /// <summary>
    /// Texture offsets for the stage 1 pan, in UV units.
    /// </summary>
    private float OffsetXStart;
    private float OffsetXEnd;
    private float OffsetYStart;
    private float OffsetYEnd;

    public string ZoomScene = "";

    /// <summary>
    /// After StartZoom, each entry holds the object scale at which that level is hidden, not the
    /// raw scale read from the file.
    /// </summary>
    private float[ ] Altitudes;
    private GameObject[ ] Levels;

    /// <summary>
    /// Recursively sets the alpha of each material on GO and its descendants to Amount, using the
    /// first of _Color, _Tint or _TintColor that the material has and keeping its RGB. An object
    /// named MapBase returns at once, so neither it nor anything under it is faded.
    /// </summary>
    public static void Fade( GameObject GO, float Amount )
    {
        if ( GO.name == "MapBase" )
        {
            return;
        }

        if ( GO.GetComponent< Renderer >() != null )
        {
            for ( int n = 0; n < GO.GetComponent< Renderer >( ).materials.Length; n++ )
            {
				if ( GO.GetComponent< Renderer >( ).materials[ n ].HasProperty( "_Color" ) )
				{
                	Color C = GO.GetComponent< Renderer >( ).materials[ n ].GetColor( "_Color" );
                	GO.GetComponent< Renderer >( ).materials[ n ].SetColor( "_Color", new Color( C.r, C.g, C.b, Amount ) );
				}
				else if ( GO.GetComponent< Renderer >( ).materials[ n ].HasProperty( "_Tint" ) )
				{
                	Color C = GO.GetComponent< Renderer >( ).materials[ n ].GetColor( "_Tint" );
                	GO.GetComponent< Renderer >( ).materials[ n ].SetColor( "_Tint", new Color( C.r, C.g, C.b, Amount ) );
				}
				else if ( GO.GetComponent< Renderer >( ).materials[ n ].HasProperty( "_TintColor" ) )
				{
                	Color C = GO.GetComponent< Renderer >( ).materials[ n ].GetColor( "_TintColor" );
                	GO.GetComponent< Renderer >( ).materials[ n ].SetColor( "_TintColor", new Color( C.r, C.g, C.b, Amount ) );
				}
            }
        }
        else
        {
            LineRenderer L = GO.GetComponent< LineRenderer >( );
            if ( L != null )
            {
                for ( int n = 0; n < L.materials.Length; n++ )
                {
                    L.materials[ n ].SetColor( "_Color", new Color( 1, 1, 1, Amount ) );
                }
            }
        }

        for ( int n = 0; n < GO.transform.childCount; n++ )
        {
            Fade( GO.transform.GetChild( n ).gameObject, Amount );
        }
    }

    /// <summary>
    /// Destroys every descendant of GO depth first and leaves GO itself in place. Unity defers
    /// Destroy to the end of the frame, so childCount and the child indexes stay stable while the
    /// loop runs.
    /// </summary>
    private void KillChildren( GameObject GO )
    {
        for ( int n = 0; n < GO.transform.childCount; n++ )
        {
            KillChildren( GO.transform.GetChild( n ).gameObject );

            Destroy( GO.transform.GetChild( n ).gameObject );
        }
    }

    /// <summary>
    /// Splits on spaces, or on commas when no space is present, then adds degrees, minutes/60 and
    /// seconds/3600. For example, "51 30 15" gives 51 + 0.5 + 0.004167 = 51.504167. Input with
    /// fewer than three parts throws.
    /// </summary>
    float ConvertDMSToDec( string A )
    {
        float V = 0;

        string[ ] Parts = A.Split( new char[ ] { ' ' } );
        if ( Parts.Length == 1 )
        {
            Parts = A.Split( new char[ ] { ',' } );
        }

        V += float.Parse( Parts[ 0 ] );
        V += float.Parse( Parts[ 1 ] ) / 60;
        V += float.Parse( Parts[ 2 ] ) / 3600;

        return V;
    }

    /// <summary>
    /// Maps decimal longitude x and latitude y to 0..1 across the map bounds, flipping y so the
    /// start latitude maps to 1. With longitudes 0 to 10 and latitudes 50 to 60, the point (2.5,
    /// 55) gives (0.25, 0.5). Equal start and end values divide by zero.
    /// </summary>
    Vector2 ConvertToPercentage( float x, float y )
    {
        return new Vector2( ( x - StartLongDec ) / ( EndLongDec - StartLongDec ), 1 - ( y - StartLatDec ) / ( EndLatDec - StartLatDec ) );
    }

    Vector2 ConvertToPercentage( string sx, string sy )
    {
        return ConvertToPercentage( ConvertDMSToDec( sx ), ConvertDMSToDec( sy ) );
    }

    /// <summary>
    /// Scales the percentage by the measured map size and shifts it so that 0.5 lands on the
    /// origin; with MaxWidth 10, an x of 0.25 becomes -2.5. Arguments are longitude then latitude
    /// as DMS strings, and Start must have run first.
    /// </summary>
    public Vector2 ConvertToWorld( string x, string y )
    {
        float cx, cy;
        Vector2 V = ConvertToPercentage( x, y );
        cx = V.x;
        cy = V.y;

        cx *= MaxWidth;
        cx -= ( MaxWidth / 2 );
        cy *= MaxHeight;
        cy -= ( MaxHeight / 2 );

        return new Vector2( cx, cy );
    }

    /// <summary>
    /// Sets _Alpha on the first material of every descendant of GO, deepest first, but not on GO
    /// itself. Each descendant must have a Renderer.
    /// </summary>
    private void SetAlpha( GameObject GO, float Alpha )
    {
        for ( int n = 0; n < GO.transform.childCount; n++ )
        {
            SetAlpha( GO.transform.GetChild( n ).gameObject, Alpha );

            GO.transform.GetChild( n ).gameObject.GetComponent<Renderer>( ).materials[ 0 ].SetFloat( "_Alpha", Alpha );
        }
    }

    /// <summary>
    /// Disables the main camera's PointChooser for the duration of the animation, clears any
    /// earlier levels, sets the pan target, builds the levels and enters stage 1.
    /// </summary>
    public void StartZoom( )
    {
        PointChooser PC = Camera.main.GetComponent<PointChooser>( );
        PC.enabled = false;

        StartT = Time.time;

        KillChildren( Base );

        Vector2 V = ConvertToPercentage( TargetLong, TargetLat );

        Debug.Log( "Start = " + StartLat + " / End = " + EndLat + " / Target = " + TargetLat );

        OffsetXStart = 0;
        OffsetYStart = 0;

        // The end offset is measured from the map centre, so a target at (0.75, 0.5) pans the
        // texture by (0.25, 0).
        OffsetXEnd = V.x - 0.5f;
        OffsetYEnd = V.y - 0.5f;

        TextAsset asset = ( TextAsset )Resources.Load( "Map/" + Target + "/sequence", typeof( TextAsset ) );
        // When the sequence file is missing, an error is logged and Stage stays unchanged,
        // although the old levels have already been removed.
        if ( asset == null )
        {
            Debug.LogError( "Unable To Load Sequence File!" );
            return;
        }

        XmlDocument Doc = new XmlDocument( );
        Doc.LoadXml( asset.text );

        // The scale attribute of each zoomlevel element is that level's size relative to the level
        // before it.
        XmlNodeList DimensionNodes = Doc.GetElementsByTagName( "zoomlevel" );
        Altitudes = new float[ DimensionNodes.Count ];
        float[ ] Feathering = new float[ DimensionNodes.Count ];

        for ( int n = 0; n < DimensionNodes.Count; n++ )
        {
            Altitudes[ n ] = ( float )double.Parse( DimensionNodes[ n ].Attributes[ "scale" ].InnerText );
            Feathering[ n ] = 2;
        }

        GameObject LastObject = Base;
        Levels = new GameObject[ Altitudes.Length ];

        for ( int n = 0; n < Altitudes.Length; n++ )
        {
            // Each quad is parented to the previous one, so its scale compounds with its
            // ancestors' scales, and it sits 0.1 above its parent on local y. Its texture is
            // loaded from Map/<Target>/<n+1>.
            GameObject MapLevel = GameObject.CreatePrimitive( PrimitiveType.Quad );
            MapLevel.transform.parent = LastObject.transform;
            MapLevel.transform.localPosition = new Vector3( 0, 0.1f, 0 );
            MapLevel.transform.localScale = new Vector3( Altitudes[ n ], Altitudes[ n ], Altitudes[ n ] );
            MapLevel.transform.localRotation = Quaternion.Euler( 0, 0, 0 );

            MapLevel.name = "Zoom Level " + ( n + 1 );

            Levels[ n ] = MapLevel;

            Texture2D Map = ( Texture2D )Resources.Load( "Map/" + Target + "/" + ( n + 1 ).ToString( ) );
            Renderer[ ] Components = MapLevel.GetComponentsInChildren<Renderer>( );
            Components[ 0 ].materials = new Material[ ] { MapMaterial };

            Components[ 0 ].material.SetTexture( "_MainTex", Map );
            Components[ 0 ].material.SetFloat( "_Feather", Feathering[ n ] );
            Components[ 0 ].material.SetFloat( "_Alpha", 0.0f );

            LastObject = MapLevel;
        }

        // Turns the relative scales into the object scale at which each level is hidden: the
        // product of the reciprocals so far, times 4. Scales of 0.5 then 0.25 give 8 then 32.
        float RollingScale = 1;
        for ( int n = 0; n < Altitudes.Length; n++ )
        {
            RollingScale *= 1 / Altitudes[ n ];

            Altitudes[ n ] = RollingScale * 4;
        }

        // The levels start invisible and are shown only when the pan ends.
        SetAlpha( Base, 0 );

        Stage = 1;
    }

    /// <summary>
    /// Resets the stage, falls back to the first child as Base, measures the map and converts the
    /// corner coordinates. All later conversions read these values.
    /// </summary>
    void Start()
    {
        Stage = 0;

        if ( Base == null )
        {
            Base = base.transform.GetChild( 0 ).gameObject;
        }

        Base.GetComponent<Renderer>( ).materials[ 0 ].SetFloat( "_Feather", 0.0f );

        MaxWidth = 0;
        MaxHeight = 0;
        // The largest bounds of any child mesh become the map's world width and height.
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

        StartLatDec = ConvertDMSToDec( StartLat );
        StartLongDec = ConvertDMSToDec( StartLong );

        EndLatDec = ConvertDMSToDec( EndLat );
        EndLongDec = ConvertDMSToDec( EndLong );
    }

    /// <summary>
    /// In stage 3 the whiteout falls by one per second until it reaches 0, and the stage then
    /// returns to idle. At 1 or above, the Outdoor scene is loaded.
    /// </summary>
    void OnGUI( )
    {
        if ( WhiteoutLevel > 0 )
        {
            if ( Stage == 3 )
            {
                WhiteoutLevel -= Time.deltaTime;
                if ( WhiteoutLevel <= 0 )
                {
                    WhiteoutLevel = 0;
                    Stage = 0;
                }
            }

            if ( WhiteoutLevel >= 1 )
            {
                Application.LoadLevel( "Outdoor" );
            }
        }
    }

    void Update( )
    {
        if ( Stage == 1 ) // Moving To Correct Position
        {
            // t is the pan progress, clamped to 1. Reaching exactly 1 moves to stage 2 with a
            // fresh StartT and makes the levels visible.
            float t = ( Time.time - StartT ) / MoveTiming;
            if ( t >= 1 )
            {
                t = 1;
            }

            float mx = Mathf.Lerp( OffsetXStart, OffsetXEnd, t );
            float my = Mathf.Lerp( OffsetYStart, OffsetYEnd, t );

            Base.GetComponent<Renderer>( ).material.SetTextureOffset( "_MainTex", new Vector2( mx, my ) );

            if ( t == 1 )
            {
                Stage = 2;
                StartT = Time.time;
                SetAlpha( Base, 1 );
            }
        }

        if ( Stage == 2 ) // Zooming!
        {
            // ZoomLevel is the fraction of ZoomTiming that has elapsed, clamped to 1.
            ZoomLevel = ( Time.time - StartT ) / ZoomTiming;
            if ( ZoomLevel > 1 )
            {
                ZoomLevel = 1;
            }

            // Move = 1 - sqrt(1 - z) starts slowly and then speeds up, and SmoothStep eases it
            // between 1 and MaxZoomLevel. A z of 0.75 gives a Move of 0.5 and, with MaxZoomLevel
            // 100, a Size of 50.5.
            float Move = ( 1.0f - Mathf.Sqrt( 1 - ZoomLevel ) );
            float Size = Mathf.SmoothStep( 1, MaxZoomLevel, Move );

            transform.localScale = new Vector3( Size, Size, 1 );

            // A level is hidden once Size passes its threshold. The loop leaves out the last two
            // levels, so they stay enabled.
            for ( int n = 0; n < Levels.Length - 2; n++ )
            {
                if ( Size > Altitudes[ n ] )
                {
                    if ( Levels[ n ].GetComponent< Renderer >( ).enabled == true )
                    {
                        Levels[ n ].GetComponent< Renderer >( ).enabled = false;
                    }
                }
            }

            // Over the last tenth of the zoom the whiteout climbs linearly; a ZoomLevel of 0.95
            // gives 0.5, and the value reaches 1 at the end.
            if ( ZoomLevel > 0.9 )
            {
                WhiteoutLevel = ( ZoomLevel - 0.9f ) * 10;
            }

            if ( ZoomLevel > 1 )
            {
                StartT = Time.time;
                Stage = 3;
            }
        }
    }
}
