using UnityEngine;

// A camera controller (OrbitalCamera, CameraAndMovement) arbitrated by ControlSystem.
public interface IControlMethod
{
    /// <summary>
    /// ControlSystem may call this on a controller that is already disabled.
    /// </summary>
    void DisableController();
    void EnableController();
    void Sync();
    void LookAt(Vector3 V);
    void SetRotation(Quaternion Q);
    GameObject GetObject();
}
