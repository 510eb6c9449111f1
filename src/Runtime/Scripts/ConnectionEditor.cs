/*
 * Runs a staged, click-driven workflow that links a source asset to a destination asset under a
 * chosen relationship. StartConnecting fills a button list from the ARDIServer relationships, and
 * RelSelected attaches a ConnectionPointEditor to the source. The editor's Done callback advances
 * CurrentStage, a left click in Update picks the destination, and that asset's point is placed the
 * same way. Done then hands both points to PathEditorControl, whose Complete call records the link
 * and returns to idle. Escape, or a new StartConnecting, calls Cancel at any stage.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

// Connects two assets with a relationship link: pick the relationship (RelationshipButton), pick the
// connection point on the source asset (ConnectionPointEditor), click the destination asset and pick its
// point, then route the link (PathEditorControl), which hands the finished CosmeticLinks object to Complete().
public class ConnectionEditor : MonoBehaviour
{
    /// <summary>
    /// Where a link meets an asset: Position and Normal go to PathEditorControl.Connect, and the
    /// source point's Radius sets the link size.
    /// </summary>
    public class ConnectionPointInfo
    {
        public Vector3 Position;
        public Vector3 Normal;
        public float Radius;
        public bool Defined = false;
    }

    /// <summary>
    /// Stages advance in declared order from relationship to routing; Complete or Cancel returns to
    /// idle, the only stage in which Update ignores input.
    /// </summary>
    public enum Stage
    {
        idle,
        relationship,
        source,
        destination,
        destinationpoint,
        routing
    }

    public Stage CurrentStage = Stage.idle;

    /// <summary>
    /// Done copies this reference into SourcePoint or DestinationPoint according to the current
    /// stage, so it must be set before Done runs.
    /// </summary>
    public ConnectionPointInfo PointInfo;
    public ConnectionPointInfo SourcePoint;
    public ConnectionPointInfo DestinationPoint;

    //When set, the connector keeps its size and the sizing step is skipped
    public bool FixedStartScale = false;

    public PathEditorControl PathEditor;
    public GameObject ConPointModel;
    /// <summary>
    /// Passed unchanged, with EditorMask, to every ConnectionPointEditor that EditPoint creates.
    /// </summary>
    public int EditorLayer = 27;
    public LayerMask EditorMask;

    //UI: instructions, continue button and the relationship list (one RelationshipButton per relationship)
    public GameObject Panel;
    public Text Instructions;
    public GameObject ContinueButton;
    public RectTransform RelationshipList;
    public GameObject RelationshipTemplate;

    public GameObject Source;
    public GameObject Destination;
    public ARDIServer.Rel Relationship;
    /// <summary>
    /// Every link passed to Complete is appended here; nothing in this class removes entries.
    /// </summary>
    public List<GameObject> Links = new List<GameObject>();

    /// <summary>
    /// Each RelationshipButton reports its index into this list back through HoverRel, UnHoverRel
    /// and RelSelected.
    /// </summary>
    private List<ARDIServer.Rel> Relationships = new List<ARDIServer.Rel>();
    private List<GameObject> RelButtons = new List<GameObject>();
    private ConnectionPointEditor ActivePointEditor;
    /// <summary>
    /// Holds the instruction set by SetText so UnHoverRel can restore it after hover text replaced
    /// it.
    /// </summary>
    private string LastText = string.Empty;
    private bool LastContinue = false;

    public void StartConnecting(GameObject Asset)
    {
        // Removes buttons and any point editor from an earlier attempt; Cancel also hides the
        // panel, which is why it is shown again below.
        Cancel();
        Source = Asset;
        Destination = null;
        SourcePoint = null;
        DestinationPoint = null;
        CurrentStage = Stage.relationship;

        if (Panel != null)
            Panel.SetActive(true);

        Relationships.Clear();
        // With no ARDIServer the list stays empty, no buttons appear, and the stage waits at
        // relationship until Escape.
        ARDIServer Server = DataCore.GetCore().GetComponent<ARDIServer>();
        if (Server != null)
            Relationships.AddRange(Server.ARDIRelationships);

        if (RelationshipList != null && RelationshipTemplate != null)
        {
            for (int i = 0; i < Relationships.Count; i++)
            {
                GameObject B = GameObject.Instantiate(RelationshipTemplate);
                B.transform.SetParent(RelationshipList, false);
                B.SetActive(true);
                B.name = Relationships[i].Name;
                Text T = B.GetComponentInChildren<Text>();
                if (T != null)
                    T.text = Relationships[i].Name;
                RelationshipButton RB = B.GetComponent<RelationshipButton>();
                if (RB == null)
                    RB = B.AddComponent<RelationshipButton>();
                // Button i reports i back, so the third button selects Relationships[2].
                RB.RelationshipIndex = i;
                RB.CE = this;
                RelButtons.Add(B);
            }
        }

        SetText("Choose the relationship that connects " + Asset.name + " to another asset...", false);
    }

    public void HoverRel(int Index)
    {
        if (Index < 0 || Index >= Relationships.Count)
            return;
        // The hover text replaces only what is displayed; the remembered instruction is kept
        // intact for UnHoverRel.
        string Text = LastText;
        bool Cont = LastContinue;
        ShowText(Relationships[Index].Name + " (" + Relationships[Index].Downstream + " / " + Relationships[Index].Upstream + ")", false);
        LastText = Text;
        LastContinue = Cont;
    }

    public void UnHoverRel(int Index)
    {
        // Index is not used; the last instruction and continue-button state come back whichever
        // button was left.
        ShowText(LastText, LastContinue);
    }

    public void RelSelected(int Index)
    {
        // Clicks outside the relationship stage or with an out-of-range index are ignored, so a
        // stale button cannot change the relationship once point placement has begun.
        if (CurrentStage != Stage.relationship || Index < 0 || Index >= Relationships.Count)
            return;

        Relationship = Relationships[Index];
        ClearRelButtons();

        CurrentStage = Stage.source;
        EditPoint(Source);
    }

    //Pass the continue button on to the connection point being placed
    public void Continue()
    {
        // Does nothing while no point is being placed.
        if (ActivePointEditor != null)
            ActivePointEditor.Continue();
    }

    //Called by ConnectionPointEditor once PointInfo holds the chosen point
    public void Done()
    {
        ActivePointEditor = null;
        if (CurrentStage == Stage.source)
        {
            SourcePoint = PointInfo;
            CurrentStage = Stage.destination;
            SetText("Click the asset you want to connect " + Source.name + " to...", false);
        }
        else if (CurrentStage == Stage.destinationpoint)
        {
            DestinationPoint = PointInfo;
            CurrentStage = Stage.routing;
            SetText("Click to lay out the route of the link, right click to remove the last point...", false);
            if (PathEditor != null)
            {
                // Example: a source radius of 0 or less gives a size of 0.1, while a radius of
                // 0.25 is used as is.
                float Size = SourcePoint.Radius;
                if (Size <= 0)
                    Size = 0.1f;
                // Gives PathEditorControl the reference it needs to call Complete.
                PathEditor.ConEditor = this;
                PathEditor.Connect(Source, SourcePoint.Position, SourcePoint.Normal, Destination, DestinationPoint.Position, DestinationPoint.Normal, Size);
            }
        }
    }

    //The routed link, as made by PathEditorControl
    public void Complete(GameObject Link)
    {
        Links.Add(Link);
        Debug.Log("Connected " + Source.name + " to " + Destination.name + (Relationship != null ? " (" + Relationship.Name + ")" : string.Empty));
        CurrentStage = Stage.idle;
        SetText(string.Empty, false);
        if (Panel != null)
            Panel.SetActive(false);
    }

    public void SetText(string S, bool ShowContinue)
    {
        LastText = S;
        LastContinue = ShowContinue;
        ShowText(S, ShowContinue);
    }

    void ShowText(string S, bool ShowContinue)
    {
        if (Instructions != null)
            Instructions.text = S;
        if (ContinueButton != null)
            ContinueButton.SetActive(ShowContinue);
    }

    public void Cancel()
    {
        ClearRelButtons();
        // Destroys only the ConnectionPointEditor component, not the asset it was added to.
        if (ActivePointEditor != null)
            Destroy(ActivePointEditor);
        ActivePointEditor = null;
        // The path editor is hidden only when cancelling during routing.
        if (PathEditor != null && CurrentStage == Stage.routing)
            PathEditor.gameObject.SetActive(false);
        CurrentStage = Stage.idle;
        if (Panel != null)
            Panel.SetActive(false);
    }

    void EditPoint(GameObject Asset)
    {
        //The point editor picks on the parts of the assets at the ends of the connection
        EditorMode EM = Camera.main.GetComponent<EditorMode>();
        if (EM != null)
        {
            // Points on the source set PipeStart, and points on any other asset set PipeEnd.
            if (Asset == Source) EM.PipeStart = Asset; else EM.PipeEnd = Asset;
        }
        // The editor is added to the asset itself and tracked in ActivePointEditor so Continue and
        // Cancel can reach it.
        ConnectionPointEditor CPE = Asset.AddComponent<ConnectionPointEditor>();
        CPE.ConEditor = this;
        CPE.EditorLayer = EditorLayer;
        CPE.EditorMask = EditorMask;
        CPE.ConPointModel = ConPointModel;
        ActivePointEditor = CPE;
    }

    void ClearRelButtons()
    {
        foreach (GameObject G in RelButtons)
            Destroy(G);
        RelButtons.Clear();
    }

    void Update()
    {
        if (CurrentStage == Stage.idle)
            return;

        // Escape cancels from any stage other than idle.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Cancel();
            return;
        }

        if (CurrentStage == Stage.destination && Input.GetMouseButtonDown(0))
        {
            Ray R = Camera.main.ScreenPointToRay(Input.mousePosition);
            // A click that hits nothing, or an object with no Identity on itself or a parent,
            // leaves the stage unchanged.
            GameObject Hit = InteriorRaycast.Cast(R);
            if (Hit != null)
            {
                // The Identity may sit on a parent, so clicking a child part selects the whole
                // asset.
                Identity I = Hit.GetComponent<Identity>();
                if (I == null)
                    I = Hit.GetComponentInParent<Identity>();
                // The source is excluded so an asset cannot be connected to itself.
                if (I != null && I.gameObject != Source)
                {
                    Destination = I.gameObject;
                    CurrentStage = Stage.destinationpoint;
                    EditPoint(Destination);
                }
            }
        }
    }
}
