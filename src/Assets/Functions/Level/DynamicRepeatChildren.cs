using UnityEngine;

// Legacy. Remove when you want to break all existing projects.
public class DynamicRepeatChildren : DynamicBehaviour
{
	public string InternalScale = "1";

    /// <summary>
    /// Each call adds another FillStretched, so repeated calls stack duplicates.
    /// </summary>
    public override Created Apply() {
        FillStretched fc = gameObject.AddComponent<FillStretched>();
        Internals.Add(fc);
        return new Created(Internals.ToArray(), null);
    }
}
