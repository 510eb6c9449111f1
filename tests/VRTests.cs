// VR and AR: the player's VR rig fed through the `vr` command's host calls (SteamVR stand-in) on the
// built sample site: hand menu, touchpad travel, grab-move in edit mode, tracking regained; AR marker scans.
using System;
using System.Linq;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Xunit;

public class VRTests : SiteTest, IDisposable
{
    GameObject Base;

    // The built site with the headset on and the left (1) and right (2) controllers connected, as the player's commands do.
    void ReadySiteInVR(bool vr = true)
    {
        StartClient("ardi-admin");
        // Base is assigned inside the predicate, so it holds the found object once the wait
        // succeeds.
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5 && StartScriptFramed(), 30), "site not built");
        if (!vr) return;
        // The headset is enabled before either controller is connected.
        foreach (string c in new[] { "vr on", "vr connect 1 left", "vr connect 2 right" }) Program.Run(c);
        Settle(Program.Resolve("VR Camera Rig").transform);
    }

    // The devices are static stand-ins: leave no headset, controller or edit mode behind for the next test.
    void IDisposable.Dispose()
    {
        SteamVR.HostSetHmdPresent(false);
        SteamVR.HostSetOutOfRange(false);
        SteamVR_Controller.HostDisconnect(1);
        SteamVR_Controller.HostDisconnect(2);
        UnityEngine.XR.XRSettings.enabled = false;
        VRControls.VREditMode = false;
        VR.EnableVR(VR.VRMode.none, null);
        // The shared host state is reset first, and the base teardown runs last.
        base.Dispose();
    }

    // A camera transition (the menu's display mode, the START script) may still be carrying the rig: let it end.
    static void Settle(Transform rig)
    {
        Vector3 last;
        int n = 0;
        // Samples the rig every 10 frames until two samples match; the 300-pass cap (3000 frames)
        // ends the wait if the rig never settles, and the test then fails on its own asserts.
        do { last = rig.position; Program.Frames(10); } while (last != rig.position && ++n < 300);
    }

    static void Touchpad(int hand, string x, string y)
    {
        Program.Run($"vr axis {hand} Axis0 {x} {y}");
        Program.Run($"vr button {hand} Axis0 down");
        Program.Run($"vr button {hand} Axis0 up");
    }

    [Fact]
    public void TouchpadNavigatesTheHandMenuAndMovesTheRig()
    {
        ReadySiteInVR();
        // the right touchpad held forward: the rig travels along the hand's forward
        Transform rig = Program.Resolve("VR Camera Rig").transform;
        Vector3 start = rig.position;
        Program.Run("vr axis 2 Axis0 0 1");
        Program.Frames(30);
        Vector3 slow = rig.position - start;
        Assert.True(Vector3.Angle(slow, Program.Resolve("VR Camera Rig/SteamVRObjects/RightHand").transform.forward) < 1, "rig moved " + slow);
        // Axis and button are both released, so the menu presses below start from a centred,
        // unpressed touchpad.
        Program.Run("vr axis 2 Axis0 0 0");
        Program.Run("vr button 2 Axis0 up");

        VRUI menu = Program.Resolve("VR Camera Rig/SteamVRObjects/LeftHand/VRUI").GetComponent<VRUI>();
        GameObject span = Program.Resolve("DataCore/SpanEditor");
        bool shown = span.activeSelf;
        Assert.Equal("Display Mode", menu.GetActiveMenuItem());

        // down: the next item becomes active and its handler (TimeControlUI.ShowSpanEditor) runs
        Touchpad(1, "0", "-1");
        Assert.Equal("Time Control", menu.GetActiveMenuItem());
        Assert.NotEqual(shown, span.activeSelf);

        // right (OK): the item is invoked again and its panel opens; up is ignored while it is open
        VRUIPanel panel = Program.Resolve("VR Camera Rig/SteamVRObjects/LeftHand").GetComponent<VRUIPanel>();
        Touchpad(1, "1", "0");
        Assert.Equal(shown, span.activeSelf);
        Assert.True(panel.VRUICanvas.activeSelf);
        // the span editor closed with no span: the range type popup (TimeControlUI.PopupUI); panels fit the rig's canvas
        Assert.Equal("Select Range Type", Program.Resolve("DataCore/PopupMenu/Panel/Heading").GetComponent<UnityEngine.UI.Text>().text);
        // The log is read under its lock, as in the reload wait.
        lock (log) Assert.DoesNotContain(log, l => l.StartsWith("Problem with the TO transform"));
        Touchpad(1, "0", "1");
        Assert.Equal("Time Control", menu.GetActiveMenuItem());
        // left (back) closes it; up then navigates again
        Touchpad(1, "-1", "0");
        Assert.False(panel.VRUICanvas.activeSelf);
        Touchpad(1, "0", "1");
        Assert.Equal("Display Mode", menu.GetActiveMenuItem());

    }

    [Fact]
    public void GrabbableAssetFollowsTheHandInEditMode()
    {
        ReadySiteInVR();
        GameObject tank = Base.GetComponentsInChildren<Identity>().First(i => i.Name == "Tank A").gameObject;
        VRGrabbableAsset grab = tank.AddComponent<VRGrabbableAsset>();
        Transform rig = Program.Resolve("VR Camera Rig").transform;
        Hand hand = Program.Resolve("VR Camera Rig/SteamVRObjects/RightHand").GetComponent<Hand>();
        // The pose command takes rig-local coordinates, so the world target is converted through
        // the rig before it is sent.
        void Pose(Vector3 world) { Vector3 l = rig.InverseTransformPoint(world); Program.Run($"vr pose 2 {l.x} {l.y} {l.z}"); Program.Frames(5); }

        // the hand reaches the tank: hover highlights it
        Vector3 home = tank.transform.position;
        Pose(tank.GetComponentInChildren<Collider>().bounds.center);
        Assert.True(hand.hoveringInteractable != null, "hand at " + hand.transform.position + " tank " + tank.GetComponentInChildren<Collider>().bounds + " scale " + hand.transform.lossyScale + " ctl " + (hand.controller != null));
        Assert.Equal(tank, hand.hoveringInteractable.gameObject);
        Assert.NotNull(tank.GetComponent<InteractionBeacon>());

        // outside edit mode the trigger does not grab
        Program.Run("vr axis 2 Axis1 1 0");
        Assert.False(grab.Held);
        Program.Run("vr axis 2 Axis1 0 0");

        // in edit mode the trigger grabs: the tank follows the hand until the trigger is released
        VRControls.VREditMode = true;
        Program.Run("vr axis 2 Axis1 1 0");
        Assert.True(grab.Held);
        Vector3 to = hand.transform.position + new Vector3(0.1f, 0, 0.05f);
        Pose(to);
        // Within a millimetre of the hand, not at a fixed offset from where it was grabbed.
        Assert.True(Vector3.Distance(tank.transform.position, hand.transform.position) < 1e-3f, "tank at " + tank.transform.position);
        Assert.NotEqual(home, tank.transform.position);
        Program.Run("vr axis 2 Axis1 0 0");
        Assert.False(grab.Held);
        Vector3 dropped = tank.transform.position;
        // With the trigger released, moving the hand must leave the tank where it was dropped.
        Pose(to + Vector3.up * 0.3f);
        Assert.Equal(dropped, tank.transform.position);
    }

    [Fact]
    public void RegainedTrackingFitsTheSiteIntoThePlayArea()
    {
        // the headset on while the site loads (after the program's reload around its server), out of range at first
        StartClient("ardi-admin");
        // Waits for the reload first, so the headset comes on in the reloaded program rather than
        // the one being replaced.
        Assert.True(RunUntil(() => { lock (log) return log.Contains("Reloading!"); }, 20), "no reload");
        // Set out of range before `vr on`, so tracking is lost from the start and the builder sees
        // no headset pose.
        SteamVR.HostSetOutOfRange(true);
        foreach (string c in new[] { "vr on", "vr area 4 3" }) Program.Run(c);
        Transform root = Program.Resolve("VR Camera Rig").transform;
        VRRestoreLost lost = root.GetComponent<VRRestoreLost>();
        // SteamVR's Player prefab: the camera two levels below the rig root that VRRestoreLost scales and moves
        Assert.Same(root, VR.Cam.transform.parent.parent);
        // the builder, done in VR mode, starts VRRestoreLost; out of range the world is left alone
        Assert.True(RunUntil(() => lost.enabled, 20), "not started by the builder");
        // Five frames give VRRestoreLost the chance to act; the scale must still be one.
        Program.Frames(5);
        Assert.Equal(Vector3.one, root.localScale);

        // tracking regained: scaled so the site's bounds fit the play area's diagonal (5 m), centred over it, once
        SteamVR.HostSetOutOfRange(false);
        Program.Frames(2);
        Assert.False(lost.enabled);
        Bounds site = scriptperspective.GetAssetBounds();
        // The 4 × 3 m play area has a 5 m diagonal; the smaller of the site and environment
        // diagonals is divided by it, so a 20 m site diagonal gives a scale of 4.
        float scale = Mathf.Min(site.size.magnitude, lost.Builder.GetEnvironmentObjectBounds().size.magnitude) / 5f;
        // Compared to 3 decimal places.
        Assert.Equal(scale, root.localScale.x, 3);
        Assert.Equal(root.localScale, root.GetComponent<VROriginPoint>().OriginScale);
        Assert.Equal(root.position, root.GetComponent<VROriginPoint>().OriginPosition);
    }

    [Fact]
    public void FakeScanOfAMarkedAssetFillsItsDetailAndRecentScans()
    {
        ReadySiteInVR(false);   // AR: the desktop camera, which holds RecentScans
        Identity tank = Base.GetComponentsInChildren<Identity>().First(i => i.Name == "Tank A");
        GameObject marker = new GameObject("Marker");
        marker.transform.SetParent(tank.transform, false);
        marker.AddComponent<FieldARMarker>().LabelID = 42;
        // One frame lets the new marker component start before the scan.
        Program.Frames(1);

        UnifiedMarkerTracking.FakeScan(tank.ARDIID, null);
        MarkerDetail detail = null;
        Assert.True(RunUntil(() => (detail = marker.GetComponent<MarkerDetail>()) != null, 5), "no marker detail");
        Assert.Equal(42, detail.MarkerID);
        Assert.Equal(tank.ARDIID, detail.AssetID);
        Assert.Same(tank.gameObject, detail.Info.Target);
        Assert.Equal("Tank A", detail.XmlProperties.GetElementsByTagName("name")[0].InnerText);
        Assert.Equal(tank.ARDIID, UnifiedMarkerTracking.UMT.CurrentlyTracking);

        // an asset with no marker: tracked and listed by its server name, no detail anywhere
        Identity pump = Base.GetComponentsInChildren<Identity>().First(i => i.Name == "Pump P-1");
        UnifiedMarkerTracking.FakeScan(pump.ARDIID, null);
        Assert.True(RunUntil(() => UnifiedMarkerTracking.UMT.CurrentlyTracking == pump.ARDIID, 5));
        // Only the tank's detail exists; scanning the pump adds none.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<MarkerDetail>());
        // tracking ends on Escape
        Program.Run("key Escape");
        // Zero means nothing is being tracked.
        Assert.Equal(0, UnifiedMarkerTracking.UMT.CurrentlyTracking);
    }
}
