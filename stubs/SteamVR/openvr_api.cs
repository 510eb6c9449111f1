// Stand-in for SteamVR 1.x openvr_api.cs (Valve.VR): the OpenVR enums and structs the scripts use, plus the overlay keyboard.
using System.Text;

namespace Valve.VR
{
    public enum EVRButtonId
    {
        k_EButton_System = 0,
        k_EButton_ApplicationMenu = 1,
        k_EButton_Grip = 2,
        k_EButton_DPad_Left = 3,
        k_EButton_DPad_Up = 4,
        k_EButton_DPad_Right = 5,
        k_EButton_DPad_Down = 6,
        k_EButton_A = 7,
        k_EButton_ProximitySensor = 31,
        k_EButton_Axis0 = 32,
        k_EButton_Axis1 = 33,
        k_EButton_Axis2 = 34,
        k_EButton_Axis3 = 35,
        k_EButton_Axis4 = 36,
        k_EButton_SteamVR_Touchpad = 32,
        k_EButton_SteamVR_Trigger = 33,
        k_EButton_Dashboard_Back = 2,
        k_EButton_Max = 64,
    }

    public enum EVREventType
    {
        VREvent_None = 0,
        VREvent_TrackedDeviceActivated = 100,
        VREvent_TrackedDeviceDeactivated = 101,
        VREvent_ButtonPress = 200,
        VREvent_ButtonUnpress = 201,
        VREvent_ButtonTouch = 202,
        VREvent_ButtonUntouch = 203,
        VREvent_Quit = 700,
        VREvent_KeyboardClosed = 1200,
        VREvent_KeyboardCharInput = 1201,
        VREvent_KeyboardDone = 1202,
    }

    public enum ETrackedControllerRole { Invalid = 0, LeftHand = 1, RightHand = 2 }

    public enum EVROverlayError { None = 0, UnknownOverlay = 10, InvalidHandle = 11, KeyboardAlreadyInUse = 26, NoNeighbor = 27 }

    public struct HmdVector3_t { public float v0; public float v1; public float v2; }
    public struct HmdQuad_t { public HmdVector3_t vCorners0; public HmdVector3_t vCorners1; public HmdVector3_t vCorners2; public HmdVector3_t vCorners3; }

    public struct VRControllerAxis_t { public float x; public float y; }
    public struct VRControllerState_t
    {
        public uint unPacketNum;
        public ulong ulButtonPressed;
        public ulong ulButtonTouched;
        public VRControllerAxis_t rAxis0, rAxis1, rAxis2, rAxis3, rAxis4;
    }

    // Keyboard event payload: up to 8 UTF-8 bytes of new input.
    public struct VREvent_Keyboard_t
    {
        public byte cNewInput0, cNewInput1, cNewInput2, cNewInput3, cNewInput4, cNewInput5, cNewInput6, cNewInput7;
        public ulong uUserValue;
    }
    public struct VREvent_Controller_t { public uint button; }
    /// <summary>
    /// These fields are separate here, not overlaid as in OpenVR's explicit-layout union, so
    /// writing one member leaves the other unchanged.
    /// </summary>
    public struct VREvent_Data_t
    {
        public VREvent_Controller_t controller;
        public VREvent_Keyboard_t keyboard;
    }
    public struct VREvent_t
    {
        public uint eventType;
        public uint trackedDeviceIndex;
        public float eventAgeSeconds;
        public VREvent_Data_t data;
    }

    // The overlay interface: only the system keyboard. The host types into it (SteamVR.HostKeyboardType...).
    public class CVROverlay
    {
        internal string m_KeyboardText = string.Empty;
        internal bool m_KeyboardShown;
        internal uint m_CharMax = 256;
        internal ulong m_UserValue;

        /// <summary>
        /// The input and line modes are plain ints here rather than OpenVR's enums, and they are
        /// ignored, as is minimal mode.
        /// </summary>
        public EVROverlayError ShowKeyboard(int eInputMode, int eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText, bool bUseMinimalMode, ulong uUserValue)
        {
            if (m_KeyboardShown) return EVROverlayError.KeyboardAlreadyInUse;
            m_KeyboardShown = true;
            m_CharMax = unCharMax;
            m_UserValue = uUserValue;
            m_KeyboardText = pchExistingText ?? string.Empty;
            // The stub logs each showing, which OpenVR does not do.
            UnityEngine.Debug.Log("SteamVR: keyboard shown (" + pchDescription + ")");
            return EVROverlayError.None;
        }

        // Copies the keyboard's whole text into the builder; returns its length.
        public uint GetKeyboardText(StringBuilder pchText, uint cchText)
        {
            string t = m_KeyboardText;
            if (cchText > 0 && t.Length > cchText - 1) t = t.Substring(0, (int)cchText - 1);
            pchText.Length = 0;
            pchText.Append(t);
            return (uint)t.Length;
        }

        public void HideKeyboard() { m_KeyboardShown = false; }
    }
}
