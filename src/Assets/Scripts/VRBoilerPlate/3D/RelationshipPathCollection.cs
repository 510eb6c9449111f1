/*
 * Builds a small directed graph of numbered points, each tagged with a relationship ID, and uses
 * it to route and draw pipes between objects. AddPoint, AddOutput and AddInput create a point the
 * first time an ID is seen and append an edge on every call; the last two also add a
 * RelationshipPathUser entry on the origin object naming that point. GetPath reads those entries
 * from two objects and runs GetPointsBetween, a lowest-score-first search over positive Next
 * links, to return the world positions along the route. Solidify turns a list of point IDs into a
 * tube mesh when the first point's options ask for a pipe or a duct.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This is actually a new style micro-graph we were playing with, rather than a full path class. Mostly this
/// class is used to provide waypoints into the existing STT graph to offer locations for pipes and physical stuff to
/// run along.
/// </summary>
public class RelationshipPathCollection : MonoBehaviour
{
    /// <summary>
    /// Points in the order they were first added; GetPathIDs searches this list front to back, so
    /// the earliest match wins.
    /// </summary>
    private List<Point> AllPoints = new List<Point>();

    public Material PipeMaterial;

    /// <summary>
    /// Lookup from point ID to point; the search and Solidify index it directly and throw on an ID
    /// that was never added.
    /// </summary>
    private Dictionary<int, Point> PointMap = new Dictionary<int, Point>();

    //Path Finding
    private List<int> ToProcess;
    /// <summary>
    /// Hop count from the search start to each point reached, rebuilt on every GetPointsBetween
    /// call.
    /// </summary>
    Dictionary<int, int> PointScores;
    /// <summary>
    /// Predecessor of each reached point on its best route, with -1 marking the start, used to walk
    /// the route back.
    /// </summary>
    Dictionary<int, int> PointOrigins;

    public class Point
    {
        public Vector3 Position;
        public List<int> Next;
        public string Options;

        public int RelationshipID = -1;
        public int ID = -1;
    }

    private bool IDExists(int ID)
    {
        if (PointMap.ContainsKey(ID)) return true;
        return false;
    }

    /// <summary>
    /// Only the first call for an ID sets Position, RelationshipID and Options; later calls just
    /// add an edge, so AddPoint(5,1,p,6) then AddPoint(5,1,q,7) leaves point 5 at p with Next
    /// {6,7}.
    /// </summary>
    public void AddPoint(int ID, int Relationship, Vector3 Pos, int Next, string Options = null)
    {
        Point P = null;
        if (IDExists(ID)) P = PointMap[ID];
        else
        {
            P = new Point();
            P.Position = Pos;
            P.ID = ID;
            P.Next = new List<int>();
            P.RelationshipID = Relationship;
            P.Options = Options;
            AllPoints.Add(P);

            PointMap.Add(ID, P);
        }

        P.Next.Add(Next);
    }

    public void AddOutput(int ID, int Relationship, Vector3 Pos, int Next, GameObject Origin, string Options = null)
    {
        Point P = null;
        if (!IDExists(ID))
        {
            P = new Point();
            P.Position = Pos;
            P.ID = ID;
            P.Next = new List<int>();
            P.Next.Add(Next);
            P.RelationshipID = Relationship;
            P.Options = Options;
            AllPoints.Add(P);

            PointMap.Add(ID, P);
        }
        else
        {
            P = PointMap[ID];
            P.Next.Add(Next);
        }

        // A missing Identity is only logged; the entry is still recorded below.
        Identity I = Origin.GetComponent<Identity>();
        if (I == null)
            Debug.LogError("NOTE: This object does not have an identity!");

        RelationshipPathUser RPU = Origin.GetComponent<RelationshipPathUser>();
        // Reuses the component if present, so repeated calls collect several entries on one
        // object.
        if (RPU == null) RPU = Origin.AddComponent<RelationshipPathUser>();
        RelationshipPathUser.Entry E = new RelationshipPathUser.Entry();
        E.Relationship = Relationship;
        E.PathLinkID = ID;
        E.Direction = RelationshipPathUser.Entry.PathUserType.Outgoing;

        RPU.Entries.Add(E);
    }

    /// <summary>
    /// Parses an options string of the form "style:key=value:...", so "pipe:dia=0.2" gives a pipe
    /// of size (0.2, 0.2); without a dia entry the size stays 0.075.
    /// </summary>
    private class PointRenderDetail
    {
        public enum PointStyle { invisible, pipe, duct };

        public PointStyle Style;
        public Vector2 Size = new Vector2(0.075f, 0.075f);

        public Vector3 Position = Vector3.zero;

        public PointRenderDetail(Point P)
        {
            Position = P.Position;

            Parse(P.Options);
        }

        public void Parse(string S)
        {
            // With null options Style keeps its default, the first enum value, invisible, so
            // Solidify draws nothing.
            if (S == null) return;

            var words = S.Split(new char[] { ':' });
            // Any leading word other than pipe or duct gives invisible.
            string global = words[0];
            switch (global)
            {
                case "pipe":
                    Style = PointStyle.pipe;
                    break;
                case "duct":
                    Style = PointStyle.duct;
                    break;
                default:
                    Style = PointStyle.invisible;
                    break;
            }

            for (int i = 1; i < words.Length; ++i)
            {
                var subwords = words[i].Split('=');
                switch (subwords[0])
                {
                    case "dia": 
                        // Parsed with the invariant culture so a '.' decimal separator works
                        // whatever the machine locale; a dia entry with no '=' or a non-numeric
                        // value throws, and unknown keys are ignored.
                        float dia = float.Parse(subwords[1], System.Globalization.CultureInfo.InvariantCulture);
                        Size = new Vector2(dia, dia);
                        break;
                }
            }
        }
    }

    public void AddInput(int ID, int Relationship, Vector3 Pos, int Next, GameObject Origin, string Options = null)
    {
        Point P = null;
        if (!IDExists(ID))
        {
            P = new Point();
            P.Position = Pos;
            P.ID = ID;
            P.Next = new List<int>();
            // A new input point starts with edge 0 and a repeat call stores -Next, so for positive
            // IDs these edges are skipped by GetPointsBetween, which follows only positive links.
            P.Next.Add(0);
            P.RelationshipID = Relationship;
            P.Options = Options;
            AllPoints.Add(P);

            PointMap.Add(ID, P);
        }
        else
        {
            P = PointMap[ID];
            P.Next.Add(-Next);
        }

        Identity I = Origin.GetComponent<Identity>();
        if (I == null)
            Debug.LogError("NOTE: This object does not have an identity!");

        RelationshipPathUser RPU = Origin.GetComponent<RelationshipPathUser>();
        if (RPU == null) RPU = Origin.AddComponent<RelationshipPathUser>();
        RelationshipPathUser.Entry E = new RelationshipPathUser.Entry();
        E.Relationship = Relationship;
        E.PathLinkID = ID;
        E.Direction = RelationshipPathUser.Entry.PathUserType.Incoming;

        RPU.Entries.Add(E);
    }

    /// <summary>
    /// IDList must be non-empty and every ID must already be in PointMap; only the first point's
    /// style and diameter shape the whole tube.
    /// </summary>
    public void Solidify(int[] IDList, string Name = "")
    {
        PointRenderDetail[] Details = new PointRenderDetail[IDList.Length];
        for(int i=0;i<IDList.Length;++i)
        {
            Details[i] = new PointRenderDetail(PointMap[IDList[i]]);           
        }

        if (Details[0].Style == PointRenderDetail.PointStyle.invisible) return;

        Debug.Log("Attempting To Solidify Path!");

        const float Height = 0f;

        // Six sides gives a round-looking pipe, four a square duct.
        int Faces = 6;
        if (Details[0].Style == PointRenderDetail.PointStyle.duct) Faces = 4;

        //Position
        Vector3 MeshPos = Vector3.zero;
        // Height is zero, so this offset, applied only to two-point paths below, currently leaves
        // positions unchanged.
        MeshPos.y += Height * 0.1f;

        //Render a solid path between points
        Point BasePoint = PointMap[IDList[0]];

        // Created at the scene root on layer 14, and moved to layer 15 only once generation
        // succeeds.
        GameObject Outer = new GameObject(Name + " Link");
        Outer.transform.parent = null;
        Outer.transform.localPosition = Vector3.zero;
        Outer.layer = 14;

        MeshFilter MF = Outer.AddComponent<MeshFilter>();
        MeshRenderer MR = Outer.AddComponent<MeshRenderer>();

        Vector3[] LinkagePositions = new Vector3[IDList.Length];
        for(int i=0;i<IDList.Length;++i)
        {
            LinkagePositions[i] = PointMap[IDList[i]].Position;
        }

        if (LinkagePositions.Length == 2)
        {
            for (int i = 0; i < LinkagePositions.Length; ++i) LinkagePositions[i] = LinkagePositions[i] + MeshPos;
        }

        //Generate tube
        try
        {
            ShowLinkageSmooth SLS = Outer.AddComponent<ShowLinkageSmooth>();

            SLS.Radius = Details[0].Size.x;

            //Generate Basic Tube
            SLS.BaseElement = new ShowLinkageSmooth.LinkagePoint();

            var I = SLS.BaseElement;
            // Builds a single-child chain filled from the last position backwards, so positions
            // P0,P1,P2 give base P2, child P1, grandchild P0.
            for (int i = 0; i < LinkagePositions.Length; ++i)
            {
                int j = i;
                if (j > 0)
                {
                    I.Children = new ShowLinkageSmooth.LinkagePoint[1];
                    I.Children[0] = new ShowLinkageSmooth.LinkagePoint();
                    I = I.Children[0];
                }

                j = LinkagePositions.Length - (i + 1);
                I.position = LinkagePositions[j];
            }

            SLS.UpdateNeeded = true;
            SLS.Faces = Faces;
            SLS.Capped = false;
            SLS.TerminationPoint = null;
            SLS.OriginPoint = null;
            SLS.PointMaterial = null;
            SLS.Label = false;
            SLS.TexOffset = 0f;
            SLS.Generate();

            //Update Layer So Pipe Is Dimmed When Disconnected
            Outer.layer = 15;
        }
        catch (System.Exception E)
        {
            // Failures are only logged; the renderer still gets the material below, leaving an
            // object with whatever mesh was produced.
            Debug.Log("Screwed Up: " + E.Message + " @ " + E.StackTrace);
        }

        MR.material = PipeMaterial;
        MR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        MR.receiveShadows = false;
    }

    /// <summary>
    /// Falls back to a straight two-point line between the objects' positions when either lacks a
    /// RelationshipPathUser, neither has an entry for the relationship, or no route exists;
    /// otherwise it tries every pair of A's entries with B's, in list order, regardless of
    /// direction, and returns the first route found.
    /// </summary>
    public Vector3[] GetPath(GameObject AssetA, GameObject AssetB, int Relationship)
    {
        RelationshipPathUser PSO = AssetA.GetComponent<RelationshipPathUser>();
        RelationshipPathUser.Entry I = null;
        RelationshipPathUser.Entry O = null;

        List<RelationshipPathUser.Entry> MatchesA = new List<RelationshipPathUser.Entry>();
        if (PSO == null) return new Vector3[] { AssetA.transform.position, AssetB.transform.position };

        foreach(RelationshipPathUser.Entry E in PSO.Entries)
        {
            if (E.Relationship == Relationship) MatchesA.Add(E);
        }

        if (MatchesA.Count > 0)
        {
            List<RelationshipPathUser.Entry> MatchesB = new List<RelationshipPathUser.Entry>();
            PSO = AssetB.GetComponent<RelationshipPathUser>();
            if (PSO == null) return new Vector3[] { AssetA.transform.position, AssetB.transform.position };

            foreach (RelationshipPathUser.Entry E in PSO.Entries)
            {
                if (E.Relationship == Relationship) MatchesB.Add(E);
            }

            if (MatchesB.Count > 0)
            {
                Vector3[] Pth = null;
                foreach (RelationshipPathUser.Entry Ei in MatchesA)
                    foreach (RelationshipPathUser.Entry Oe in MatchesB)
                    {
                        Pth = GetPointsBetween(Ei.PathLinkID, Oe.PathLinkID);
                        if (Pth != null) return Pth;
                    }
            }
        }

        return new Vector3[] { AssetA.transform.position, AssetB.transform.position };
    }

    /// <summary>
    /// Maps each position to the ID of the first point in AllPoints with the same relationship and
    /// a position equal under Unity's approximate Vector3 comparison; positions with no match give
    /// -1, so the result always has one entry per position.
    /// </summary>
    public int[] GetPathIDs(Vector3[] Path, int Relationship)
    {
        int[] Ind = new int[Path.Length];
        int i = 0;
        foreach (Vector3 V in Path)
        {
            Ind[i] = -1;
            foreach (Point P in AllPoints)
            {
                if (P.RelationshipID == Relationship && P.Position == V)
                {
                    Ind[i] = P.ID;
                    break;
                }
            }

            ++i;
        }

        return Ind;
    }

    /// <summary>
    /// Each round takes the queued point with the lowest score, the earliest on ties, and gives its
    /// unvisited positive neighbours score+1; since every edge costs one this finds a fewest-hops
    /// route, and it stops as soon as B appears as a neighbour, returning null if the queue empties
    /// first.
    /// </summary>
    private Vector3[] GetPointsBetween(int A, int B)
    {
        PointScores = new Dictionary<int, int>();
        PointOrigins = new Dictionary<int, int>();

        ToProcess = new List<int>();

        ToProcess.Add(A);
        PointScores.Add(A, 0);
        PointOrigins.Add(A, -1);

        bool Found = false;
        string Tester = string.Empty;

        while (true)
        {
            bool Progress = false;

            //Find Lowest
            int Top = 999999;
            int O = -1;
            int I = -1;

            if (ToProcess.Count == 0) break;

            int CurrentID = -1;

            // Queued IDs with no point, such as edges to IDs never added, are dropped with a
            // warning until a real point is chosen.
            while (ToProcess.Count > 0)
            {
                Top = 999999;
                for (int i = 0; i < ToProcess.Count; ++i)
                {
                    if (PointScores[ToProcess[i]] < Top)
                    {
                        Top = PointScores[ToProcess[i]];
                        O = ToProcess[i];

                        I = i;
                    }
                }

                //This iteration has the lowest value for processing
                CurrentID = O;

                //Don't Process An Item That Doesn't Exist!
                if (!PointMap.ContainsKey(CurrentID))
                {
                    Debug.LogWarning("Attempting To Follow Point " + CurrentID + " That Hasn't Been Allocated!");
                    ToProcess.Remove(O);
                }
                else
                {
                    Tester += "Searching " + CurrentID + "\r\n";
                    break;
                }
            }

            // Empty here means every remaining candidate was an unallocated ID, so the search
            // gives up.
            if (ToProcess.Count == 0)
            {
                Debug.Log("Unable To Find Route - Ran Out of Items to Process");
                break;
            }

            Point C = PointMap[CurrentID];
            int NewScore = PointScores[CurrentID] + 1;
            foreach (int Next in C.Next)
            {
                if (Next <= 0) continue;
                Tester += "  -> " + Next + "\r\n";

                if (Next == B)
                {
                    //We're at the end - we Don't need to anything else
                    Found = true;
                    PointOrigins.Add(B, CurrentID);
                    PointScores.Add(B, NewScore);
                    // Clearing the queue makes the next round's empty check end the loop.
                    ToProcess.Clear();      //Get the hell out of this shop
                    Tester += "  Found Target\r\n";
                    break;
                }

                //Add to processing
                if (PointScores.ContainsKey(Next))
                {
                    if (PointScores[Next] > NewScore)
                    {
                        PointScores[Next] = NewScore;
                        PointOrigins[Next] = CurrentID;
                        Progress = true;
                    }
                }
                else
                {
                    PointScores.Add(Next, NewScore);
                    PointOrigins.Add(Next, CurrentID);
                    ToProcess.Add(Next);
                    Progress = true;
                }
            }

            //Remove Finished
            if (ToProcess.Count > 0) ToProcess.RemoveAt(I);
        }

        if (Found == false) return null;

        //Reconstruct Path        
        List<Vector3> Points = new List<Vector3>();
        // Walks predecessors from B back to the -1 marker and then reverses, so for a route 1→2→3
        // the origins 3→2, 2→1, 1→-1 collect [p3,p2,p1], returned as [p1,p2,p3].
        Point Current = PointMap[B];
        Points.Add(Current.Position);
        int Pos = PointOrigins[B];

        while (Pos != -1)
        {
            Current = PointMap[Pos];

            Points.Add(Current.Position);
            Pos = PointOrigins[Pos];
        }
        
        Points.Reverse();

        return Points.ToArray();
    }

    public void RenderPath(int RelationshipID)
    {

    }
}
