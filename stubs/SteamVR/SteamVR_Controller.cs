// Stand-in for SteamVR 1.x SteamVR_Controller.cs: per-device button/axis/pose state, latched once a frame.
// The host feeds the devices (HostConnect, HostSetButton, HostSetTouch, HostSetAxis, HostSetPose).
using UnityEngine;
using Valve.VR;

public class SteamVR_Controller
{
    public class ButtonMask
    {
        public const ulong System = (1ul << (int)EVRButtonId.k_EButton_System);
        public const ulong ApplicationMenu = (1ul << (int)EVRButtonId.k_EButton_ApplicationMenu);
        public const ulong Grip = (1ul << (int)EVRButtonId.k_EButton_Grip);
        public const ulong Axis0 = (1ul << (int)EVRButtonId.k_EButton_Axis0);
        public const ulong Axis1 = (1ul << (int)EVRButtonId.k_EButton_Axis1);
        public const ulong Axis2 = (1ul << (int)EVRButtonId.k_EButton_Axis2);
        public const ulong Axis3 = (1ul << (int)EVRButtonId.k_EButton_Axis3);
        public const ulong Axis4 = (1ul << (int)EVRButtonId.k_EButton_Axis4);
        public const ulong Touchpad = (1ul << (int)EVRButtonId.k_EButton_SteamVR_Touchpad);
        public const ulong Trigger = (1ul << (int)EVRButtonId.k_EButton_SteamVR_Trigger);
    }

    // What the host has fed for one tracked device.
    class HostDevice
    {
        public bool connected;
        public ETrackedControllerRole role;
        public VRControllerState_t state;
        public bool poseValid;
        public Vector3 position, velocity, angularVelocity;
        public Quaternion rotation = Quaternion.identity;
    }

    /// <summary>
    /// Only 16 device slots exist here, where OpenVR allows 64, so an index of 16 or more makes
    /// Input and the host feed throw IndexOutOfRangeException.
    /// </summary>
    public const int MaxTrackedDevices = 16;
    static readonly HostDevice[] s_Host = new HostDevice[MaxTrackedDevices];
    static Device[] devices;

    static HostDevice Host(uint index)
    {
        if (s_Host[index] == null) s_Host[index] = new HostDevice();
        return s_Host[index];
    }

    public class Device
    {
        public Device(uint i) { index = i; }
        public uint index { get; private set; }

        public bool valid { get; private set; }
        public bool connected { get { Update(); return m_Connected; } }
        public bool hasTracking { get { Update(); return m_PoseValid; } }
        public bool outOfRange { get { Update(); return m_Connected && !m_PoseValid; } }
        public Vector3 position { get { Update(); return m_Position; } }
        public Quaternion rotation { get { Update(); return m_Rotation; } }
        public Vector3 velocity { get { Update(); return m_Velocity; } }
        public Vector3 angularVelocity { get { Update(); return m_AngularVelocity; } }

        public VRControllerState_t GetState() { Update(); return state; }
        public VRControllerState_t GetPrevState() { Update(); return prevState; }

        VRControllerState_t state, prevState;
        bool m_Connected, m_PoseValid;
        Vector3 m_Position, m_Velocity, m_AngularVelocity;
        Quaternion m_Rotation = Quaternion.identity;
        int prevFrameCount = -1;

        // Latches the host state once per frame, keeping last frame's for the Down/Up edges.
        public void Update()
        {
            if (Time.frameCount != prevFrameCount)
            {
                prevFrameCount = Time.frameCount;
                prevState = state;
                HostDevice h = s_Host[index];
                valid = h != null && h.connected;
                m_Connected = valid;
                state = valid ? h.state : new VRControllerState_t();
                m_PoseValid = valid && h.poseValid;
                if (valid) { m_Position = h.position; m_Rotation = h.rotation; m_Velocity = h.velocity; m_AngularVelocity = h.angularVelocity; }
                UpdateHairTrigger();
            }
        }

        public bool GetPress(ulong buttonMask) { Update(); return (state.ulButtonPressed & buttonMask) != 0; }
        public bool GetPressDown(ulong buttonMask) { Update(); return (state.ulButtonPressed & buttonMask) != 0 && (prevState.ulButtonPressed & buttonMask) == 0; }
        public bool GetPressUp(ulong buttonMask) { Update(); return (state.ulButtonPressed & buttonMask) == 0 && (prevState.ulButtonPressed & buttonMask) != 0; }

        public bool GetPress(EVRButtonId buttonId) { return GetPress(1ul << (int)buttonId); }
        public bool GetPressDown(EVRButtonId buttonId) { return GetPressDown(1ul << (int)buttonId); }
        public bool GetPressUp(EVRButtonId buttonId) { return GetPressUp(1ul << (int)buttonId); }

        public bool GetTouch(ulong buttonMask) { Update(); return (state.ulButtonTouched & buttonMask) != 0; }
        public bool GetTouchDown(ulong buttonMask) { Update(); return (state.ulButtonTouched & buttonMask) != 0 && (prevState.ulButtonTouched & buttonMask) == 0; }
        public bool GetTouchUp(ulong buttonMask) { Update(); return (state.ulButtonTouched & buttonMask) == 0 && (prevState.ulButtonTouched & buttonMask) != 0; }

        public bool GetTouch(EVRButtonId buttonId) { return GetTouch(1ul << (int)buttonId); }
        public bool GetTouchDown(EVRButtonId buttonId) { return GetTouchDown(1ul << (int)buttonId); }
        public bool GetTouchUp(EVRButtonId buttonId) { return GetTouchUp(1ul << (int)buttonId); }

        public Vector2 GetAxis(EVRButtonId buttonId = EVRButtonId.k_EButton_SteamVR_Touchpad)
        {
            Update();
            VRControllerAxis_t a;
            switch ((int)buttonId - (int)EVRButtonId.k_EButton_Axis0)
            {
                case 0: a = state.rAxis0; break;
                case 1: a = state.rAxis1; break;
                case 2: a = state.rAxis2; break;
                case 3: a = state.rAxis3; break;
                case 4: a = state.rAxis4; break;
                default: return Vector2.zero;
            }
            return new Vector2(a.x, a.y);
        }

        // No haptics here; the pulse is dropped.
        public void TriggerHapticPulse(ushort durationMicroSec = 500, EVRButtonId buttonId = EVRButtonId.k_EButton_SteamVR_Touchpad) { }

        // Hair trigger: the trigger counts as pressed once it moves hairTriggerDelta past its last extreme.
        public float hairTriggerDelta = 0.1f;
        float hairTriggerLimit;
        bool hairTriggerState, hairTriggerPrevState;
        void UpdateHairTrigger()
        {
            hairTriggerPrevState = hairTriggerState;
            float value = state.rAxis1.x;
            if (hairTriggerState)
            {
                if (value < hairTriggerLimit - hairTriggerDelta || value <= 0.0f)
                    hairTriggerState = false;
            }
            else
            {
                if (value > hairTriggerLimit + hairTriggerDelta || value >= 1.0f)
                    hairTriggerState = true;
            }
            hairTriggerLimit = hairTriggerState ? Mathf.Max(hairTriggerLimit, value) : Mathf.Min(hairTriggerLimit, value);
        }
        public bool GetHairTrigger() { Update(); return hairTriggerState; }
        public bool GetHairTriggerDown() { Update(); return hairTriggerState && !hairTriggerPrevState; }
        public bool GetHairTriggerUp() { Update(); return !hairTriggerState && hairTriggerPrevState; }
    }

    public static Device Input(int deviceIndex)
    {
        if (devices == null)
        {
            devices = new Device[MaxTrackedDevices];
            for (uint i = 0; i < devices.Length; i++)
                devices[i] = new Device(i);
        }
        return devices[deviceIndex];
    }

    public static void Update()
    {
        for (int i = 0; i < MaxTrackedDevices; i++)
            Input(i).Update();
    }

    public enum DeviceRelation { First, Leftmost, Rightmost, FarthestLeft, FarthestRight }

    // Index of a connected controller (device 0 is the headset): by role for Leftmost/Rightmost, else
    // by position across the headset's view; -1 if none.
    public static int GetDeviceIndex(DeviceRelation relation, int relativeTo = 0)
    {
        ETrackedControllerRole want = relation == DeviceRelation.Leftmost || relation == DeviceRelation.FarthestLeft ? ETrackedControllerRole.LeftHand
            : relation == DeviceRelation.Rightmost || relation == DeviceRelation.FarthestRight ? ETrackedControllerRole.RightHand : ETrackedControllerRole.Invalid;
        int result = -1;
        float best = float.MaxValue;
        HostDevice rel = s_Host[relativeTo];
        Quaternion invRot = rel != null ? Quaternion.Inverse(rel.rotation) : Quaternion.identity;
        Vector3 relPos = rel != null ? rel.position : Vector3.zero;
        for (int i = 1; i < MaxTrackedDevices; i++)
        {
            HostDevice h = s_Host[i];
            if (i == relativeTo || h == null || !h.connected) continue;
            if (relation == DeviceRelation.First) return i;
            if (want != ETrackedControllerRole.Invalid && h.role == want) return i;
            float x = (invRot * (h.position - relPos)).x;
            float score = want == ETrackedControllerRole.LeftHand ? x : -x;
            if (score < best) { best = score; result = i; }
        }
        return result;
    }

    // ---- host feed ----
    public static void HostConnect(uint index, ETrackedControllerRole role) { var h = Host(index); h.connected = true; h.role = role; }
    public static void HostDisconnect(uint index) { s_Host[index] = null; }
    public static void HostSetButton(uint index, EVRButtonId button, bool pressed)
    {
        var h = Host(index); ulong m = 1ul << (int)button;
        h.state.ulButtonPressed = pressed ? (h.state.ulButtonPressed | m) : (h.state.ulButtonPressed & ~m);
        if (pressed) h.state.ulButtonTouched |= m;
        h.state.unPacketNum++;
    }
    public static void HostSetTouch(uint index, EVRButtonId button, bool touched)
    {
        var h = Host(index); ulong m = 1ul << (int)button;
        h.state.ulButtonTouched = touched ? (h.state.ulButtonTouched | m) : (h.state.ulButtonTouched & ~m);
        h.state.unPacketNum++;
    }
    // axis: k_EButton_Axis0 (touchpad x,y) .. Axis4; the trigger is Axis1 (value in x).
    public static void HostSetAxis(uint index, EVRButtonId axis, Vector2 value)
    {
        var h = Host(index); var a = new VRControllerAxis_t { x = value.x, y = value.y };
        switch ((int)axis - (int)EVRButtonId.k_EButton_Axis0)
        {
            case 0: h.state.rAxis0 = a; break;
            case 1: h.state.rAxis1 = a; break;
            case 2: h.state.rAxis2 = a; break;
            case 3: h.state.rAxis3 = a; break;
            case 4: h.state.rAxis4 = a; break;
        }
        h.state.unPacketNum++;
    }
    // Pose in tracking space (metres); valid=false means tracking lost.
    public static void HostSetPose(uint index, Vector3 position, Quaternion rotation, bool valid = true)
    {
        var h = Host(index);
        float dt = Time.deltaTime;
        // The stub derives velocity from the position change over Time.deltaTime: 0.1 m moved in
        // 0.02 s gives 5 m/s. Angular velocity is never fed, so it stays zero. SteamVR instead
        // reads both from the tracked pose.
        if (h.poseValid && valid && dt > 0f) h.velocity = (position - h.position) / dt;
        h.position = position; h.rotation = rotation; h.poseValid = valid;
    }
}
