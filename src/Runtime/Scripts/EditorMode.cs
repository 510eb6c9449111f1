using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using PipeSystem;

// In-app editor state on the main camera: which editing mode is active (pipe drawing etc.), the pipe being
// worked on and the editor grid. Activated after an editor login (Administration.CheckAuthResponse).
public class EditorMode : MonoBehaviour
{
    public enum EditingMode
    {
        None,
        Placement,
        Pipes
    }

    public EditingMode CurrentMode = EditingMode.None;

    //Relationship given to pipes made by GeneratePipeFromString
    public string PipeRelationship = string.Empty;

    //The pipes attached at either end of the connection being edited
    public GameObject PipeStart;
    public GameObject PipeEnd;

    public GameObject[] EnableWhenEditing;
    public ConnectorGrid Grid;

    public Material PipeMaterial;
    public float PipeRadius = 0.1f;
    public int PipeFaces = 8;

    public bool Active = false;

    //Turn the editor on (called once an editor has logged in)
    public void Activate()
    {
        Active = true;
        if (CurrentMode == EditingMode.None)
            CurrentMode = EditingMode.Placement;

        if (EnableWhenEditing != null)
        {
            foreach (GameObject G in EnableWhenEditing)
            {
                if (G != null)
                    G.SetActive(true);
            }
        }
        Debug.Log("Editor Mode Activated");
    }

    //Grid scale typed into the debug panel
    public void UpdateGridScale(string S)
    {
        float Scale;
        if (!float.TryParse(S, NumberStyles.Float, CultureInfo.InvariantCulture, out Scale) || Scale <= 0)
        {
            Debug.Log("Invalid Grid Scale: " + S);
            return;
        }

        if (Grid == null)
            Grid = GameObject.FindObjectOfType<ConnectorGrid>();
        if (Grid != null)
            Grid.GridSize = Scale;
    }

    //Builds a pipe through the space-separated ARDI points "x,y,z x,y,z ..." and returns its control points
    public PipeSystem_SuperpipeElement[] GeneratePipeFromString(string Points)
    {
        List<Vector3> Positions = new List<Vector3>();
        foreach (string P in Points.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            string[] Bits = P.Split(',');
            if (Bits.Length < 3)
                continue;
            try
            {
                Vector3 V = new Vector3(float.Parse(Bits[0], CultureInfo.InvariantCulture), float.Parse(Bits[1], CultureInfo.InvariantCulture), float.Parse(Bits[2], CultureInfo.InvariantCulture));
                Positions.Add(EnvironmentConstraints.ARDIToUnity(V));
            }
            catch
            {
                Debug.Log("Invalid Pipe Point: " + P);
            }
        }

        if (Positions.Count == 0)
            return new PipeSystem_SuperpipeElement[0];

        //The first point holds the pipe itself and is its base element
        GameObject Root = new GameObject();
        Root.name = "Pipe " + PipeRelationship;
        Root.transform.position = Positions[0];
        Root.AddComponent<MeshFilter>();
        MeshRenderer MR = Root.AddComponent<MeshRenderer>();
        if (PipeMaterial != null)
            MR.material = PipeMaterial;

        List<PipeSystem_SuperpipeElement> Elements = new List<PipeSystem_SuperpipeElement>();
        PipeSystem_SuperpipeElement BaseElement = Root.AddComponent<PipeSystem_SuperpipeElement>();
        BaseElement.Radius = PipeRadius;
        Elements.Add(BaseElement);

        PipeSystem_SuperpipeElement Previous = BaseElement;
        for (int i = 1; i < Positions.Count; i++)
        {
            GameObject G = new GameObject();
            G.name = "Pipe Point " + i;
            G.transform.SetParent(Root.transform, false);
            G.transform.position = Positions[i];

            PipeSystem_SuperpipeElement E = G.AddComponent<PipeSystem_SuperpipeElement>();
            E.Radius = PipeRadius;
            Previous.Children = new List<GameObject>();
            Previous.Children.Add(G);
            Elements.Add(E);
            Previous = E;
        }

        PipeSystem_Superpipe Pipe = Root.AddComponent<PipeSystem_Superpipe>();
        Pipe.Radius = PipeRadius;
        Pipe.Faces = PipeFaces;
        Pipe.Relationship = PipeRelationship;
        Pipe.SuperBaseElement = BaseElement;
        Pipe.FirstChild = Root;
        Pipe.PipeEnd = Previous.gameObject;
        foreach (PipeSystem_SuperpipeElement E in Elements)
            E.Pipe = Pipe;
        Pipe.UpdateNeeded = true;

        return Elements.ToArray();
    }
}
