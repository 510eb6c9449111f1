using UnityEngine;

/// <summary>
/// One camera on a CameraHost, able to hand out CameraFeed instances of its video.
/// </summary>
public interface NetworkCamera
{
    CameraFeed GetFeed();
}
