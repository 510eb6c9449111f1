/*
 * Steps that add a tag filter or a relationship filter to the core object's FilterSystem, then
 * finish.
 */
using UnityEngine;

public class showonlytagged : ScriptStep {

    public string Tag;
    public override void Begin()
    {
        FilterSystem FS = DataCore.GetCore().GetComponent<FilterSystem>();
        FS.AddTagFilter(Tag);
        this.Finished();
    }
}

public class showonlyrelated : ScriptStep {

    public string Asset = string.Empty;
    public string Dir = "both";
    public string Rel = "Location";
    public override void Begin()
    {
        FilterSystem FS = DataCore.GetCore().GetComponent<FilterSystem>();
        // int.Parse throws on text that is not a number, including the empty default, before
        // Finished is reached.
        int ID = int.Parse(Asset);
        FS.AddRelationshipFilter(ID, Rel, Dir);
        this.Finished();
    }
}
