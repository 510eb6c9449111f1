/*
 * Unity component that hands its stored camera details to an assigned PerspectiveUI, either to
 * activate that camera or to delete it together with this GameObject.
 */
using UnityEngine;

public class PerspectiveCamera : MonoBehaviour
{
    public PerspectiveUI.CameraDetails Detail;
    /// <summary>
    /// Must be assigned before either method runs, or the call throws NullReferenceException.
    /// </summary>
    public PerspectiveUI UI;
    public void SwitchToCamera()
    {
        UI.ActivateCamera(Detail, false);
    }

    public void EraseCamera()
    {
        UI.DeleteCamera(Detail, this.gameObject);
    }
}
