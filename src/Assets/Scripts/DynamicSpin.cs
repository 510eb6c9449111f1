/*
 * Adds a scriptedspin that spins the object at speed about axis, keeps it in Internals and ties it
 * to this behaviour being enabled.
 */
using UnityEngine;

public class DynamicSpin : DynamicBehaviour
{
    /*
     *    
     * Spins the object around lots and lots
     * 
     */

    public string speed = "5";
    public string axis = "0,1,0";
    public string invert = "0";

    // Use this for initialization
    public override Created Apply()
    {
        scriptedspin sps = gameObject.AddComponent<scriptedspin>();

        // Base holds the object's rotation as it is when Apply runs.
        sps.Base = gameObject.transform.rotation;
        sps.speed = ParseFloat(this.speed, "speed", sps);
        sps.axis = ParseVector3(this.axis);
        sps.invert = ParseBool(this.invert, "invert", sps);

        this.Internals.Add(sps);

        OnlyActiveWhenEnabled(sps);

        return new Created(Internals.ToArray());
    }
}
