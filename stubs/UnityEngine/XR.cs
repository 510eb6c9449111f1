// Stand-in for UnityEngine.XR (XRSettings, XRDevice, InputTracking, XRNode): no headset is present; settings are kept.
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public enum XRNode { LeftEye = 0, RightEye = 1, CenterEye = 2, Head = 3, LeftHand = 4, RightHand = 5, GameController = 6, TrackingReference = 7, HardwareTracker = 8 }
    public enum TrackingSpaceType { Stationary = 0, RoomScale = 1 }
    public enum UserPresenceState { Unsupported = -1, NotPresent = 0, Present = 1, Unknown = 2 }

    public static class XRSettings
    {
        static string s_Device = "";
        public static bool enabled;
        public static bool showDeviceView = true;
        public static float eyeTextureResolutionScale = 1f, renderViewportScale = 1f;
        public static string[] supportedDevices = new string[] { "None" };
        public static string loadedDeviceName { get { return s_Device; } }
        public static bool isDeviceActive { get { return enabled && XRDevice.isPresent; } }
        /// <summary>
        /// These sizes are a fixed 1280 by 720 whenever enabled is set, even though no device is
        /// ever present, while Unity reports the active device's eye texture sizes.
        /// </summary>
        public static int eyeTextureWidth { get { return enabled ? 1280 : 0; } }
        public static int eyeTextureHeight { get { return enabled ? 720 : 0; } }
        // Only "None" (or empty) loads: no VR runtime exists here.
        public static void LoadDeviceByName(string deviceName) { s_Device = deviceName == "None" ? "" : s_Device; }
        public static void LoadDeviceByName(string[] prioritizedDeviceNameList) { foreach (string d in prioritizedDeviceNameList) LoadDeviceByName(d); }
    }

    public static class XRDevice
    {
        public static bool isPresent { get { return false; } }
        public static string model { get { return ""; } }
        public static float refreshRate { get { return 0f; } }
        public static UserPresenceState userPresence { get { return UserPresenceState.Unsupported; } }
        static TrackingSpaceType s_Space;
        public static TrackingSpaceType GetTrackingSpaceType() { return s_Space; }
        public static bool SetTrackingSpaceType(TrackingSpaceType t) { s_Space = t; return true; }
    }

    public static class InputTracking
    {
        public static bool disablePositionalTracking;
        public static Vector3 GetLocalPosition(XRNode node) { return Vector3.zero; }
        public static Quaternion GetLocalRotation(XRNode node) { return Quaternion.identity; }
        public static void Recenter() { }
    }
}
