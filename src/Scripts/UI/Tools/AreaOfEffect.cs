using UnityEngine;

public class AOEConnection : MonoBehaviour
{
    public AreaOfEffect Target;
    public enum ConnectionDir {forwards, backwards}
    public ConnectionDir Dir;
}

// A zone of influence round an asset: a live measurement (Value, 0..1 along the response
// texture) spread over Size. The AOEEngine clusters nearby zones into hulls and paints them.
public class AreaOfEffect : MonoBehaviour
{
    public enum shape {sphere}
    public shape Shape = shape.sphere;
    public float Size = 1;                  // Radius
    public float Value;                     // Measurement, 0..1
    public bool PreventClustering;          // Never joined into a neighbour's cluster
}
