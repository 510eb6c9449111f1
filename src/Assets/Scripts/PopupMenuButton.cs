/*
 * Passes each press, with this button's ID and code, to its PopupListMenu.
 */
using UnityEngine;

public class PopupMenuButton : MonoBehaviour {

    public int ID = 0;
    public string Code = "";
    public PopupListMenu Menu = null;
    public void ButtonPressed() {
        Menu.ButtonPressed(ID, Code);
        // In VR, the cancel code also returns the UI panel one step.
        if (Code == "!CANCEL!")
        {
            if (VRCameraState.VREnabled)
                VRUIPanel.Back();
        }
    }

}
