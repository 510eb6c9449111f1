using UnityEngine;

/// <summary>
/// Connects subcomponents more specifically. If I have a core module for example I may have the supply
/// connected to it not from the core, but a port on the module. We should be allowed to associate that with
/// the core function. The same techniques can be used to connect any other kinds of peripheral.
/// </summary>
public class ConnectedTo : MonoBehaviour
{
    public enum ConnectionType { component, feed, isolationpoint };
    public string Name;
    public ConnectionType CType;
    public GameObject To;

    public bool Navigable = true;

    public Material ActiveMaterial;
    public Material[] Normal;
}
