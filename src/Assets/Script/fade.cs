/*
 * Script step that fades a named asset toward an alpha through the core FaderSystem, optionally
 * with its children, and unfades it at cleanup unless Permanent parses as true.
 */
using System.Globalization;
using UnityEngine;

public class fade : ScriptStep
{
    public string Target;
    public string Amount = "0.1";
    public string AndChildren = "yes";
    public string Permanent = "true";
    public override void Begin()
    {
        GameObject T = VEAssetHierarchy.Find(Target);
        if (T == null)
        {
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            Finished();
            return;
        }
        bool Recursive = true;
        if (ParseBool(AndChildren) == false)
        {
            Recursive = false;
        }


        // The invariant culture means Amount always uses a dot as the decimal separator; a
        // non-numeric string throws here before any fade is requested.
        float A = float.Parse(Amount, CultureInfo.InvariantCulture);

        FaderSystem F = DataCore.GetCore().GetComponent<FaderSystem>();
        F.FadeItem(T, A, Recursive, false, 250);

        Finished();
    }
    public override void Cleanup()
    {
        if (ParseBool(Permanent) == false)
        {
            // Cleanup looks the asset up again by name; if it can no longer be found, nothing is
            // restored.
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
}
