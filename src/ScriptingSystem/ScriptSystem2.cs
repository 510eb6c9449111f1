/*
 * Loads an XML script, either downloaded from a URL or local path or passed in directly, and runs
 * it as a sequence of ScriptStep objects. StartScript turns each element into an instance of the
 * type named by the element (or "script" plus that name) through reflection, and fills its
 * properties and public fields from the element's attributes. Marker, option, for and if elements
 * are handled specially. RunScript then starts the steps one after another in a coroutine, waiting
 * while a step is blocking, and Update keeps ticking every step that has not finished. At the end,
 * or when Stop is called early, steps are finished and cleaned up in reverse order, the UI is
 * closed and the component may destroy itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using UnityEngine;

public class ScriptSystem2 : MonoBehaviour
{
    /// <summary>
    /// One external download: the relative URL, the WWW request and its progress, which
    /// FetchExternal moves to downloading and then to success or failed for callers to poll.
    /// </summary>
    public class ScriptResource
    {
        public enum DownloadState
        {
            pending,
            downloading,
            success,
            failed
        };

        public string URL;
        public WWW Content;
        public DownloadState State;
    };

    /// <summary>
    /// Base location put in front of resource URLs by FetchExternal, which also appends a trailing
    /// '/' to this field when it is missing. RunFile sets it to the script's URL without its last
    /// path segment.
    /// </summary>
    public string Folder = string.Empty;
    /// <summary>
    /// When true, both the end of RunScript and Stop destroy this component; Run and RunFile always
    /// set it to true.
    /// </summary>
    private bool SelfDestruct = true;

    public ScriptSystemNewUI UI;

    /// <summary>
    /// The top-level script elements: the root's children, or the children of a leading "script"
    /// element.
    /// </summary>
    private XmlNodeList StepList;

    public GameObject FocusedObject;

    /// <summary>
    /// Set from "lockcamera" and "noreturn" option elements found anywhere in the document, nested
    /// ones included, because GetElementsByTagName searches the whole tree.
    /// </summary>
    private bool FreezeCamera;
    private bool ReturnCamera;

    /// <summary>
    /// Maps a marker name to the running node position at which it appeared. Comments and for-loop
    /// copies count toward that position, and the trailing block step does not. A duplicate marker
    /// name makes Dictionary.Add throw, which aborts the whole script in StartScript's outer catch.
    /// </summary>
    private Dictionary<string, int> Markers = new Dictionary<string, int>();

    /// <summary>
    /// Named values read by scriptif.Condition; the comparison against them ignores case.
    /// </summary>
    public Dictionary<string, string> Properties = new Dictionary<string, string>();

    /// <summary>
    /// The steps in run order as StartScript builds them, always ending with a block step.
    /// </summary>
    private List<ScriptStep> Steps = new List<ScriptStep>();

    /// <summary>
    /// Steps that were still not finished after Begin. Update ticks them every frame and AnyWaiting
    /// inspects them; RunScript clears the list when it starts.
    /// </summary>
    private List<ScriptStep> WaitingOn = new List<ScriptStep>();
    /// <summary>
    /// Steps RunScript must skip instead of beginning. A failed scriptif condition replaces the
    /// contents with that scriptif's sub-steps.
    /// </summary>
    public List<ScriptStep> SkipSteps = new List<ScriptStep>();

    /// <summary>
    /// Set in Start, so it refers to whichever component started last; a script started later
    /// replaces it.
    /// </summary>
    public static ScriptSystem2 Instance;

    // Use this for initialization
    void Start()
    {
        // Start only runs before this component's first frame, while Run calls StartScript right
        // after AddComponent, so RunScript fetches UI again if it is still null.
        UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        Instance = this;
    }

    /// <summary>
    /// InsertStep inserts at this value minus one, so it must be between 1 and the step count plus
    /// one.
    /// </summary>
    public int CurrentStep;

    public int NumSteps()
    {
        return Steps.Count;
    }

    public static ScriptSystem2 RunFile(UnityEngine.GameObject GO, string Filename)
    {
        string Scheme = "http";

        string URLized = String.Empty;
        int Location = Filename.IndexOf("//");
        if (Location == -1) // is local
        {
            Scheme = "file";
            URLized = URLized + Scheme + @":///" + Filename.Replace("\\", "/"); ;
        }
        else
        {
            Scheme = Filename.Substring(0, Location).ToLower();
            URLized = Filename;
        }
        // Both branches leave at least one '/' in the URL, so the Substring calls below have a
        // valid length.
        int URLFile = URLized.LastIndexOf('/');
        ScriptSystem2 SS = GO.AddComponent<ScriptSystem2>();
        SS.SelfDestruct = true;
        Debug.LogError("Setting folder to " + URLized.Substring(0, URLFile));
        SS.Folder = URLized.Substring(0, URLFile);
        SS.LoadScriptFrom(URLized);
        return SS;
    }

    /// <summary>
    /// Waits for the whole download and then hands its text to StartScript; on error the script is
    /// never parsed and a critical alarm is raised.
    /// </summary>
    private IEnumerator LoadExternalScript(string URL)
    {
        WWW Downloader = new WWW(URL);
        yield return Downloader;
        if (string.IsNullOrEmpty(Downloader.error))
        {
            StartScript(Downloader.text);
        }
        else
        {
            AlarmManager.AddError("Error: Unable to retrieve script: " + Downloader.error, Color.red, true, AlarmDetail.AlarmPriority.ErrorCritical);
            Debug.LogError("Unable to retrieve script: " + Downloader.error);
        }
    }

    /// <summary>
    /// Prefixes the normalised Folder to the resource's relative URL; with an empty Folder the URL
    /// is requested exactly as given.
    /// </summary>
    private IEnumerator FetchExternal(ScriptResource SR)
    {
        SR.State = ScriptResource.DownloadState.downloading;
        if (Folder != string.Empty && Folder[Folder.Length - 1] != '/')
        {
            Folder += "/";
        }
        Debug.LogError("Attempting to load file: " + Folder + SR.URL);

        SR.Content = new WWW(Folder + SR.URL);
        yield return SR.Content;
        if (string.IsNullOrEmpty(SR.Content.error))
        {
            SR.State = ScriptResource.DownloadState.success;
        }
        else
        {
            Debug.LogError("Unable to download external resource " + Folder + SR.URL + " : " + SR.Content.error);
            AlarmManager.AddError("Unable to download external resource " + SR.URL + " : " + SR.Content.error, Color.red, true, AlarmDetail.AlarmPriority.ErrorCritical);
            SR.State = ScriptResource.DownloadState.failed;
        }
    }

    /// <summary>
    /// StartCoroutine runs FetchExternal up to its first yield straight away, so the returned
    /// resource is already in the downloading state. Callers poll State until it becomes success or
    /// failed.
    /// </summary>
    public ScriptResource GetExternalResource(string URL)
    {
        ScriptResource SR = new ScriptResource();
        SR.URL = URL;

        StartCoroutine(FetchExternal(SR));

        return SR;
    }

    public void LoadScriptFrom(string URL)
    {
        StartCoroutine(LoadExternalScript(URL));
    }

    /// <summary>
    /// Parses the script and builds Steps in a single pass, then starts RunScript. Any exception
    /// that escapes the per-element handling lands in the final catch, and then no step of this
    /// script runs.
    /// </summary>
    public void StartScript(string Content)
    {
        if (Content == string.Empty)
        {
            return;
        }
        XmlDocument _Content = new XmlDocument();
        // A null resolver keeps the parser from fetching external DTDs or entities that the XML
        // refers to.
        _Content.XmlResolver = null;

        try
        {
            _Content.LoadXml(Content);

            StepList = _Content.DocumentElement.ChildNodes;

            if (StepList == null)
            {
                return;
            }
            if (StepList.Count == 0)
            {
                return;
            }

            // Only the first child is checked, so a document may either wrap its steps in one
            // "script" element or list them directly under the root.
            if (StepList[0].Name == "script")
            {
                StepList = StepList[0].ChildNodes;
            }
            XmlNodeList Options = _Content.GetElementsByTagName("option");

            if (Options != null)
            {
                foreach (XmlNode Option in Options)
                {

                    // An option without a name attribute makes this line throw a
                    // NullReferenceException, which aborts the whole script in the outer catch.
                    string Value = Option.Attributes["name"].Value;
                    Debug.Log("Processing Option: " + Value);
                    if (Value == "lockcamera")
                    {
                        FreezeCamera = true;
                    }
                    if (Value == "noreturn")
                    {
                        ReturnCamera = true;
                    }
                }
            }

            // The nodes are copied into a List so that for-loop expansion can insert generated
            // elements right after the for element. The loop below then reaches them in order as
            // ordinary nodes.
            List<XmlNode> RealNodes = new List<XmlNode>();
            foreach (XmlNode N in StepList)
            {
                RealNodes.Add(N);
            }

            // Decides whether fade steps are wrapped around the whole script after parsing.
            bool Transition = true;
            // Incremented for every node, comments included, so it always equals i.
            int NodeIndex = -1;
            for (int i = 0; i < RealNodes.Count; i++)
            {
                XmlNode N = RealNodes[i];
                NodeIndex++;
                Type TheType = null;

                // Comment, marker and option elements never become steps. A for element is
                // replaced by its expanded copies, and an if element builds a scriptif with
                // sub-steps. Any other name, and a for or if whose handling throws past its inner
                // blocks, falls through to generic step creation below.
                switch (N.Name)
                {
                    case "#comment":
                        continue;

                    case "marker":
                        string NameA = N.Attributes["name"].Value;
                        Markers.Add(NameA, NodeIndex);
                        continue;

                    case "option":
                    {
                        // Option Should Be A Value In The List
                        if (N.Attributes["name"].Value == "transitionin")
                        {
                            Transition = true;
                        }
                        continue;
                    }

                    case "for":
                    {
                        try
                        {
                            // A missing start or end attribute throws here, and the empty catch
                            // below then lets the element fall through to generic creation under
                            // the name "for".
                            string start = N.Attributes["start"].Value;
                            string end = N.Attributes["end"].Value;
                            try
                            {
                                int StartInt = int.Parse(start);
                                int EndInt = int.Parse(end);
                                int Move = 1;
                                int Looped = -1;

                                // The range is inclusive. With start=2, end=4 and two children A
                                // and B, six copies are inserted after the for element in the
                                // order A,B,A,B,A,B: %INDEX% becomes 2,2,3,3,4,4 and %LOOP%
                                // becomes 0,0,1,1,2,2. Only attributes are copied, so child
                                // elements of the loop's children are not carried over.
                                for (int j = StartInt; j <= EndInt; j++)
                                {
                                    Looped++;
                                    foreach (XmlNode NN in N.ChildNodes)
                                    {
                                        if(NN.Name.Contains("#comment"))
                                        {
                                            continue;
                                        }
                                        XmlNode ScriptNode;

                                        ScriptNode = _Content.CreateElement(NN.Name);

                                        foreach (XmlAttribute NNN in NN.Attributes)
                                        {
                                            // Attributes whose value contains "#comment" are left
                                            // off the copy.
                                            if(NNN.Value.Contains("#comment"))
                                            {
                                                continue;
                                            }
                                            XmlAttribute X = _Content.CreateAttribute(NNN.Name);
                                            X.Value = NNN.Value.Replace("%INDEX%", j.ToString());
                                            X.Value = X.Value.Replace("%LOOP%", Looped.ToString());
                                            ScriptNode.Attributes.Append(X);
                                        }
                                        // Move grows with each insertion, so every copy lands
                                        // after the previous one and the order of the children is
                                        // preserved.
                                        RealNodes.Insert(i + Move, ScriptNode);
                                        Move++;
                                    }
                                }

                            }
                            catch(Exception e)
                            {
                                Debug.LogError("Unable to add 'for loop' item " + e.Message);
                                AlarmManager.AddError("Error: Unable to add 'for loop' item " + e.Message, Color.red, true,
                                    AlarmDetail.AlarmPriority.ErrorMinor);
                            }
                            continue;
                        }
                        catch
                        {

                        }

                        break;
                    }

                    case "if":
                    {
                        try
                        {
                            try
                            {
                                // Type.GetType with a bare name only searches the calling assembly
                                // and mscorlib. The "script" prefix lets the element name "if"
                                // resolve to the scriptif class.
                                TheType = Type.GetType(N.Name);
                                if (TheType == null)
                                {
                                    TheType = Type.GetType("script" + N.Name);
                                    if (TheType == null)
                                    {
                                        Debug.LogError("Type Not Found: " + N.Name + " - Step Will Be Skipped");
                                        AlarmManager.AddError("Error: Type Not Found: " + N.Name + " - Step Will Be Skipped", Color.red,
                                            true,
                                            AlarmDetail.AlarmPriority.ErrorMinor);
                                        continue;
                                    }
                                }
                            }
                            catch
                            {
                                continue;
                            }
                            if (TheType == null)
                            {
                                continue;
                            }

                            // Create Instance
                            object IfStep = (ScriptStep)Activator.CreateInstance(TheType);
                            PropertyInfo[] IfProps = TheType.GetProperties();
                            foreach (PropertyInfo P in IfProps)
                            {
                                // Attribute names match property names regardless of case. The raw
                                // string is assigned, so only writable string properties can be
                                // filled this way.
                                string Name = P.Name.ToLower();

                                foreach (XmlAttribute X in N.Attributes)
                                {
                                    // Are the names the same
                                    if (X.Name.ToLower() == Name)
                                    {
                                        P.SetValue(IfStep, X.InnerText, null);
                                        break;
                                    }
                                }
                            }

                            FieldInfo[] IfFields = TheType.GetFields();
                            foreach (FieldInfo F in IfFields)
                            {
                                // These four field names are never filled from attributes, even
                                // when an attribute with a matching name is present.
                                if (F.Name == "Persistent")
                                {
                                    continue;
                                }
                                if (F.Name == "Parent")
                                {
                                    continue;
                                }
                                if (F.Name == "Blocking")
                                {
                                    continue;
                                }
                                if (F.Name == "Complete")
                                {
                                    continue;
                                }
                                string Name = F.Name.ToLower();

                                foreach (XmlAttribute X in N.Attributes)
                                {
                                    if (X.Name.ToLower() == Name)
                                    {
                                        try
                                        {
                                            // Conversion is chosen by field type. Float and double
                                            // parse with the invariant culture, so "1.5" works in
                                            // any locale, while int uses the current culture. A
                                            // value that fails to parse leaves the field at its
                                            // default without any report. The first matching
                                            // attribute wins.
                                            switch (F.FieldType.Name)
                                            {
                                                case "Single":
                                                    F.SetValue(IfStep, float.Parse(X.InnerText, CultureInfo.InvariantCulture));
                                                    break;
                                                case "Double":
                                                    F.SetValue(IfStep, double.Parse(X.InnerText, CultureInfo.InvariantCulture));
                                                    break;
                                                case "Int32":
                                                    F.SetValue(IfStep, int.Parse(X.InnerText));
                                                    break;
                                                case "Boolean":
                                                    F.SetValue(IfStep, bool.Parse(X.InnerText));
                                                    break;
                                                default:
                                                    F.SetValue(IfStep, X.InnerText);
                                                    break;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    }
                                }
                            }
                            scriptif SI;
                            // Each child element becomes a sub-step through the same type lookup
                            // and attribute filling as the if element itself. A child whose type
                            // cannot be found is reported and left out.
                            foreach (XmlNode SubStepNode in N.ChildNodes)
                            {
                                try
                                {
                                    TheType = Type.GetType(SubStepNode.Name);
                                    if (TheType == null)
                                    {
                                        TheType = Type.GetType("script" + SubStepNode.Name);
                                        if (TheType == null)
                                        {
                                            Debug.LogError("Type Not Found: " + SubStepNode.Name + " - Step Will Be Skipped");
                                            AlarmManager.AddError("Error: Type Not Found: " + SubStepNode.Name + " - Step Will Be Skipped",
                                                Color.red, true,
                                                AlarmDetail.AlarmPriority.ErrorMinor);
                                            continue;
                                        }
                                    }
                                }
                                catch
                                {
                                    continue;
                                }
                                if (TheType == null)
                                {
                                    continue;
                                }

                                // Create Instance
                                object A = (ScriptStep)Activator.CreateInstance(TheType);
                                IfProps = TheType.GetProperties();
                                foreach (PropertyInfo P in IfProps)
                                {
                                    string Name = P.Name.ToLower();

                                    foreach (XmlAttribute X in SubStepNode.Attributes)
                                    {
                                        // Are the names the same
                                        if (X.Name.ToLower() == Name)
                                        {
                                            P.SetValue(A, X.InnerText, null);
                                            break;
                                        }
                                    }
                                }

                                IfFields = TheType.GetFields();
                                foreach (FieldInfo F in IfFields)
                                {
                                    if (F.Name == "Persistent")
                                    {
                                        continue;
                                    }
                                    if (F.Name == "Parent")
                                    {
                                        continue;
                                    }
                                    if (F.Name == "Blocking")
                                    {
                                        continue;
                                    }
                                    if (F.Name == "Complete")
                                    {
                                        continue;
                                    }
                                    string Name = F.Name.ToLower();

                                    foreach (XmlAttribute X in SubStepNode.Attributes)
                                    {
                                        if (X.Name.ToLower() == Name)
                                        {
                                            try
                                            {
                                                switch (F.FieldType.Name)
                                                {
                                                    case "Single":
                                                        F.SetValue(A, float.Parse(X.InnerText, CultureInfo.InvariantCulture));
                                                        break;
                                                    case "Double":
                                                        F.SetValue(A, double.Parse(X.InnerText, CultureInfo.InvariantCulture));
                                                        break;
                                                    case "Int32":
                                                        F.SetValue(A, int.Parse(X.InnerText));
                                                        break;
                                                    case "Boolean":
                                                        F.SetValue(A, bool.Parse(X.InnerText));
                                                        break;
                                                    default:
                                                        F.SetValue(A, X.InnerText);
                                                        break;
                                                }
                                            }
                                            catch
                                            {
                                            }
                                            break;
                                        }
                                    }
                                }

                                SI = IfStep as scriptif;
                                SI.SubSteps.Add(A as ScriptStep);
                            }

                            // Add It To The List
                            Steps.Add(IfStep as ScriptStep);
                            SI = IfStep as scriptif;
                            foreach (ScriptStep X in SI.SubSteps)
                            {
                                Steps.Add(X);
                            }

                            continue;
                        }
                        catch
                        {
                        }
                        break;
                    }

                    default:
                        break;
                }


                // Generic step creation for every element not consumed above, using the same name
                // lookup and the "script" prefix fallback.
                try
                {
                    TheType = Type.GetType(N.Name);
                    if (TheType == null)
                    {
                        TheType = Type.GetType("script" + N.Name);
                        if (TheType == null)
                        {
                            Debug.LogError("Type Not Found: " + N.Name + " - Step Will Be Skipped");
                            AlarmManager.AddError("Error: Type Not Found: " + N.Name + " - Step Will Be Skipped", Color.red,
                                true,
                                AlarmDetail.AlarmPriority.ErrorMinor);
                            continue;
                        }
                    }
                }
                catch
                {
                    continue;
                }
                if (TheType == null)
                {
                    continue;
                }

                // Unlike the if branch, this cast is outside any inner try: an element naming a
                // non-ScriptStep type aborts the whole script. The same happens when a matching
                // property is not a writable string.
                object S = (ScriptStep)Activator.CreateInstance(TheType);
                PropertyInfo[] Props = TheType.GetProperties();
                foreach (PropertyInfo P in Props)
                {
                    string Name = P.Name.ToLower();

                    foreach (XmlAttribute X in N.Attributes)
                    {
                        // Are the names the same
                        if (X.Name.ToLower() == Name)
                        {
                            P.SetValue(S, X.InnerText, null);
                            break;
                        }
                    }
                }

                FieldInfo[] Fields = TheType.GetFields();
                foreach (FieldInfo F in Fields)
                {
                    if (F.Name == "Persistent")
                    {
                        continue;
                    }
                    if (F.Name == "Parent")
                    {
                        continue;
                    }
                    if (F.Name == "Blocking")
                    {
                        continue;
                    }
                    if (F.Name == "Complete")
                    {
                        continue;
                    }
                    string Name = F.Name.ToLower();

                    foreach (XmlAttribute X in N.Attributes)
                    {
                        if (X.Name.ToLower() == Name)
                        {
                            try
                            {
                                switch (F.FieldType.Name)
                                {
                                    case "Single":
                                        F.SetValue(S, float.Parse(X.InnerText, CultureInfo.InvariantCulture));
                                        break;
                                    case "Double":
                                        F.SetValue(S, double.Parse(X.InnerText, CultureInfo.InvariantCulture));
                                        break;
                                    case "Int32":
                                        F.SetValue(S, int.Parse(X.InnerText));
                                        break;
                                    case "Boolean":
                                        F.SetValue(S, bool.Parse(X.InnerText));
                                        break;
                                    default:
                                        F.SetValue(S, X.InnerText);
                                        break;
                                }
                            }
                            catch
                            {
                            }
                            break;
                        }
                    }
                }

                Steps.Add(S as ScriptStep);
            }

            // When no transition is requested, a white fade-to and a fade-from are placed at the
            // front, and the same two instances are appended at the end, so each object appears
            // twice in Steps.
            if (!Transition)
            {
                scriptfadeto Fdto = new scriptfadeto();
                Fdto.Colour = "white";
                Steps.Insert(0, Fdto as ScriptStep);
                scriptfadefrom Fdfrom = new scriptfadefrom();
                Steps.Insert(1, Fdfrom as ScriptStep);

                Steps.Add(Fdto as ScriptStep);
                Steps.Add(Fdfrom as ScriptStep);
            }

            // Every script ends with this block step, and its Parent is set before RunScript would
            // set it.
            block B = new block();
            B.Parent = this;
            Steps.Add(B as ScriptStep);

            // The coroutine runs synchronously up to its first yield, so the first steps begin
            // before StartScript returns.
            StartCoroutine(RunScript());

        }
        catch (Exception e)
        {
            Debug.LogError("Error: " + e.Message);
            AlarmManager.AddError("Error: " + e.Message, Color.red, true, AlarmDetail.AlarmPriority.ErrorCritical);
        }

    }

    /// <summary>
    /// Only steps in the running state count; blocking, persistent or finished ones in WaitingOn do
    /// not.
    /// </summary>
    public bool AnyWaiting()
    {
        foreach (ScriptStep S in WaitingOn)
        {
            if (S.State == ScriptStep.StepStyle.running)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Depth-first search: each child is checked, then its whole subtree, before the next sibling.
    /// The first match in that order is returned. Transform children include inactive objects.
    /// </summary>
    GameObject GetChildByName(GameObject Par, string Name)
    {
        for (int i = 0; i < Par.transform.childCount; i++)
        {
            GameObject G = Par.transform.GetChild(i).gameObject;
            if (G.name == Name)
            {
                return G;
            }
            else
            {
                G = GetChildByName(G, Name);
                if (G != null)
                {
                    return G;
                }
            }

        }
        return null;
    }

    /// <summary>
    /// Handles only names containing '/'. The first segment is resolved with GetObjectByName, and
    /// the second segment is then searched anywhere beneath it; any further segments are ignored.
    /// For example, "Rig/Arm/Hand" returns the first "Arm" under "Rig".
    /// </summary>
    public GameObject GetInactiveObjectByName(string Name)
    {
        string [] Split = Name.Split('/');
        if (Split.Length > 1)
        {
            GameObject Parent = GetObjectByName(Split[0]);
            if (Parent != null)
            {
                return GetChildByName(Parent, Split[1]);
            }
            else
            {
                Debug.LogError("Unable To Find Base Object " + Split[0]);
                AlarmManager.AddError("Unable To Find Base Object " + Split[0], Color.red, true,
                    AlarmDetail.AlarmPriority.ErrorCritical);
                return null;
            }

        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// A leading '/' hands the whole name to VEAssetHierarchy.Find. For a path like
    /// "Car/Wheel/Nut", "Car" is resolved as a single name, and each later segment is searched
    /// anywhere beneath the previous match, not only among its direct children. A single name is
    /// looked for under FocusedObject first and then with GameObject.Find, which only finds active
    /// objects.
    /// </summary>
    public GameObject GetObjectByName(string Name)
    {
        if (Name == null)
        {
            return null;
        }
        if (Name != string.Empty)
        {
            if (Name[0] == '/')
            {
                return VEAssetHierarchy.Find(Name);
            }
        }

        string [] Split = Name.Split('/');
        if (Split.Length > 1)
        {
            GameObject Parent = GetObjectByName(Split[0]);
            if (Parent != null)
            {
                GameObject Child = Parent;
                for (int i = 1; i < Split.Length; i++)
                {
                    Child = GetChildByName(Child, Split[i]);
                    if (Child == null)
                    {
                        return null;
                    }
                }
                return Child;
            }
            else
            {
                return null;
            }

        }
        else
        {
            if (FocusedObject == null)
            {
                return GameObject.Find(Name);
            }
            else
            {
                GameObject Result = GetChildByName(FocusedObject, Name);
                if (Result != null)
                {
                    return Result;
                }
                else
                {
                    return GameObject.Find(Name);
                }
            }
        }
    }

    /// <summary>
    /// True from the start of RunScript until cleanup has finished and the UI is closed.
    /// </summary>
    private bool isPlaying;
    public bool Playing
    {
        get
        {
            return isPlaying;
        }
    }

    /// <summary>
    /// Returns null for an empty list or any index outside 0 to Count-1, never throwing.
    /// </summary>
    public ScriptStep GetStep(int StepNum)
    {
        if (Steps.Count == 0)
        {
            return null;
        }
        if (StepNum >= Steps.Count)
        {
            return null;
        }
        if (StepNum < 0)
        {
            return null;
        }
        return Steps[StepNum];
    }

    /// <summary>
    /// Tries the normal lookup first. The fallback can only return something for names containing
    /// '/', and it logs a critical error when the first segment is not found.
    /// </summary>
    public GameObject Get(string Name)
    {
        GameObject G = GetObjectByName(Name);
        if (G == null)
        {
            G = GetInactiveObjectByName(Name);
            
        }
        return G;
    }

    /// <summary>
    /// Running and persistent steps get OnFinish and are marked finished, while blocking ones do
    /// not. All steps are then cleaned up in reverse order, with any exception from a Cleanup
    /// ignored.
    /// </summary>
    public void Stop()
    {
        foreach (ScriptStep S in Steps)
        {
            if (S.State == ScriptStep.StepStyle.running || S.State == ScriptStep.StepStyle.persistent)
            {
                S.OnFinish();
                S.State = ScriptStep.StepStyle.finished;
            }
        }
        for (int i = Steps.Count - 1; i >= 0; i--)
        {
            try
            {
                Steps[i].Cleanup();
            }
            catch (Exception)
            {
            }
        }
        UI.CloseAll();
        StopAllCoroutines();   // RunScript would go on over the cleared list
        Steps.Clear();
        ShaderHistory.RemoveAllHistoryFor(this);
        ShaderHistory.Remove(this.gameObject, this, true);
        if (SelfDestruct) Destroy(this);
    }

    /// <summary>
    /// Removes the shader history entries again so that a component destroyed at the end of
    /// RunScript, without Stop, leaves none behind.
    /// </summary>
    void OnDestroy()
    {
        ShaderHistory.RemoveAllHistoryFor(this);
        ShaderHistory.Remove(this.gameObject, this, true);
    }

    /// <summary>
    /// Unlike RunFile, this parses the XML at once and starts running before it returns. With the
    /// default empty Flr, resource URLs are requested exactly as written.
    /// </summary>
    public static ScriptSystem2 Run(GameObject Home, string ScriptXML, string Flr = "")
    {
        if (Home == null)
        {
            Home = DataCore.GetCore();
        }
        ScriptSystem2 S = Home.AddComponent<ScriptSystem2>();
        S.SelfDestruct = true;
        S.Folder = Flr;
        S.StartScript(ScriptXML);
        return S;
    }

    /// <summary>
    /// Only blocking or running steps are skipped; persistent ones are left to their scripts' own
    /// end handling.
    /// </summary>
    public static void SkipAll() //fast forwards (skips) everything. in essence invokes skip for every running step
    {
        foreach (ScriptSystem2 SS in FindObjectsOfType<ScriptSystem2>())   // Instance is the last started: after a runscript, the subscript
        foreach(ScriptStep S in SS.Steps)
        {
            if(S.State == ScriptStep.StepStyle.blocking || S.State == ScriptStep.StepStyle.running)
            {
                S.Skip();
            }
        }
    }

    /// <summary>
    /// Starts each step in list order. Steps remain in the list while this loop runs, and changing
    /// Steps during it, for example through InsertStep, breaks the foreach enumeration.
    /// </summary>
    IEnumerator RunScript()
    {
        WaitingOn.Clear();
        isPlaying = true;

        if (UI == null)
        {
            UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        }

        foreach (ScriptStep S in Steps)
        {
            ScriptStep Current = S;
            bool Skip = false;
            // Skipped steps are recognised by reference, so only the exact instances in SkipSteps
            // are skipped.
            foreach (ScriptStep SKS in SkipSteps)
            {
                if (SKS == Current)
                {
                    Skip = true;
                    break;
                }
            }
            // Set before anything else, so that a step, including scriptif.Condition reading
            // Properties, can reach this runner.
            Current.Parent = this;

            // A scriptif is never begun. Its condition is tested at this point in the run, so
            // Properties set by earlier steps count. A false result replaces SkipSteps with the
            // sub-steps that follow it.
            if (Current is scriptif)
            {
                scriptif Cur = Current as scriptif;
                if (!Cur.Condition())
                {
                    SkipSteps.Clear();
                    foreach (ScriptStep SStep in Cur.SubSteps)
                    {
                        SkipSteps.Add(SStep);
                    }
                }
                Current.OnFinish();
                continue;
            }

            try
            {
                // A skip goes through the same catch path as a failing Begin, so the step still
                // gets Skip and OnFinish. The "Skip" message tells the two cases apart, so that no
                // error is reported for a deliberate skip.
                if (Skip)
                {
                    throw new Exception("Skip");
                }
                Current.State = ScriptStep.StepStyle.running;
                Current.Begin();
            }
            catch (Exception e)
            {
                try
                {
                    Current.Skip();
                    Current.OnFinish();
                }
                catch
                {
                }
                // For a real failure the state is forced to finished so that it neither blocks the
                // loop nor lands in WaitingOn.
                if (e.Message != "Skip")
                {
                    Current.State = ScriptStep.StepStyle.finished; // force it so it doesnt break
                    Debug.LogWarning("Trouble Running Script: " + Current.ToString() + ": " + e.Message + " @ " + e.StackTrace);
                    AlarmManager.AddError("Trouble Running Script: " + Current.ToString() + ": " + e.Message + " @ " + e.StackTrace, Color.red,
                    true, AlarmDetail.AlarmPriority.ErrorCritical);
                }
            }

            // Any state other than finished, such as running, blocking or persistent, keeps the
            // step in WaitingOn so that Update goes on ticking it.
            if (Current.State != ScriptStep.StepStyle.finished)
            {
                WaitingOn.Add(Current);
            }
            // One frame per pass; the step's own update code or a Skip must move it out of
            // blocking before the next step begins.
            while (Current.State == ScriptStep.StepStyle.blocking)
            {
                yield return 0;
            }
        }
        // Close Up Any Persistent
        for (int i = 0; i < Steps.Count; i++)
        {
            if (Steps[i].State == ScriptStep.StepStyle.persistent)
            {
                try
                {
                    Steps[i].Skip();
                    Steps[i].OnFinish();
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Trouble Finishing Script: " + e.Message);
                    AlarmManager.AddError("Trouble Finishing Script: " + e.Message, Color.red, true, AlarmDetail.AlarmPriority.ErrorCritical);
                }
            }
        }

        // Reverse order, so later steps are cleaned up before the ones they followed; any
        // exception from a Cleanup is ignored.
        for (int i = Steps.Count - 1; i >= 0; i--)
        {
            try
            {
                Steps[i].Cleanup();
            }
            catch (Exception)
            {
            }
        }

        UI.CloseAll();
        isPlaying = false;
        // Waits one frame after closing the UI before the component removes itself.
        yield return 0;

        if (SelfDestruct)
        {
            Destroy(this);
        }

    }

    // Update is called once per frame
    void Update()
    {
        // WaitingOn is never pruned during a run; stopped and finished steps are just passed over.
        foreach (ScriptStep S in WaitingOn)
        {
            if (S.State != ScriptStep.StepStyle.stopped && S.State != ScriptStep.StepStyle.finished)
            {
                S.OnUpdate();
            }
        }
    }

    /// <summary>
    /// Inserts at CurrentStep minus one; List.Insert throws if that index is below zero or above
    /// the step count.
    /// </summary>
    public void InsertStep(ScriptStep Step)
    {
        Steps.Insert(CurrentStep - 1, Step);
    }
}

/// <summary>
/// Conditional step built from an "if" element. Property and Value come from its attributes, and
/// SubSteps holds the steps created from its children, which RunScript skips when Condition is
/// false.
/// </summary>
class scriptif : ScriptStep
{
    public string Property = string.Empty;
    public string Value = string.Empty;

    public List<ScriptStep> SubSteps = new List<ScriptStep>();

    public scriptif()
    {
    }

    /// <summary>
    /// Looks Property up in the parent runner's Properties, returning false if it is missing or
    /// null. Value is split on '|' and any alternative matching case-insensitively gives true. For
    /// example, Value "Day|Dusk" with the property set to "dusk" is true and with "night" is false.
    /// An empty Value matches only an empty property value.
    /// </summary>
    public bool Condition()
    {
        string PropertyValue;
        if (!Parent.Properties.TryGetValue(Property, out PropertyValue) || PropertyValue == null)
        {
            return false;
        }

        string[] Params = Value.Split('|');

        foreach (string str in Params)
        {
            if (PropertyValue.ToLower() == str.ToLower())
            {
                return true;
            }
        }
        return false;
    }
}
