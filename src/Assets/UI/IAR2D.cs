using UnityEngine;

// Something drawn on the 2D AR canvas over a tracked object: AR2DCanvas hands it the overlay element to fill.
public interface IAR2D {
    /// <summary>
    /// Receives the element to fill; the implementer draws into it rather than creating its own.
    /// </summary>
    void SetOverlay(GameObject Overlay);
}
