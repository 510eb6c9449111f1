/*
 * Measures how much a CanvasScaler's reference resolution differs from the current screen size,
 * storing the width and height ratios, and also offers a method that logs a fixed message. Start
 * finds the scaler on the same object if none was assigned, then Update recomputes the ratios
 * every frame so they follow window resizes.
 */
using UnityEngine;


using UnityEngine.EventSystems;

using UnityEngine.UI;

public class DebugOutPut : MonoBehaviour
{

    public CanvasScaler CanvasScale;
    public float ScreenWidth;
    public float ScreenHeight;

    public float XRatio;
    public float YRatio;

    // Use this for initialization
    public void Start()
    {
        if (CanvasScale == null)
        {
            // Fall back to a scaler on this GameObject; if none exists, the ratios are never
            // computed.
            CanvasScale = GetComponent<CanvasScaler>();
        }

        if (CanvasScale != null)
        {
            ScreenWidth = Screen.width;
            ScreenHeight = Screen.height;
            // Reference divided by screen: a 1920 reference on a 960-pixel-wide screen gives an
            // XRatio of 2.
            XRatio = CanvasScale.referenceResolution.x / ScreenWidth;
            YRatio = CanvasScale.referenceResolution.y / ScreenHeight;
        }


    }

    // Update is called once per frame
    public void Update()
    {
        if (CanvasScale != null)
        {

            ScreenWidth = Screen.width;
            ScreenHeight = Screen.height;
            XRatio = CanvasScale.referenceResolution.x / ScreenWidth;
            YRatio = CanvasScale.referenceResolution.y / ScreenHeight;
        }
    }

    /// <summary>
    /// Takes no arguments, so it can be wired to a UI event.
    /// </summary>
    public void DebugOutput()
    {
        Debug.Log("Signal Recieved");
    }
}
