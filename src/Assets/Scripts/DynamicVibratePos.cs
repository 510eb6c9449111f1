/*
 * Adds a VibratePosResponse driven by amount, speed and axis, keeps it in Internals and only lets
 * it run while this behaviour is enabled, mirroring the Vibrate behaviour with a different
 * response component.
 */
using UnityEngine;

public class DynamicVibratePos : DynamicBehaviour
{
    /*
     * VibratePos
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

    public override Created Apply()
    {
        VibratePosResponse vr = gameObject.AddComponent<VibratePosResponse>();

        vr.amount = ParseFloat(amount, "amount", vr);
        vr.speed = ParseFloat(speed, "speed", vr);
        vr.axis = ParseVector3(this.axis);

        Internals.Add(vr);

        OnlyActiveWhenEnabled(vr);

        return new Created(Internals.ToArray());
    }

}
