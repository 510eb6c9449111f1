// Stand-in for SteamVR 1.x SteamVR_Events.cs: per-type OpenVR system events scripts listen to.
using System.Collections.Generic;
using UnityEngine.Events;
using Valve.VR;

public static class SteamVR_Events
{
    public class Event<T> : UnityEvent<T>
    {
        public void Listen(UnityAction<T> action) { AddListener(action); }
        public void Remove(UnityAction<T> action) { RemoveListener(action); }
        public void Send(T arg0) { Invoke(arg0); }
    }

    static readonly Dictionary<EVREventType, Event<VREvent_t>> systemEvents = new Dictionary<EVREventType, Event<VREvent_t>>();

    public static Event<VREvent_t> System(EVREventType eventType)
    {
        Event<VREvent_t> e;
        if (!systemEvents.TryGetValue(eventType, out e))
        {
            e = new Event<VREvent_t>();
            systemEvents.Add(eventType, e);
        }
        return e;
    }

    // ---- host feed ----
    // Delivers an OpenVR event (its eventType is set from the argument) to the listeners of that type.
    public static void HostSend(EVREventType eventType, VREvent_t ev)
    {
        ev.eventType = (uint)eventType;
        System(eventType).Send(ev);
    }
}
