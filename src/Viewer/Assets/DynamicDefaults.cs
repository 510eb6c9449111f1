/*
 * Sets one program default chosen by Name, ignoring case. AMBIENT parses Value as the scene's
 * ambient colour, and FADE parses it as the display mode's default alpha for other items. Any
 * other name changes nothing.
 */
using UnityEngine;
using System;

/// <summary>
/// change default program options
/// </summary>
public class DynamicSetDefault : DynamicBehaviour
{

    public string Name; // = "ambient"
    public string Value;


    override public Created Apply()
    {
        // Name must be set, because ToUpper on null throws.
        switch(Name.ToUpper())
        {
            case "AMBIENT":
                RenderSettings.ambientLight = ParseColour(Value);
                break;
            case "FADE":
                try
                {
                    // float.Parse follows the current culture's number format.
                    DataCore.GetCore().GetComponent<DisplayModeBase>().DefaultOtherAlpha = float.Parse(Value);
                }
                catch
                {
                    // default fade not a float, ignore
                }
                break;

         }


        return new Created(Internals.ToArray());
    }
}
