/*
 * Draws a four-pane viewport overlay and, for a selected object, a button menu placed beside that
 * object's screen position, offering move, scale and rotate through the placement component and a
 * multi-step connection flow. Select stores the object and camera, and OnGUI draws the buttons for
 * the current State, which the connection flow advances Default, ConnectionFrom, ConnectionTo,
 * ConnectionWith, while each connection step's Cancel returns to the previous step. Choosing a
 * target starts a two-second eased camera move run by Update and makes the target the selected
 * object. The last step creates a LinkEditorAdjustable joining the chosen endpoints.
 */
using UnityEngine;

public class ObjectSelectionUI : MonoBehaviour {
    /// <summary>
    /// Stages of the menu drawn in OnGUI, in the order the connection flow walks them.
    /// </summary>
    enum MenuType
    {
        Default, 
        ConnectionFrom, 
        ConnectionTo, 
        ConnectionWith
    }

    private Camera SourceCamera;
    private GameObject SelectedObject;
    public DynamicObjectPlacement ObjectPlacer;
    public Camera DefaultCamera;
    private Identity I;
    public Texture Black;
    public Color GUIColor;
    private MenuType State = MenuType.Default;
    
    /// <summary>
    /// -1 means no camera move is running; otherwise it holds the Time.time at which the move ends,
    /// two seconds after it began.
    /// </summary>
    private float ZoomTimer = -1;
    private float InitialCameraSize, FinalDistance = 2, FinalCameraSize = 2;
    private Vector3 InitialPos, FinalPos;
    /// <summary>
    /// LinkFrom is the chosen start point of the link, and OriginObject keeps the object selected
    /// before the menu moved on to the target.
    /// </summary>
    private GameObject OriginObject, TargetObject, LinkFrom;

    public Material LinkMaterial;
    
    /// <summary>
    /// A null camera falls back to DefaultCamera. The selection is replaced only while the placer's
    /// ToPosition is null, but State and the camera rig are reset on every call.
    /// </summary>
    public void Select (GameObject G, Camera Cam) {
        State = MenuType.Default;
        if(Cam == null)
        {
            Cam = DefaultCamera;
        }

        if (ObjectPlacer.ToPosition == null)
        {
            SelectedObject = G;
            I = SelectedObject.GetComponent<Identity>();
            SourceCamera = Cam;
        }

        ObjectPlacer.EditorCameraParent.transform.position = Vector3.zero;
	}
	
	// Update is called once per frame
	void Update () {
        if (ZoomTimer != -1)
        {
            // The timer was set to start plus 2, so Value runs 1 - 2/2 = 0 at the start, 0.5 after
            // one second and 1 at the end.
            float Value = 1.0f - (ZoomTimer - Time.time) / 2.0f;
            if (Value > 1)
            {
                // Past the end, snap to the target and clear the timer so later frames leave the
                // rig alone.
                ZoomTimer = -1;
                ObjectPlacer.EditorCameraParent.transform.position = FinalPos;
            }
            else
            {
                // SmoothStep eases both ends, e.g. a raw 0.25 becomes 3(0.0625) - 2(0.015625) =
                // 0.15625.
                Value = Mathf.SmoothStep(0.0f, 1.0f, Value);
                ObjectPlacer.EditorCameraParent.transform.position = Vector3.Lerp(InitialPos, FinalPos, Value);
            }
        }
	}

    void OnGUI()
    {
        // Alpha is forced to 1 so the divider bars are drawn opaque.
        GUI.color = new Color(GUIColor.r, GUIColor.g, GUIColor.b, 1);

        float HalfX, HalfY;
        // Integer division happens before the float assignment, so a width of 1281 gives 640.
        HalfX = Screen.width / 2;
        HalfY = Screen.height / 2;

        // Two 8-pixel bars centred on the screen's midlines split it into the four panes named by
        // the labels below.
        GUI.DrawTexture(new Rect(0, HalfY - 4, Screen.width, 8), Black);
        GUI.DrawTexture(new Rect(HalfX - 4, 0, 8, Screen.height), Black);

        GUI.color = new Color(GUIColor.r, GUIColor.g, GUIColor.b, GUIColor.a);

        GUI.Label(new Rect(2, 2, 200, 20), "Above");
        GUI.Label(new Rect(HalfX + 8, 2, 200, 20), "Perspective");
        GUI.Label(new Rect(HalfX + 8, HalfY + 2, 200, 20), "Front");
        GUI.Label(new Rect(2, HalfY + 2, 200, 20), "Left");

        // White so the menu buttons are not tinted by GUIColor.
        GUI.color = Color.white;
        
        //Dynamically created menu system
        if (SelectedObject != null && ObjectPlacer.ToPosition == null)
        {
            //Summary at the top
            GUI.Box(new Rect(10, 10, Screen.width - 20, 20), I.Name);

            //Converting the position to GUI points
            Vector3 Place = SourceCamera.WorldToScreenPoint(SelectedObject.transform.position);
            // WorldToScreenPoint measures y from the bottom while GUI rects measure from the top,
            // so on a 1080-pixel screen y = 100 becomes 980.
            Place.y = Screen.height - Place.y;

            if (State == MenuType.Default)
            {
                // Edit buttons sit in a column to the left of the object; Connect and Cancel sit
                // to the right.
                if(GUI.Button(new Rect(Place.x - 190, Place.y - 30, 180, 30), "Move"))
                {
                    // Each edit button hands the object to the placer and then limits it to one
                    // kind of change.
                    ObjectPlacer.StartPositioning(SelectedObject);
                    ObjectPlacer.MoveOnly();
                }

                if (GUI.Button(new Rect(Place.x - 190, Place.y + 5, 180, 30), "Scale"))
                {
                    ObjectPlacer.StartPositioning(SelectedObject);
                    ObjectPlacer.ScaleOnly();
                }

                if (GUI.Button(new Rect(Place.x - 190, Place.y + 40, 180, 30), "Rotate"))
                {
                    ObjectPlacer.StartPositioning(SelectedObject);
                    ObjectPlacer.RotateOnly();
                }

                if (GUI.Button(new Rect(Place.x + 10, Place.y - 15, 180, 30), "Connect"))
                {
                    // Starts a two-second move of the rig from where it is to the centre of the
                    // object's renderer bounds, so the object needs a Renderer.
                    ZoomTimer = Time.time + 2.0f;
                    State = MenuType.ConnectionFrom;
                    InitialPos = ObjectPlacer.EditorCameraParent.transform.position;
                    FinalPos = SelectedObject.GetComponent<Renderer>().bounds.center;
                }

                if(GUI.Button(new Rect(Place.x + 10, Place.y + 20, 180, 30), "Cancel"))
                {
                    // Clearing the selection hides the whole menu.
                    SelectedObject = null;
                }
            }
            else if (State == MenuType.ConnectionFrom)
            {
                // "Object Center" is offered only when the object has no children; otherwise one
                // of the children must be the start point.
                bool HasChildOption = false;
                // Buttons stack 35 pixels apart from 15 above the object's point, so the third
                // starts 55 below it.
                float YOffset = -15;

                for (int i = 0; i < SelectedObject.transform.childCount; i++)
                {
                    if (GUI.Button(new Rect(Place.x + 10, Place.y + YOffset, 180, 30), SelectedObject.transform.GetChild(i).gameObject.name))
                    {
                        LinkFrom = SelectedObject.transform.GetChild(i).gameObject;
                        State = MenuType.ConnectionTo;
                    }
                    HasChildOption = true;
                    YOffset += 35;
                }

                if (!HasChildOption)
                {
                    if (GUI.Button(new Rect(Place.x + 10, Place.y + YOffset, 180, 30), "Object Center"))
                    {
                        LinkFrom = SelectedObject;
                        State = MenuType.ConnectionTo;
                    }
                    YOffset += 35;
                }

                if (GUI.Button(new Rect(Place.x + 10, Place.y + YOffset, 180, 30), "Cancel"))
                {
                    State = MenuType.Default;
                }
            }
            else if(State == MenuType.ConnectionTo)
            {
                float YOffset = -15;
                // Each RelatedTo component on the object becomes one target button labelled with
                // its target and relationship; with none, only Cancel is shown.
                RelatedTo[] Relationships = SelectedObject.GetComponents<RelatedTo>();

                foreach (RelatedTo Relation in Relationships)
                {
                    if (GUI.Button(new Rect(Place.x + 10, Place.y + YOffset, 180, 30), Relation.Target.gameObject.name + " (" + Relation.Relationship + ")"))
                    {
                        TargetObject = Relation.Target;
                        State = MenuType.ConnectionWith;
                        ZoomTimer = Time.time + 2.0f;
                        InitialPos = ObjectPlacer.EditorCameraParent.transform.position;
                        FinalPos = TargetObject.GetComponent<Renderer>().bounds.center;

                        // The target becomes the selected object so the next menu is anchored at
                        // the target's screen position.
                        OriginObject = SelectedObject;
                        SelectedObject = TargetObject;

                        Debug.Log("Moving From " + InitialPos + " to " + FinalPos);
                    }
                    YOffset += 35;
                }

                if (GUI.Button(new Rect(Place.x + 10, Place.y + YOffset, 180, 30), "Cancel"))
                {
                    // Returns to choosing the start point, not to the default menu.
                    State = MenuType.ConnectionFrom;
                }
            }
            else if(State == MenuType.ConnectionWith)
            {
                bool HasChildOption = false;
                float YOffset = -15;

                // Mirrors the start-point step, but lists the target's children as end points.
                for (int i = 0; i < TargetObject.transform.childCount; i++)
                {
                    if (GUI.Button(new Rect(Place.x + 10, Place.y + YOffset, 180, 30), TargetObject.transform.GetChild(i).gameObject.name))
                    {
                        State = MenuType.Default;

                        // The link lives on a new empty object parented to the target and joins
                        // LinkFrom to the chosen child.
                        GameObject Link = new GameObject();
                        LinkEditorAdjustable A = Link.AddComponent<LinkEditorAdjustable>();
                        Link.transform.parent = TargetObject.transform;

                        A.WorldPoints = new GameObject[2];
                        A.WorldPoints[0] = LinkFrom;
                        A.WorldPoints[1] = TargetObject.transform.GetChild(i).gameObject;
                        A.MaterialToUse = LinkMaterial;

                        // Both endpoints get a RebuildOnChange that refers back to this link.
                        RebuildOnChange Rebuild = A.WorldPoints[0].AddComponent<RebuildOnChange>();
                        Rebuild.Master = A;
                        Rebuild = A.WorldPoints[1].AddComponent<RebuildOnChange>();
                        Rebuild.Master = A;
                    }
                    HasChildOption = true;
                    YOffset += 35;
                }

                if (!HasChildOption)
                {
                    if (GUI.Button(new Rect(Place.x + 10, Place.y + YOffset, 180, 30), "Object Center"))
                    {
                        State = MenuType.Default;

                        // Unlike the child branch, no RebuildOnChange components are added to the
                        // endpoints here.
                        GameObject Link = new GameObject();
                        LinkEditorAdjustable A = Link.AddComponent<LinkEditorAdjustable>();
                        Link.transform.parent = TargetObject.transform;

                        A.WorldPoints = new GameObject[2];
                        A.WorldPoints[0] = LinkFrom;
                        A.WorldPoints[1] = TargetObject;
                        A.MaterialToUse = LinkMaterial;
                    }
                    YOffset += 35;
                }

                if (GUI.Button(new Rect(Place.x + 10, Place.y + YOffset, 180, 30), "Cancel"))
                {
                    // Returns to the list of related targets.
                    State = MenuType.ConnectionTo;
                }
            }
        }
    }
}
