/*
 * Looks up the ARDI property named by Property and pairs a visual response with a
 * BehaviourEnabledInRangeResponse on that property. Outside EditorMode the visual response is an
 * InvisibleResponse, and in EditorMode it is a TranslucentResponse. Both components go into
 * Internals in either case.
 */
using UnityEngine;

public class DynamicVisibleInRange : DynamicBehaviour
{
    /*
     * behaviour event="render" type="DTVisibleInRange" 
     * 
     * Makes the asset invisible when too close, causes users to be able
     * to see through an asset..
     * 
     * 
     * */

    public string Property = "0";

    /// <summary>
    /// Unlike the string fields, EditorMode is not parsed, and when it is true Apply takes the
    /// TranslucentResponse path.
    /// </summary>
    public bool EditorMode = false;

    public string Children = "false";

    // Use this for initialization
    public override Created Apply()
    {
        ARDIServer ds = DataCore.GetCore().GetComponent<ARDIServer>();

        // The lookup happens before the branch, so both paths use p.Name, the name as the server
        // holds it.
        ARDIServer.Prop p = ds.GetPropertyFromName(Property);

        if (EditorMode == false)
        {

            InvisibleResponse ir = gameObject.AddComponent<InvisibleResponse>();
            ir.IncludeChildren(ParseBool(Children, string.Empty));

            Internals.Add(ir);

            BehaviourEnabledInRangeResponse br = gameObject.AddComponent<BehaviourEnabledInRangeResponse>();
            br.Property = p.Name;
            br.ToEnable = ir;
            br.Invert = true;
            Internals.Add(br);
        }
        else
        {
            TranslucentResponse tr = gameObject.AddComponent<TranslucentResponse>();

            Internals.Add(tr);

            BehaviourEnabledInRangeResponse br = gameObject.AddComponent<BehaviourEnabledInRangeResponse>();
            br.Property = p.Name;
            br.ToEnable = tr;
            br.Invert = true;
            Internals.Add(br);
        }

        return new Created(Internals.ToArray());
    }
}
