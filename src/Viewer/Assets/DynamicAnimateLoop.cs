/*
 * Adds an AnimationSpeedResponse that runs the Laminator at maxspeed × speed/100, and sets the
 * Laminator looping when one exists. For example, speed 50 and maxspeed 10 give a speed of 5.
 */
using UnityEngine;

public class DynamicAnimateLoop : DynamicBehaviour
{
    public string speed = "1";
    public string maxspeed = "10";

    override public Created Apply()
    {
        var A = gameObject.AddComponent<AnimationSpeedResponse>();
        A.speed = ParseFloat(speed, "speed", A);
        A.maxspeed = ParseFloat(maxspeed, "maxspeed", A);
        var L = gameObject.GetComponent<Laminator>();
        if (L != null) L.Loop = true;

        Internals.Add(A);

        OnlyActiveWhenEnabled(A);

        return new Created(Internals.ToArray());
    }
}
