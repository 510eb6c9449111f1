/*
 * Resolves scene objects from slash-separated paths and writes a value into the live data feed for
 * an asset property. VEAssetHierarchy.Find walks a path from a start object and uses
 * SearchForInChildren for wildcard segments. setdata resolves asset and property IDs by name and
 * injects its value during Begin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VEAssetHierarchy
{
    /// <summary>
    /// Breadth-first search that tests G before its descendants, using the growing list as a queue;
    /// names compare case-insensitively and the shallowest match wins, else null.
    /// </summary>
    public static GameObject SearchForInChildren(string name, GameObject G)
    {
        string Name = name.ToLower();
        List<GameObject> Stack = new List<GameObject>();
        Stack.Add(G);
        for (int i = 0; i < Stack.Count; i++)
        {
            if (Stack[i].name.ToLower() == Name)
                return Stack[i];
            foreach (Transform T in Stack[i].transform)
            {
                Stack.Add(T.gameObject);
            }
        }
        return null;
    }


    public static GameObject Find(string S, GameObject RelativeTo = null)
    {
        // An empty or ".." path returns a given start object unchanged; without one, an empty path
        // returns null below.
        if (S == string.Empty || S == "..")
        {
            if (RelativeTo != null)
                return RelativeTo;
        }

        GameObject Current = RelativeTo;


        if (S == string.Empty)
            return Current;

        string[] split = S.Split('/');

        try
        {
            //The first two checks refine the path, if it exists, then we continue as normal
            //we also don't branch out to the other comparisons this way
            int start = 0;

            // A first segment such as "#42" starts from the builder's object for ID 42; a
            // non-numeric ID throws and the catch returns null.
            if (split[0] != string.Empty && split[0][0] == '#')
            {
                int ID = int.Parse(split[0].Substring(1));
                OptimisedEnvBuild EBuild = OptimisedEnvBuild.Bob;   // the builder that built the site ("Environment" holds an unbuilt one)
                Current = EBuild.GetObjectForID(ID);
                start++;
            }


            // A leading slash leaves the first segment empty, so "/Plant/Pump" ignores RelativeTo
            // and starts at the Dynamic Object Base.
            if (split[0] == string.Empty)
            {
                RelativeTo = null; //this is a full name search. Dissregard our current assumption.
                Current = null;
                start++;
            }


            if (Current == null)
            {
                Current = GameObject.Find("Dynamic Object Base");
            }


            for (int i = start; i < split.Length; i++)
            {
                string name = split[i].ToLower();

                // Climbs one level, but stays put at a root object.
                if (split[i] == "..")
                {
                    if (Current != null && Current.transform.parent != null)
                        Current = Current.transform.parent.gameObject;
                    continue;
                }


                // "*Pump" matches any descendant named pump, including Current; a miss leaves
                // Current null, so the next segment throws and Find returns null, as does an empty
                // segment from a trailing slash.
                if (split[i][0] == '*')
                {
                    string trimmedname = split[i].Substring(1);

                    Current = SearchForInChildren(trimmedname, Current);
                    continue;
                }

                // Plain segments match direct children only.
                bool foundChild = false;
                foreach (Transform T in Current.transform)
                {
                    if (T.gameObject.name.ToLower() == name)
                    {
                        Current = T.gameObject;
                        foundChild = true;
                        break;
                    }
                }
                if (!foundChild)
                    return null;
            }

            return Current;
        }
        catch
        {
            return null;
        }
    }
}

public class setdata : ScriptStep
{
    public string Asset;
    public string Property;
    public string Value;
    public string Node = "measurement";
    private DynamicServerSource DSS;

    public override void Begin()
    {
        GameObject E = GameObject.Find("Environment");
        OptimisedEnvBuild EBuild = E.GetComponent<OptimisedEnvBuild>();
        // Falls back to Identity names under the Dynamic Object Base; when several match, the last
        // one found wins.
        int ID = EBuild.GetIDForName(Asset);
        if (ID == -1)
        {
            GameObject DOB = GameObject.Find("Dynamic Object Base");
            Identity[] Ids = DOB.GetComponentsInChildren<Identity>();
            string Name = Asset.ToLower();
            foreach (Identity Asses in Ids)
            {
                if (Asses.Name.ToLower() == Name)
                {
                    ID = Asses.ARDIID;
                }
            }
        }
        if (ID == -1)
        {
            Debug.LogWarning("Unable to locate an asset for " + Asset);
            Finished();
            return;
        }

        // An unmatched property name leaves PID at 0.
        int PID = 0;
        ARDIServer Src = DataCore.GetCore().GetComponent<ARDIServer>();
        foreach (ARDIServer.Prop Pr in Src.ARDIProperties)
        {
            if (Pr.Name == Property)
            {
                PID = Pr.ID;
                // Node defaults to measurement, so the type-based choice applies only when a
                // script sets it empty.
                if (Node == string.Empty)
                {
                    if (Pr.Type == "STATUS") //status type is not an enum, but defaults to false being off and true being on for animations
                        Node = "state";
                    if (Pr.Type == "ENUM")
                        Node = "value";
                    if (Pr.Type == "LOOKUP")
                        Node = "value";
                    if (Pr.Type == "LOCATION")
                        Node = "position";
                }
                break;
            }
        }
        DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        
        // For ID 12, PID 3 and the default node the key is "12:3:measurement".
        DSS.Inject(ID.ToString() + ":" + PID + ":" + Node, Value);
        Finished();

    }
}
