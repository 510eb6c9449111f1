using UnityEngine;

public class DynamicOnlyInVisionModes : DynamicBehaviour
{
    /*
     *
     * OnlyInAlternateMode 
     * 
     * Shows the asset only when a visioninversion
     * mode is enabled
     * 
     * */

    // Use this for initialization
    public override Created Apply()
    {
        DisplayMode dm = gameObject.AddComponent<DisplayMode>();
        dm.Visible = DisplayMode.Visibility.alternateonly;
        Internals.Add(dm);

        return new Created(Internals.ToArray());
    }

}
