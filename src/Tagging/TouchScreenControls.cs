/*
 * A virtual joystick on the touch screen. Each frame, every touch except the one the OrbitalCamera
 * is tracking is raycast against this UI. A touch on this object moves the PressPoint knob, and
 * the knob's offset beyond a dead zone becomes TouchX and TouchY on the camera. With no touches at
 * all, the knob is centred again and the camera inputs and CancelledTouch are reset.
 */
using UnityEngine;
using UnityEngine.UI;

public class TouchScreenControls : MonoBehaviour {

    public Image TouchPad;
    public GameObject PressPoint;
    public float Threshold = 40f;
    public float Maximum = 75f;
    public float Sensitivity = 2f;
    public float MoveX;
    public float MoveY;
    public OrbitalCamera OC;
    public bool MouseAlternative = false;
    void Update()
    {
        if (Input.touchCount > 0)
        {
            GraphicRaycaster U = GetComponent<GraphicRaycaster>();
            UnityEngine.EventSystems.PointerEventData pe = new UnityEngine.EventSystems.PointerEventData(null);
            bool Tou = false;

            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch T = Input.GetTouch(i);

                // Skips the finger the camera is already using for its own control.
                if (T.fingerId != OC.CurrentFingerID)
                {
                    T = Input.GetTouch(i);
                    pe.position = T.position;
                    System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult> RR = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();

                    U.Raycast(pe, RR);

                    foreach (UnityEngine.EventSystems.RaycastResult r in RR)
                    {
                        if (r.gameObject == gameObject)
                        {
                            // Stores this finger in the camera's CancelledTouch field.
                            OC.CancelledTouch = T.fingerId;
                            RectTransform RT = PressPoint.GetComponent<RectTransform>();
                            RectTransform RP = GetComponent<RectTransform>();
                            RT.anchoredPosition = RP.InverseTransformPoint(r.screenPosition);
                            // Subtracting half of sizeDelta moves the origin by half the pad size,
                            // so with a bottom-left pivot the offset is measured from the pad's
                            // centre.
                            RT.anchoredPosition -= RP.sizeDelta / 2;

                            // Threshold is a dead-zone radius: offsets of 40 or less produce no
                            // movement.
                            if (Vector2.Distance(new Vector2(0, 0), RT.anchoredPosition) > Threshold)
                            {
                                Vector2 res = RT.anchoredPosition.normalized * Threshold;

                                // Example with the defaults: knob at (70, 0) gives res (40, 0), so
                                // MoveX = (70 - 40) / (75 - 40) ≈ 0.857 and TouchX ≈ 1.71. At
                                // (-70, 0), res is (-40, 0) and MoveX ≈ -0.857, so the sign is
                                // kept.
                                if (RT.anchoredPosition.x > res.x || RT.anchoredPosition.x < -res.x)
                                {
                                    MoveX = (RT.anchoredPosition.x - res.x) / (Maximum - Threshold);
                                    Tou = true;
                                    OC.TouchX = MoveX * Sensitivity;
                                    // The clamp applies to the camera value after Sensitivity is
                                    // applied, not to MoveX.
                                    if (OC.TouchX > Maximum) { OC.TouchX = Maximum; }
                                    if (OC.TouchX < -Maximum) { OC.TouchX = -Maximum; }
                                }
                                if (RT.anchoredPosition.y > res.y || RT.anchoredPosition.y < -res.y)
                                {
                                    MoveY = (RT.anchoredPosition.y - res.y) / (Maximum - Threshold);
                                    Tou = true;
                                    OC.TouchY = MoveY * Sensitivity;
                                    if (OC.TouchY > Maximum) { OC.TouchY = Maximum; }
                                    if (OC.TouchY < -Maximum) { OC.TouchY = -Maximum; }
                                }
                            }
                        }
                    }
                }
            }

            // When no touch moved the stick this frame, camera input stops, but the knob stays
            // where it was until all touches end.
            if (!Tou)
            {
                OC.TouchX = 0;
                OC.TouchY = 0;
            }
        }
        else
        {
            // With no touches at all, the knob returns to the origin and the cancelled finger is
            // cleared to -1.
            RectTransform RP = PressPoint.GetComponent<RectTransform>();
            RP.anchoredPosition = new Vector2(0, 0);
            OC.TouchY = 0;
            OC.TouchX = 0;
            OC.CancelledTouch = -1;
        }
    }
}
