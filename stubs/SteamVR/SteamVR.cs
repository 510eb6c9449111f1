// Stand-in for SteamVR 1.x SteamVR.cs: the runtime singleton. There is no headset here; a host says when one is present.
using UnityEngine;
using Valve.VR;

public class SteamVR : System.IDisposable
{
    static SteamVR s_Instance;
    static bool s_HmdPresent;
    static bool s_Enabled = true;

    public CVROverlay overlay { get; private set; }

    // Whether scripts may use VR at all; turning it off drops the instance.
    public static bool enabled
    {
        get { return s_Enabled; }
        set { s_Enabled = value; if (!value && s_Instance != null) { s_Instance.Dispose(); } }
    }

    // The instance exists while enabled and a headset is present (as OpenVR init would succeed), else null.
    public static SteamVR instance
    {
        get
        {
            if (!s_Enabled || !s_HmdPresent) return null;
            if (s_Instance == null) s_Instance = new SteamVR();
            return s_Instance;
        }
    }

    public static bool active { get { return s_Instance != null; } }
    public static bool initializing { get; private set; }
    public static bool calibrating { get; private set; }
    public static bool outOfRange { get; private set; }

    SteamVR() { overlay = new CVROverlay(); }

    public void Dispose() { if (s_Instance == this) s_Instance = null; }

    // ---- host feed ----
    // A headset is (not) connected.
    public static void HostSetHmdPresent(bool present) { s_HmdPresent = present; if (!present && s_Instance != null) s_Instance.Dispose(); }
    // Headset tracking lost (true) / regained (false).
    public static void HostSetOutOfRange(bool value) { outOfRange = value; }
    // Types text into the shown keyboard: appends it and sends VREvent_KeyboardCharInput with up to 8 UTF-8 bytes each.
    public static void HostKeyboardType(string text)
    {
        var vr = instance;
        if (vr == null || !vr.overlay.m_KeyboardShown) return;
        foreach (char c in text)
        {
            string s = c.ToString();
            if (vr.overlay.m_KeyboardText.Length >= vr.overlay.m_CharMax) break;
            vr.overlay.m_KeyboardText += s;
            byte[] b = System.Text.Encoding.UTF8.GetBytes(s);
            var ev = new VREvent_t();
            var k = new VREvent_Keyboard_t();
            k.uUserValue = vr.overlay.m_UserValue;
            if (b.Length > 0) k.cNewInput0 = b[0];
            if (b.Length > 1) k.cNewInput1 = b[1];
            if (b.Length > 2) k.cNewInput2 = b[2];
            if (b.Length > 3) k.cNewInput3 = b[3];
            ev.data.keyboard = k;
            SteamVR_Events.HostSend(EVREventType.VREvent_KeyboardCharInput, ev);
        }
    }
    // The user pressed Done: sends VREvent_KeyboardDone, then the keyboard closes (VREvent_KeyboardClosed).
    public static void HostKeyboardDone()
    {
        var vr = instance;
        if (vr == null || !vr.overlay.m_KeyboardShown) return;
        SteamVR_Events.HostSend(EVREventType.VREvent_KeyboardDone, new VREvent_t());
        HostKeyboardClose();
    }
    // The keyboard was closed without Done.
    public static void HostKeyboardClose()
    {
        var vr = instance;
        if (vr == null || !vr.overlay.m_KeyboardShown) return;
        vr.overlay.m_KeyboardShown = false;
        SteamVR_Events.HostSend(EVREventType.VREvent_KeyboardClosed, new VREvent_t());
    }
}
