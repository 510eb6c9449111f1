using UnityEngine;

/// <summary>
/// A source of network cameras (a video server), as used by CameraSystem. 
/// Connect is called on the concrete service, the rest through this interface.
/// </summary>
public interface CameraHost
{
    // True once the host has answered and its camera list can be read
    bool IsConnected();

    // Names of all cameras the host offers
    string[] GetCameraList();

    // A camera by name, null if the host doesn't know it
    NetworkCamera GetCamera(string Name);
}
