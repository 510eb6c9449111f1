/*
 * Centers a RectTransform in its parent, sizes it to the canvas scaler's reference resolution at
 * three-quarter scale, and holds public layout numbers.
 */
using UnityEngine;
using UnityEngine.UI;

public class VRUIRect : MonoBehaviour
{
    public void FitMe(RectTransform From, RectTransform To, Canvas C)
    {
        // A null C or To, or a missing CanvasScaler, throws here and is only logged; any anchor or
        // pivot changes already made are kept.
        try
        {
            CanvasScaler CS = C.GetComponent<CanvasScaler>();
            To.anchorMin = new Vector2(0.5f, 0.5f);
            To.anchorMax = new Vector2(0.5f, 0.5f);
            To.pivot = new Vector2(0.5f, 0.5f);
            To.anchoredPosition3D = new Vector3(
                0,
                0,
                0);
            To.sizeDelta = CS.referenceResolution;
            // X and y shrink to 75%, so an 800x600 reference resolution spans 600x450; z stays 1.
            To.localScale = new Vector3(
                .75f,
                .75f,
                1f
                );
        }
        catch
        {
            Debug.LogError("Problem with the TO transform in VRUIRect: From: " + From + " To:" + To);
        }
    }
    public float PosX = 0f;
    public float PosZ = 0f;
    public float Top = 0f;
    public float Bottom = 0f;
    public float Width = 0f;
    public Vector3 Rotation = Vector3.zero;

    public Vector3 Scale = Vector3.one;
}
