using UnityEngine;

/// <summary>
/// Dynamic canopen: attach this object to an asset script that
/// has an "open" and "close" states.. this could be a door, drawer etc.
/// </summary>
public class DynamicCanopen : DynamicBehaviour
{
    public string OpenText = "Open";
    public string CloseText = "Close";

    public string Target = string.Empty;
    public string Method = "auto";

    override public Created Apply()
    {
        // add openable open/close script
        var OC = gameObject.AddComponent<OpenClose>();

        var Anim = gameObject.GetComponent<Laminator>();

        // When an animator is present, use it for smoothing
        if (Anim != null && Method == "auto")
        {
            OC.Method = OpenClose.OpenMethod.animate;
            // The animation starts at 0 and plays once, so open and close drive it rather than a
            // loop.
            Anim.Perc = 0;
            Anim.Loop = false;
        }

        OC.RemoveName = CloseText;
        OC.ReplaceName = OpenText;
        // Name starts as OpenText, so opening is the first action offered.
        OC.Name = OpenText; // First state is open
        // Target is resolved relative to this gameObject.
        OC.Target = VEAssetHierarchy.Find(Target, gameObject);

        Internals.Add(OC);

        OnlyActiveWhenEnabled(OC);

        return new Created(Internals.ToArray());
    }
}
