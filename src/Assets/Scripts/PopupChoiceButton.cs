/*
 * Relays a press, with this button's ID and code, to its PopupChoice menu.
 */
using UnityEngine;

public class PopupChoiceButton : MonoBehaviour {

    public int ID = 0;
    public string Code = "";
    public PopupChoice Menu = null;
    public void ButtonPressed() {
        Menu.ButtonPressed(ID, Code);
        // After the menu handles it, cancel also steps the VR panel back.
        if (Code == "!CANCEL!")
        {
            if (VRCameraState.VREnabled)
                VRUIPanel.Back();
        }
    }

}
