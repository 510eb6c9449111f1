/*
 * Tracks which ClickablePoint is under the mouse and labels it on screen. On click it hands the
 * point's name and coordinates to the map, fades the map out over half a second, then starts its
 * zoom.
 */
using UnityEngine;

public class PointChooser : MonoBehaviour
{
    public DynamicMapZoom Map;
    public LayerMask Layers;

    ClickablePoint Pnt;
    float Timing;

    void Start( )
    {

    }

    void OnGUI( )
    {
        if ( Pnt != null )
        {
            GUIStyle Style = GUI.skin.GetStyle( "Box" );
            Style.alignment = TextAnchor.MiddleCenter;

            GUI.Box( new Rect( 20, Screen.height - 60, Screen.width - 40, 40 ), "Click To View " + Pnt.Name, Style );
        }
    }

    void Update( )
    {
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition );

        // A hit without a ClickablePoint also clears the hovered point, since GetComponent yields
        // null.
        if ( Physics.Raycast( ray, out hit, 200.0f, ( int )Layers  ) )
        {
            ClickablePoint CP = hit.transform.gameObject.GetComponent<ClickablePoint>( );
            if ( CP != Pnt )
            {
                Pnt = CP;
            }
        }
        else
        {
            Pnt = null;
        }

        // GetMouseButton is true on every held frame, so Timing restarts each frame until the
        // button is released.
        if ( Input.GetMouseButton( 0 ) )
        {
            if ( Pnt != null )
            {
                Map.Target = Pnt.Name;
                Map.TargetLat = Pnt.Lat;
                Map.TargetLong = Pnt.Long;
                Map.ZoomScene = Map.Target;

                Timing = Time.time;
            }
        }

        // A Timing of 0 means no fade is running; V rises by 2 per second, so after 0.25 s the map
        // sits at fade 0.5.
        if ( Timing != 0 )
        {
            float V = ( Time.time - Timing ) * 2;
            if ( V > 1 )
            {
                V = 1;
                Timing = 0;

                Map.StartZoom( );
            }

            DynamicMapZoom.Fade( Map.gameObject, 1.0f - V );
        }
    }
}
