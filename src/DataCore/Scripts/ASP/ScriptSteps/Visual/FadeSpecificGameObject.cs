/*
 * Script steps that drive two shared components on the DataCore object. fadeeverythingbut finds
 * one object by name, registers it as a FaderSystem exception, sets the fade alpha from Amount and
 * fades everything else. unfadeeverything cancels that fade. showrelationship and
 * hiderelationships show a named relationship for one object, or clear all shown relationships,
 * through RelationshipVis.
 */
using UnityEngine;

public class fadeeverythingbut : ScriptStep
{

    public string Target; //Everything But
    private FaderSystem FS;
    public string AndChildren = "yes";
    public string Amount = "0.05";

    public override void Begin()
    {
        // GameObject.Find returns null when no active object has this name; the step then returns
        // without calling Finished.
        GameObject MG = GameObject.Find(Target);

        if (MG == null)
        {
            return;
        }

        bool C = true;
        if (AndChildren != "yes")
        {
            C = false;
        }

        FS = DataCore.GetCore().GetComponent<FaderSystem>();
        FS.AddException(MG);

        float F = 0.05f;
        // Parsed with the invariant culture so "0.05" reads the same under any locale; text that
        // is not a number throws a FormatException.
        F = float.Parse(Amount, System.Globalization.CultureInfo.InvariantCulture);
        FS.DefaultAlpha = F;
        FS.AllBut(true);

        this.Finished();
    }

    /// <summary>
    /// Adds only the direct children of G as exceptions, not deeper descendants.
    /// </summary>
    void ExceptChildren(GameObject G)
    {
        for (int i = 0; i < G.transform.childCount; i++)
        {
            GameObject g = G.transform.GetChild(i).gameObject;
            FS.AddException(g);
        }
    }
}

public class unfadeeverything : ScriptStep
{
    private FaderSystem FS;
    public override void Begin()
    {
        FS = DataCore.GetCore().GetComponent<FaderSystem>();
        FS.Cancel();
        Debug.Log("Everything should now be back to normal!");

        this.Finished();
    }
}

public class showrelationship : ScriptStep
{
    public string Target;
    public string Relationship;

    public override void Begin()
    {
        // Finished runs before the lookup, so the step counts as complete even when Target is not
        // found.
        this.Finished();

        GameObject MG = Parent.GetObjectByName(Target);
        if (MG == null)
        {
            return;
        }

        RelationshipVis RV = DataCore.GetCore().GetComponent<RelationshipVis>();
        RV.ShowRelationship(MG, Relationship, false);
    }
}

public class hiderelationships : ScriptStep
{
    public override void Begin()
    {
        this.Finished();

        RelationshipVis RV = DataCore.GetCore().GetComponent<RelationshipVis>();
        RV.Clear();
    }
}
