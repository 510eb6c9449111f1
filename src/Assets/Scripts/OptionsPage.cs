using UnityEngine;
using UnityEngine.UI;

// Options / configuration window. The touch option switches the on-screen touch controls and is kept in
// PlayerPrefs "TouchControls" (read back by KeyboardShortcuts at start).
public class OptionsPage : MonoBehaviour
{
    public Toggle TouchOption;
    public GameObject TouchControls;

    /// <summary>
    /// Saves first, then applies the setting. Without an orbital camera it drives TouchControls
    /// directly. A missing toggle counts as off.
    /// </summary>
    public void ToggleTouchControls()
    {
        bool On = TouchOption != null && TouchOption.isOn;
        PlayerPrefs.SetInt("TouchControls", On ? 1 : 0);
        PlayerPrefs.Save();

        OrbitalCamera Orbit = GameObject.FindObjectOfType<OrbitalCamera>();
        if (Orbit != null)
        {
            Orbit.TouchControlsActivated = On;
            if (Orbit.TouchControls != null)
                Orbit.TouchControls.SetActive(On);
        }
        else if (TouchControls != null)
        {
            TouchControls.SetActive(On);
        }
    }
}
