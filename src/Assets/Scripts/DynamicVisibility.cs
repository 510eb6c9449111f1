using UnityEngine;

public class DynamicVisibility : DynamicBehaviour
{
    /*
     * Change visibility of an asset
     * 
    
      
      
      <behaviour event="force" type="DTVisible" >
        <priority>350</priority>
        <IncludeChildren>true</IncludeChildren>
      </behaviour>

      <behaviour event="force" type="DTInvisible" >
        <priority>400</priority>
        <IncludeChildren>true</IncludeChildren>
      </behaviour>
     
     * 
     */

    public string IncludeChildren = "false";
    public string Priority = "400";
    public string Invert = "false";

    // Use this for initialization
    public override Created Apply()
    {
        InvisibleResponse ir = gameObject.AddComponent<InvisibleResponse>();

        ir.Invert = ParseBool(Invert, string.Empty);
        ir.Children = ParseBool(IncludeChildren, string.Empty);
        ir.Priority = ParseInt(Priority, 400);

        Internals.Add(ir);

        OnlyActiveWhenEnabled(ir);

        ir.UpdateVisibility();

        return new Created(Internals.ToArray());
    }
}
