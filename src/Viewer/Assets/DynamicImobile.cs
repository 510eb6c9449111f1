using UnityEngine;

/// <summary>
/// remove any rigidbodies so the asset is unresponsive to physics.
/// </summary>
public class Imobile : MonoBehaviour
{
    public Imobile()
    {

    }
}

public class DynamicImobile : DynamicBehaviour
{
    public DynamicImobile()
    {

    }

    override public Created Apply()
    {
        var R = gameObject.GetComponentsInChildren<Rigidbody>();
        foreach (Rigidbody rr in R)
        {
            // Destroy takes effect at the end of the frame, so the rigidbodies still exist for the
            // rest of this call.
            Object.Destroy(rr);
        }

        {
            // The marker is added even when no rigidbody was found.
            var marker = gameObject.AddComponent<Imobile>();

            Internals.Add(marker);

            return base.Apply();

        }
    }
}
