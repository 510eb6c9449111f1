/*
 * Adds a LinkPoints component between an origin and a target, each found by name in
 * VEAssetHierarchy and given a parsed offset. It keeps a reference to the component so that
 * Unapply can destroy it before the base cleanup runs.
 */
using UnityEngine;

public class DynamicStretchBetween : DynamicBehaviour
{
    /*
     * Stretch between Assets
     * 
     * <behaviour event="force" type="DTStretchbetween" >
     *   <target>ardiclaw</target>
     *   <targetoffset>0,0,0</targetoffset>
     *   
     *   <origin>self</origin>
     *   <originoffset>auto</originoffset>
     *   
     * </behaviour>
     */

    public string target;
    public string origin = string.Empty;

    public string targetoffset = "0,0,0";
    public string originoffset = "0,0,0";

    private LinkPoints LP;

    // Use this for initialization
    public override Created Apply()
    {

        // Add the LinkPoints Script..
        LinkPoints lp = gameObject.AddComponent<LinkPoints>();
        lp.Origin = null;

        // An empty origin leaves Origin null, while the target lookup below runs in every case.
        if (this.origin != string.Empty )
            lp.Origin = VEAssetHierarchy.Find(this.origin, null);

        lp.Target = VEAssetHierarchy.Find(this.target, null);
        lp.TargetOffset = ParseVector3(this.targetoffset);
        lp.OriginOffset = ParseVector3(this.originoffset);

        Internals.Add(lp);
        LP = lp;

        OnlyActiveWhenEnabled(lp);

        return new Created(Internals.ToArray());
    }

    public override void Unapply()
    {
        // Destroying the stored component before base.Unapply removes the LinkPoints that Apply
        // added.
        Object.Destroy(LP);
        base.Unapply();
    }
}
