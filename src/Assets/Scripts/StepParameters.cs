/*
 * Builds an editor panel for one LanguageTree command and turns the entered values into a tag
 * string such as <Name a="1" b="x"/>, shown in Result. Refresh finds the command from a menu label
 * or takes it directly. It fills some parameter values from the current context, clones a template
 * control from Content for each parameter type and pre-fills it from defaults. ShowResult reads
 * those controls back and writes only values that differ from their defaults. Refresh must run
 * before ShowResult, because ShowResult depends on Comm, PropertyValues and PropertyEditControls,
 * all set by Refresh. MakeActive and MakeInactive drive the parent Animator's "ShowDetail" flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StepParameters : MonoBehaviour
{
    public LanguageTree Language;
    public GameObject Result;
    public GameObject Content;
    /// <summary>
    /// Text between the bold tags of the last label given to Refresh(string); used as the property
    /// name for context paths and pre-filled values.
    /// </summary>
    string SecondaryContext = string.Empty;
    LanguageDefinition.Command Comm;
    /// <summary>
    /// Ancestor at which GetRelativePath stops, so paths are relative to it.
    /// </summary>
    public GameObject PathRoot;
    /// <summary>
    /// Values fixed without user input, keyed by parameter name; ShowResult always writes these.
    /// </summary>
    Dictionary<string, string> PropertyValues = new Dictionary<string, string>();
    /// <summary>
    /// The input control made for each parameter name; a name with no entry gets no value from the
    /// controls.
    /// </summary>
    Dictionary<string, GameObject> PropertyEditControls = new Dictionary<string, GameObject>();
    
    /// <summary>
    /// Shows the detail panel through the parent's Animator; MakeInactive clears the same flag.
    /// </summary>
    public void MakeActive()
    {
        transform.parent.gameObject.GetComponent<Animator>().SetBool("ShowDetail", true);
    }

    public void ShowResult()
    {
        //let's make the result!
        string Action = "<" + Comm.Name;
        // Parameters are written in the command's order: values fixed by Refresh first, otherwise
        // values read from the parameter's control.
        if (Comm.Parameters!=null)
        {
            foreach (LanguageDefinition.Parameter P in Comm.Parameters)
            {
                string type = P.Type.ToLower();
                GameObject Ctrl = null;
                // A parameter with no control throws KeyNotFoundException here; that is caught and
                // leaves Ctrl null, so the parameter is skipped unless it has a fixed value.
                try
                {
                    Ctrl = PropertyEditControls[P.Name];
                } catch
                {
                }
                if (PropertyValues.ContainsKey(P.Name))
                {
                    Action += " " + P.Name + "=\"" + PropertyValues[P.Name] + "\"";
                } else
                {

                if (Ctrl != null)
                {
                    string value = string.Empty;
                    // The enum value is the dropdown's caption text, which Refresh sets to the
                    // default or to the first option.
                    if (type == "enum")
                    {
                        Dropdown Drp = Ctrl.gameObject.GetComponent<Dropdown>();
                        value = Drp.captionText.text;
                    }
                    // Reads the X/Y/Z fields of the whole template clone, the control's parent,
                    // and writes them with '.' decimals; text that does not parse counts as 1, so
                    // "2", "abc", "0.5" gives "2,1,0.5".
                    if (type == "axis")
                    {
                        Vector3 V = Vector3.zero;
                        InputField[] Inps = Ctrl.transform.parent.GetComponentsInChildren<InputField>();
                        foreach (InputField I in Inps)
                        {
                            float f = 1;
                            try
                            {
                                f = float.Parse(I.text);
                            }
                            catch
                            {

                            }
                            if (I.gameObject.name == "InputFieldX")
                            {
                                V.x = f;
                            }
                            if (I.gameObject.name == "InputFieldY")
                            {
                                V.y = f;
                            }
                            if (I.gameObject.name == "InputFieldZ")
                            {
                                V.z = f;
                            }
                        }
                        value = V.x.ToString(CultureInfo.InvariantCulture) + "," + V.y.ToString(CultureInfo.InvariantCulture) + "," + V.z.ToString(CultureInfo.InvariantCulture);
                    }
                    // Same reading as axis; the three numbers are written out exactly as entered.
                    if (type == "colour")
                    {
                        Vector3 V = Vector3.zero;
                        InputField[] Inps = Ctrl.transform.parent.GetComponentsInChildren<InputField>();
                        foreach (InputField I in Inps)
                        {
                            float f = 1;
                            try
                            {
                                f = float.Parse(I.text);
                            }
                            catch
                            {

                            }
                            if (I.gameObject.name == "InputFieldX")
                            {
                                V.x = f;
                            }
                            if (I.gameObject.name == "InputFieldY")
                            {
                                V.y = f;
                            }
                            if (I.gameObject.name == "InputFieldZ")
                            {
                                V.z = f;
                            }
                        }
                        value = V.x.ToString(CultureInfo.InvariantCulture) + "," + V.y.ToString(CultureInfo.InvariantCulture) + "," + V.z.ToString(CultureInfo.InvariantCulture);        //no conversion!
                    }
                    // The Y field goes to z and the Z field to y, so fields 1, 2, 3 are written as
                    // "1,3,2".
                    if (type== "axisf")
                    {
                        Vector3 V = Vector3.zero;
                        InputField[] Inps = Ctrl.transform.parent.GetComponentsInChildren<InputField>();
                        foreach (InputField I in Inps)
                        {
                            float f = 1;
                            try
                            {
                                f = float.Parse(I.text);
                            }
                            catch
                            {

                            }
                            if (I.gameObject.name == "InputFieldX")
                            {
                                V.x = f;
                            }
                            if (I.gameObject.name == "InputFieldY")
                            {
                                V.z = f;
                            }
                            if (I.gameObject.name == "InputFieldZ")
                            {
                                V.y = f;
                            }
                        }
                        value = V.x.ToString(CultureInfo.InvariantCulture) + "," + V.y.ToString(CultureInfo.InvariantCulture) + "," + V.z.ToString(CultureInfo.InvariantCulture);
                    }
                    // Free text and float values are copied as typed.
                    if (type == "text" || type=="largetext" || type == "float")
                    {
                        InputField I = Ctrl.gameObject.GetComponent<InputField>();
                        value = I.text;
                    }
                    if (type == "boolean")
                    {
                        Toggle T = Ctrl.gameObject.GetComponent<Toggle>();
                        // The toggle gives "yes" or "no". The default is rewritten in place to the
                        // same form, so "1", "true" and "y" count as "yes" and anything else as
                        // "no", which lets the comparison below skip an unchanged toggle.
                        string result = "yes";
                        if (!T.isOn)
                        {
                            result = "no";
                        }
                        //but does it match default? if so don't write it
                        switch (P.Default.ToLower())
                        {
                            case "1":
                            case "yes":
                            case "true":
                            case "y":
                                P.Default = "yes";
                                break;
                            default:
                                P.Default = "no";
                                break;
                        }
                        value = result;
                    }

                    // A value equal to its default is left out; for example, a float field still
                    // reading its default "0" adds nothing.
                    if (value != P.Default)
                    {
                        Action += " " + P.Name + "=\"" + value + "\"";
                    }
                }
                }
            }
        }
        // With no parameters written the result is just "<Name/>".
        Action += "/>";

        Result.SetActive(true);
        InputField RI = Result.GetComponentInChildren<InputField>();
        RI.text = Action;
    }

    public void MakeInactive()
    {
        transform.parent.gameObject.GetComponent<Animator>().SetBool("ShowDetail", false);
    }

    /// <summary>
    /// Only active children are destroyed, so the inactive templates stay for Refresh to clone, and
    /// earlier clones, which were activated, are removed.
    /// </summary>
    void Clearout()
    {
        foreach (Transform T in Content.transform)
        {
            if (T.gameObject.activeSelf)
            {
                GameObject.Destroy(T.gameObject);
            }
        }
    }

    /// <summary>
    /// A label like "&lt;b&gt;Speed&lt;/b&gt;: Set Value" gives i = 8, so SecondaryContext =
    /// "Speed" and the command name is the text after the tag and two more characters, "Set Value".
    /// A label without "&lt;/b&gt;" is matched whole and SecondaryContext keeps its last value. It
    /// returns false when no command's FriendlyName matches.
    /// </summary>
    public bool Refresh(string S)
    {
        //is the string formatted on a bolded path?
        int i = S.IndexOf("</b>");
        string use = S;
        if (i!=-1)
        {
            use = S.Substring(i + 6).Trim();
            SecondaryContext = S.Substring(3, i-3);
        }

        foreach (LanguageDefinition.Command C in Language.Def.Commands)
        {
            if (use==C.FriendlyName)
            {
                return Refresh(C);
            }
        }
        return false;
    }

    /// <summary>
    /// Walks up parents until the top or PathRoot, joining names with '/'. With PathRoot/Car/Wheel
    /// it gives "Car/Wheel", and a direct child of PathRoot gives only its own name.
    /// </summary>
    public string GetRelativePath(GameObject G)
    {
        string result = G.name;
        Transform CheckParent = G.transform;
        while (CheckParent.parent != null && CheckParent.parent != PathRoot.transform)
        {
            CheckParent = CheckParent.parent;
            result = CheckParent.gameObject.name + "/" + result;
        }
        return result;
    }

    /// <summary>
    /// Puts a space before a capital letter unless it follows a space or another capital, so
    /// "maxSpeed" becomes "max Speed". The first character never counts as a capital, so "ABc"
    /// becomes "A Bc", and "ABCd" becomes "A BCd".
    /// </summary>
    public static string SplitCase(string S)
    {
        StringBuilder R = new StringBuilder();
        bool hasupper = false;
        bool lastwasspace = false;
        bool lastwasupper = false;

        for (int i=0;i<S.Length;i++)
        {
            if (i==0)
            {
                R.Append(S[0]);
                continue;
            }
            char c = S[i];
            hasupper = false;
            if (c==' ')
            {
                R.Append(c);
                lastwasspace = true;
                continue;
            }
            if (c>='A' && c<='Z')
            {
                hasupper = true;
                if (!lastwasspace && !lastwasupper)
                {
                    R.Append(" ");
                }
            }
            R.Append(c);
            lastwasspace = false;
            lastwasupper = hasupper;
        }

        return R.ToString();
    }

    /// <summary>
    /// Resets the panel for Cmd and counts the parameters that need user input. With none, it shows
    /// the finished result, closes the panel and returns false; otherwise it builds controls, shows
    /// a first result and returns true.
    /// </summary>
    public bool Refresh(LanguageDefinition.Command Cmd)
    {

        Clearout();
        // Controls are stacked from 5 below the top, with 5 between them.
        float YOffset = -5.0f;
        Comm = Cmd;
        int parameters = 0;
        PropertyValues.Clear();
        PropertyEditControls.Clear();
        if (Cmd.Parameters != null)
        {
            foreach (LanguageDefinition.Parameter P in Cmd.Parameters)
            {
                // A fixed parameter takes its Values text as its value.
                if (P.Type.ToLower() == "fixed")
                {
                    PropertyValues.Add(P.Name, P.Values);
                    continue;
                }

                //if it's a propertypath we should add the local path as we have it in the current context... do we?
                if (P.Type.ToLower() == "object" && P.Options.Contains("C") && Language.ContextTarget!=null)
                {
                        // An object parameter with option "C" takes the path of the current
                        // context target.
                        PropertyValues.Add(P.Name, GetRelativePath(Language.ContextTarget));
                        continue;
                }

                if (P.Type.ToLower() == "propertypath" && P.Options.Contains("C") && Language.ContextTarget != null)
                {
                        // A property path with option "C" becomes "@/" + target path + "/" +
                        // SecondaryContext, for example "@/Car/Wheel/Speed".
                        PropertyValues.Add(P.Name, "@/" + GetRelativePath(Language.ContextTarget) +"/" + SecondaryContext);
                        continue;
                }

                // Only parameters not filled above count as needing input.
                parameters++;
            }
        }

        if (parameters==0)
        {
            //no parameters
            ShowResult();
            MakeInactive();
            //result shown, no choices to be made
            return false;
        }

        // Runs over every parameter again, including ones filled above, so any parameter whose
        // type has a template still gets a control.
        foreach (LanguageDefinition.Parameter P in Cmd.Parameters)
        {
            GameObject Object = null;

            //find the relevant editor object, if it exists otherwise pass
            string lookforType = P.Type.ToLower();
            // The template is the Content child named like the type, ignoring case (for example
            // "Axis" for "axis"); the first match wins.
            foreach (Transform T in Content.transform)
            {
                if (T.gameObject.name.ToLower() == lookforType)
                {
                    Object = T.gameObject;
                    break;
                }
            }

            if (Object == null)
            {
                Debug.LogWarning("No Control Available for Type '" + lookforType + "'");
                continue;
            }

            // The clone is made from the template and activated at the end of the loop, so the
            // next Clearout removes it.
            GameObject ToInsert = Instantiate<GameObject>(Object);
            ToInsert.transform.SetParent(Content.transform, false);

            RectTransform RT = ToInsert.GetComponent<RectTransform>();
            RT.anchoredPosition = new Vector2(0, YOffset);
            // Each control moves the next one down by its own height plus 5; a 30-high control
            // after the start at -5 puts the next at -40.
            YOffset -= RT.sizeDelta.y + 5;

            foreach (Transform T in ToInsert.transform)
            {
                if (T.gameObject.name == "Title")
                {
                    Text Title = T.gameObject.GetComponent<Text>();
                    // Boolean titles get no trailing ": ".
                    if (P.Type.ToLower()=="boolean")
                    {
                        Title.text = SplitCase(P.FriendlyName);
                    } else
                    {
                        Title.text = SplitCase(P.FriendlyName) + ": ";
                    }
                    
                }
                if (T.gameObject.name == "Toggle")
                {
                    // Each template should hold only one of the Toggle, InputField, InputFieldX or
                    // Dropdown children, and parameter names should be unique, because
                    // Dictionary.Add throws on a second entry for the same name.
                    PropertyEditControls.Add(P.Name, T.gameObject);
                    Toggle TG = T.gameObject.GetComponent<Toggle>();
                    switch (P.Default.ToLower())
                    {
                        case "yes":
                        case "true":
                        case "1":
                        case "y":
                            TG.isOn = true;
                            break;
                        default:
                            TG.isOn = false;
                            break;
                    }
                }
                if (T.gameObject.name == "InputField")
                {
                    PropertyEditControls.Add(P.Name, T.gameObject);
                    InputField I = T.gameObject.GetComponent<InputField>();
                    I.text = P.Default;
                    //if it's a property with Amount or Value we should prefill it with the current value of that property
                    if (Cmd.Context==LanguageDefinition.Command.ContextType.property)
                    {
                        // For property commands, Amount and Value are pre-filled with the current
                        // value of the context target's SharedProperty named SecondaryContext;
                        // they are left empty if none matches.
                        if (P.Name=="Amount" || P.Name=="Value")
                        {
                            //find the relevant property
                            string val = string.Empty;
                            SharedProperty[] Props = Language.ContextTarget.GetComponents<SharedProperty>();
                            foreach (SharedProperty Prop in Props)
                            {
                                if (Prop.Name==SecondaryContext)
                                {
                                    val = Prop.Value;
                                    break;
                                }
                            }
                            I.text = val;
                        }
                    }
                }

                if (T.gameObject.name=="InputFieldX")
                {
                    // Only the X field is stored as the control, and ShowResult finds Y and Z
                    // through its parent.
                    PropertyEditControls.Add(P.Name, T.gameObject);
                    InputField I = T.gameObject.GetComponent<InputField>();
                    string[] numbers = P.Default.Split(',');
                    I.text = numbers[0];
                }

                if (T.gameObject.name == "InputFieldY")
                {
                    InputField I = T.gameObject.GetComponent<InputField>();
                    // The default must have at least three comma-separated parts, or these indexes
                    // throw.
                    I.text = P.Default.Split(',')[1];
                }

                if (T.gameObject.name == "InputFieldZ")
                {
                    InputField I = T.gameObject.GetComponent<InputField>();
                    I.text = P.Default.Split(',')[2];
                }

                if (T.gameObject.name == "Dropdown")
                {
                    // Options come from the comma-separated Values in their listed order.
                    string[] values = P.Values.Split(',');
                    Dropdown D = T.gameObject.GetComponent<Dropdown>();
                    D.options.Clear();
                    bool found = false;
                    foreach (string str in values)
                    {
                        if (P.Default == str)
                        {
                            found = true;
                        }
                        D.options.Add(new Dropdown.OptionData(str));
                    }
                    if (found)
                    {
                        // The caption shows the default only when it exactly matches an option;
                        // otherwise it shows the first option.
                        D.captionText.text = P.Default;
                    } else
                    {
                        //pick first option
                        D.captionText.text = values[0];
                    }
                    PropertyEditControls.Add(P.Name, T.gameObject);
                }
            }

            ToInsert.SetActive(true);
        }

        // Gives a result from the starting values straight away, before any edits.
        ShowResult();

        return true;
    }

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
