/*
 * Makes sure a display mode exists for the measurement name, then adds a SharedVariable with that
 * name to this object. A missing mode is created as a plain, floating-range mode with a zero
 * default range that replaces others.
 */
using UnityEngine;

public class DynamicMeasurement : DynamicBehaviour
{
    public string name = "Distance";
    public string pointa = string.Empty;
    public string pointb = string.Empty;
    public string offseta = "0,0,0";
    public string offsetb = "0,0,0";

    override public Created Apply()
    {
        var A = gameObject;
        if(pointa != string.Empty)
        {
            A = VEAssetHierarchy.Find(pointa);
        }
        var B = VEAssetHierarchy.Find(pointb);
        var OffA = ParseVector3(offseta);
        var OffB = ParseVector3(offsetb);



        DisplayModeBase DisplayMode = DataCore.GetCore().GetComponent<DisplayModeBase>();

        // Check Hud mode
        bool propexists = false;

        // Matching is by exact, case-sensitive Name, so at most one mode is appended per distinct
        // name.
        foreach (DisplayModeInfo i in DisplayMode.DisplayModes)
        {
            if (i.Name == name)
            {
                propexists = true;
                break;
            }
        }

        if (propexists == false)
        {
            DisplayModeInfo NewModeInfo = new DisplayModeInfo();
            NewModeInfo.DefaultRange = new Vector2(0, 0);
            NewModeInfo.Title = name;
            NewModeInfo.ReplaceOthers = true;
            NewModeInfo.RangeStyle = DisplayModeInfo.RangeType.floating;
            NewModeInfo.Name = name;
            NewModeInfo.Style = DisplayModeInfo.ViewStyle.plain;

            // Add the new Hud mode
            System.Collections.Generic.List<DisplayModeInfo> NewModes = new System.Collections.Generic.List<DisplayModeInfo>();
            // DisplayModes is an array, so it is copied into a list, extended and written back as
            // a new array. For example, three modes become four, with the new one last.
            foreach(DisplayModeInfo i in DisplayMode.DisplayModes)
            {
                NewModes.Add(i);
            }

            NewModes.Add(NewModeInfo);
            DisplayMode.DisplayModes = NewModes.ToArray();
        }




        // Now add the property on this asset that we're measuring


        {
            SharedVariable P = gameObject.AddComponent<SharedVariable>();
            P.Name = name;
            P.Minimum = 0;
            P.Maximum = 0;
            // The plain "{0}" format shows the value with no unit suffix.
            P.Format = "{0}";
            P.Animatable = true;

            return new Created(Internals.ToArray());
        }

    }

}
