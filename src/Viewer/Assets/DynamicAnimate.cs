/*
 * Adds an AnimationPosResponse whose amount is a percentage of the Laminator animation. For
 * example, "50" holds Perc at 0.5 while enabled.
 */
using UnityEngine;

public class DynamicAnimate : DynamicBehaviour
{
    public string amount = "1";

    override public Created Apply()
    {
        var A = gameObject.AddComponent<AnimationPosResponse>();
        A.amount = ParseFloat(amount, "amount", A);

        Internals.Add(A);

        OnlyActiveWhenEnabled(A);

        return new Created(Internals.ToArray());
    }
}
