/*
 * Script steps that change tags. tag and untag add or remove an entry on the ShowTagged component
 * of the core object. tagobject writes tags straight onto Tagged components of a named scene
 * object and, optionally, all its descendants. Each step calls Finished only when it gets through
 * to the end; its early returns skip it.
 */
using UnityEngine;

public class tag : ScriptStep
{
    public string Tag;
    public string Mode = "highlight";

    public override void Begin()
    {
        Debug.Log("Executing Tag Script...");
        ShowTagged T = DataCore.GetCore().GetComponent<ShowTagged>();

        if (T == null)
        {
            Debug.Log("No Tagging Interface!");
            return;
        }

        // "show" gives shown and "fade" gives faded; any other value, including "highlight", stays
        // highlighted.
        TagVis.VisMode V = TagVis.VisMode.highlighted;

        if (Mode == "show")
        {
            V = TagVis.VisMode.shown;
        }

        if (Mode == "fade")
        {
            V = TagVis.VisMode.faded;
        }

        T.Add(Tag, V);
        this.Finished();
    }
}

public class untag : ScriptStep
{
    public string Tag;

    public override void Begin()
    {
        ShowTagged T = DataCore.GetCore().GetComponent<ShowTagged>();

        if (T == null)
        {
            Debug.Log("No Tagging Interface!");
            return;
        }

        T.Remove(Tag);
        this.Finished();
    }
}

public class tagobject : ScriptStep {

    public string Add = string.Empty;
    public string Remove = string.Empty;
    public string Target = string.Empty;
    public string Children = "yes";
    public string SwapMaterial = "yes";

    /// <summary>
    /// Builds an array one longer than the current one, so tagging twice leaves the tag listed
    /// twice.
    /// </summary>
    void AddTags(GameObject GO, string Tag)
    {
        Tagged T = GO.GetComponent<Tagged>();

        if (T == null)
        {
            T = GO.AddComponent<Tagged>();
        }

        string[] S;

        if (T.Tags != null)
        {
            S = new string[T.Tags.Length + 1];

            for (int i = 0; i < T.Tags.Length; i++)
            {
                S[i] = T.Tags[i];
            }

            S[T.Tags.Length] = Tag;
        }
        else
        {
            S = new string[1];
            S[0] = Tag;
        }

        T.Tags = S;

        if (SwapMaterial == "no")
        {
            // Immune is only ever set here and is never cleared, even when SwapMaterial is later
            // "yes".
            T.Immune = true;
        }

        // Recurses into every descendant, each getting the same tag and the same Immune setting.
        if (Children == "yes")
        {
            for (int i = 0, i_max = GO.transform.childCount; i < i_max; i++)
            {
                AddTags(GO.transform.GetChild(i).gameObject, Tag);
            }
        }
    }

    public override void Begin()
    {

        // If no active object has this name, the step returns without finishing.
        GameObject MG = GameObject.Find(Target);

        if (MG == null)
        {
            return;
        }

        Debug.Log(SwapMaterial + " / " + Add);
        // Add runs before Remove, so if both name the same tag, the target loses it again while
        // its children keep it.
        if (Add != string.Empty)
        {
            AddTags(MG, Add);
        }

        if (Remove != string.Empty)
        {
            Tagged T = MG.GetComponent<Tagged>();
            if (T == null)
            {
                return;
            }

            System.Collections.Generic.List<string> S = new System.Collections.Generic.List<string>();
            // Keeps every entry except matches of Remove, so ["a","b","a"] with Remove "a" becomes
            // ["b"]; children are not touched.
            for (int i = 0; i < T.Tags.Length; i++)
            {
                if (T.Tags[i] != Remove)
                {
                    S.Add(T.Tags[i]);
                }
            }
            T.Tags = S.ToArray();
        }
        this.Finished();
    }
}
