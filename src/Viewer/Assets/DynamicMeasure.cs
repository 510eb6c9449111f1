/*
 * Sets up a distance readout. It records the name in OptimisedEnvBuild.Bob.PropertiesPresent
 * unless a display mode already uses it. It then adds a SharedVariable with that name, formatted
 * with the units suffix, and a DistanceMeasurement that writes the distance from pointa (or this
 * object) to pointb into it.
 */
using UnityEngine;

public class DynamicMeasure : DynamicBehaviour
{
    public string name = "Distance";
    public string pointa = string.Empty;
    public string pointb = string.Empty;
    public string offseta = "0,0,0";
    public string offsetb = "0,0,0";
    public string units = "m";

    override public Created Apply()
    {
        var A = gameObject;
        if (pointa != string.Empty)
        {
            A = VEAssetHierarchy.Find(pointa);
        }
        var B = VEAssetHierarchy.Find(pointb);
        var OffA = ParseVector3(offseta);
        var OffB = ParseVector3(offsetb);


        DisplayModeBase DisplayMode = DataCore.GetCore().GetComponent<DisplayModeBase>();
        bool propexists = false;

        // Matching is by exact, case-sensitive Name.
        foreach (DisplayModeInfo i in DisplayMode.DisplayModes)
        {
            if (i.Name == name)
            {
                propexists = true;
                break;
            }
        }

        // The name is added only when no display mode uses it and it is not already listed, so
        // several measures sharing one name add it once.
        if (propexists == false)
        {
            if (OptimisedEnvBuild.Bob.PropertiesPresent.Contains(name) == false)
            OptimisedEnvBuild.Bob.PropertiesPresent.Add(name);
        }
        
        {
            SharedVariable P = gameObject.AddComponent<SharedVariable>();
            P.Name = name;
            P.Minimum = 0;
            P.Maximum = 0;
            // The units are appended to the format. For example, units "m" gives "{0}m", so a
            // value of 3 displays as "3m".
            P.Format = "{0}" + units;
            P.Animatable = true;

            {
                DistanceMeasurement DM = gameObject.AddComponent<DistanceMeasurement>();
                // Leaving DM.A unset lets DistanceMeasurement fall back to its own object when it
                // starts.
                if (pointa != string.Empty)
                {
                    DM.A = VEAssetHierarchy.Find(pointa);
                }
                DM.B = VEAssetHierarchy.Find(pointb);
                // DM.Property must match P.Name so the measurement's late binding finds this
                // SharedVariable.
                DM.Property = name;

                Internals.Add(DM);

                return new Created(Internals.ToArray());
            }
        }

    }

}
