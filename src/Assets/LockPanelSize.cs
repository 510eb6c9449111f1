/*
 * Every frame, rewrites the CanvasScaler reference resolution as the screen size times fixed
 * ratios.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockPanelSize : MonoBehaviour {


    public float XRatio;
    public float YRatio;

    public CanvasScaler CanvasScale;
    void Start () {
        if (CanvasScale == null)
        {
            CanvasScale = GetComponent<CanvasScaler>();
        }
    }

    // Update is called once per frame
    void Update () {
        if (CanvasScale != null)
        {
            Vector2 Temp = Vector2.zero;

            // With XRatio 2 on a 960-pixel-wide screen, the reference width becomes 1920.
            Temp.x = XRatio * Screen.width;
            Temp.y = YRatio * Screen.height;

            CanvasScale.referenceResolution = Temp;
        }
    }
}
