/*
 * Switches the UI between normal and large-screen scaling, saves the choice in PlayerPrefs so
 * Start restores it, and dims or brightens the mode button to show it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LargeScreenSupport : MonoBehaviour {

    public bool LargeScreenMode = false;
    public CanvasScaler ScaledUICanvas;
    public Image ModeButton;

    /// <summary>
    /// Static, so other code can read the current scale: 1.75 in large mode, else 1.
    /// </summary>
    static public float Factor = 1.0f;
    bool WasLargeScreen = false;

    void SetMode(bool LSM) {
        LargeScreenMode = LSM;
        WasLargeScreen = LargeScreenMode;
        if (LargeScreenMode) {
            Factor = 1.75f;
            // Large mode raises the reference resolution to 1400 x 1050.
            ScaledUICanvas.referenceResolution = new Vector3(800 * Factor, 600 * Factor);
            ModeButton.color = new Color(0,0,0,0.4f);
            PlayerPrefs.SetInt("ZoomModeEnabled",1);
        } else {
            ScaledUICanvas.referenceResolution = new Vector3(800, 600);
            Factor = 1.0f;
            ModeButton.color = new Color(0,0,0,0.1f);
            PlayerPrefs.SetInt("ZoomModeEnabled",0);
        }
    }

    public void ToggleMode() {
        if (Factor > 1.0f) { SetMode(false); }
        else { SetMode(true); }
    }


    // Update is called once per frame
    void Update () {
        // Applies changes made to LargeScreenMode from outside, such as in the Inspector.
        if (LargeScreenMode != WasLargeScreen) { SetMode(LargeScreenMode); }
	}

    void Start() {
        if (PlayerPrefs.GetInt("ZoomModeEnabled",0) == 0) {
            LargeScreenMode = false;
        } else {
            LargeScreenMode = true;
        }
        SetMode(LargeScreenMode);
    }
}
