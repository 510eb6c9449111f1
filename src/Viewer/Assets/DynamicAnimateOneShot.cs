/*
 * Adds an AnimationSpeedResponse with only speed parsed. maxspeed keeps its default of 1, so the
 * Laminator runs at speed/100 and its looping is left unchanged.
 */
using UnityEngine;

public class DynamicAnimateOneShot : DynamicBehaviour
{
    public string speed = "1";

    override public Created Apply()
    {
        var A = gameObject.AddComponent<AnimationSpeedResponse>();
        A.speed = ParseFloat(speed, "speed", A);

        Internals.Add(A);

        OnlyActiveWhenEnabled(A);

        return new Created(Internals.ToArray());
    }
}
