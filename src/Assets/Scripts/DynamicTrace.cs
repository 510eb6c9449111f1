using UnityEngine;

public class DynamicTrace : DynamicBehaviour
{
    /*
     * 
     * TrailObject       
     * 
     * Produces a trail to show an objects
     * movements...
     * 
     * */

    public string axis = "0,1,0";
    public string cut = "0.5";
    public string colour = "0,0,0.8,0.5";
    public string active = "1";
    public string updaterate = "1";

    // Use this for initialization
    public override Created Apply()
    {
        Trailer t = gameObject.AddComponent<Trailer>();

        t.axis = ParseVector3(this.axis);
        t.cut = ParseFloat(cut, string.Empty);
        t.Colour = ParseColour(colour, string.Empty);
        t.Tracking = ParseBool(active, "Tracking", t);
        t.SampleRate = ParseFloat(updaterate, string.Empty);

        t.enabled = false;

        // Add the ability to toggle the behaviour on and off.
        ToggleEffects te = gameObject.AddComponent<ToggleEffects>();
        te.Name = "Show Trails";
        te.OnName = "Show Trails";
        te.OffName = "Hide Trails";
        te.Behaviours = new MonoBehaviour[] { t };
        Internals.Add(te);

        // Add to the list of behaviours as a part of this asset..
        Internals.Add(t);

        OnlyActiveWhenEnabled(t);

        return new Created(Internals.ToArray());

    }
}
