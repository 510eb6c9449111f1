/*
 * Adds a VibrateResponse driven by amount, speed and axis, keeps it in Internals and only lets it
 * run while this behaviour is enabled.
 */
using UnityEngine;

public class DynamicVibrate : DynamicBehaviour
{
    /*
     * Vibrate
     * amount
     * speed
     * maxspeed
     * axis
     *    
     */

    public string amount = "5";
    public string speed = "1";
    public string maxspeed = "10";

    public string axis = "0,0,1";

    // Use this for initialization

    public override Created Apply()
    {

        VibrateResponse vr = gameObject.AddComponent<VibrateResponse>();

        vr.amount = ParseFloat(amount, "amount", vr);
        vr.speed = ParseFloat(speed, "speed", vr);

        vr.axis = ParseVector3(this.axis);
        Internals.Add(vr);

        OnlyActiveWhenEnabled(vr);

        return new Created(Internals.ToArray());


    }
}
