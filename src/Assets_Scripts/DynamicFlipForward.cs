/*
 * Adds a FlipFrontVector to this object and returns it, along with earlier Internals, as the
 * created result.
 */
using UnityEngine;

public class DynamicFlipForward : DynamicBehaviour
{
    public override Created Apply() {
        FlipFrontVector forward = gameObject.AddComponent<FlipFrontVector>();
        Internals.Add(forward);
        return new Created(Internals.ToArray(), null);
    }

}
