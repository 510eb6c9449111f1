using UnityEngine;

public class DynamicPreventAnimation : DynamicBehaviour
{
    /*
     * 
     * PreventAnimation
     *   Property = ""
     * 
     * In Version 1 and 2 of ARDI this property is used
     * prevent Desktop animations from moving the asset
     * 
     * This is not neccessary in ARDI/MVE as the input values
     * are seperate, you may place a Desktop controlled slider inside
     * an asset and the asset behaviours will not effect the behaviours
     * of the slider,
     * 
     * This can be useful in building movable scenes or controls however.
     * 
     * */


    public string property;

    // Use this for initialization
    public override Created Apply()
    {
        SharedProperty[] propcomponents = gameObject.GetComponentsInChildren<SharedProperty>();

        foreach (SharedProperty p in propcomponents)
        {
            if (p.Name == this.property)
            {
                p.Animatable = false;
                break;
            }
        }

        return new Created(Internals.ToArray());
    }
}
