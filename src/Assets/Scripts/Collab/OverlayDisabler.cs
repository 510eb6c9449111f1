/*
 * Keeps the connection's overlays disabled while this component is enabled.
 */
using UnityEngine;

public class OverlayDisabler : MonoBehaviour {

    void OnEnable()
    {
        CollabConnection.Instance.DisableOverlays();
    }

    void OnDisable()
    {
        CollabConnection.Instance.EnableOverlays();
    }
}
