/*
 * Script step that unfades a named asset at once, with its children unless AndChildren parses as
 * false, signalling Finished before the lookup so a missing asset ends quietly.
 */
using UnityEngine;

public class unfade : ScriptStep
{
    public string Target;
    public string AndChildren = "yes";


    public override void Begin()
    {

        Finished();

        GameObject T = VEAssetHierarchy.Find(Target);
        if (T == null)
        {
            return;
        }
        bool Recursive = true;
        if (ParseBool(AndChildren) == false)
        {
            Recursive = false;
        }
        FaderSystem F = DataCore.GetCore().GetComponent<FaderSystem>();
        F.UnFadeItem(T, Recursive);
    }
}
