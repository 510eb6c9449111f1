// Camera control on the built sample site (issue 12): the orbital camera flown by keys, a scripted move that
// locks it, sub-cameras added and removed by script steps, and a local image feed shown in a sub-camera window. The walk controller and the walk scene's side menu.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CameraTests : SiteTest
{
    static void Frames(int n) { for (int i = 0; i < n; i++) EngineHost.Step(1 / 30f); }

    GameObject Site()
    {
        StartClient("ardi-admin");
        GameObject Base = null;
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5 && Logged("Script Content:")
            && UnityEngine.Object.FindObjectOfType<ScriptSystem2>() == null, 20), "site not built");   // and the START script framed the camera
        Frames(2);
        return Base;
    }

    bool Logged(string text) { lock (log) return log.Any(l => l.Contains(text)); }

    static ScriptSystem2 RunScript(string steps)
    {
        ScriptSystem2 S = ScriptSystem2.Run(DataCore.GetCore(), "<script>" + steps + "</script>");
        Assert.True(RunUntil(() => S == null || !S.Playing, 5), "script did not finish");
        return S;
    }

    [Fact]
    public void KeysFlyTheOrbitalCameraUntilAScriptedMoveLocksIt()
    {
        Transform tank = Site().transform.Find("Tank A");
        Transform pivot = GameObject.Find("Camera Pivot").transform, cam = Camera.main.transform;
        OrbitalCamera orbit = pivot.GetComponent<OrbitalCamera>();

        // W flies forward along the view, the left arrow to the left
        Vector3 start = cam.position, forward = cam.forward, right = cam.right;
        InputHost.KeyDown(KeyCode.W);
        Frames(10);
        InputHost.KeyUp(KeyCode.W);
        Frames(1);
        Vector3 moved = cam.position - start;
        Assert.True(Vector3.Dot(moved, forward) > 0.5f, "W moved " + moved);
        Assert.True(Vector3.Cross(moved, forward).magnitude < 0.01f, "W moved off the view line " + moved);
        start = cam.position;
        InputHost.KeyDown(KeyCode.LeftArrow);
        Frames(10);
        InputHost.KeyUp(KeyCode.LeftArrow);
        Frames(1);
        Assert.True(Vector3.Dot(cam.position - start, right) < -0.5f, "left arrow moved " + (cam.position - start));

        // MoveTo takes the pivot to the tank (across the ground): the controller is off, held keys do nothing
        MoveTo move = pivot.gameObject.AddComponent<MoveTo>();
        move.Target = tank;
        InputHost.KeyDown(KeyCode.S);
        float last = float.MaxValue;
        Assert.True(RunUntil(() =>
        {
            if (!move.enabled) return true;
            Assert.True(ControlSystem.isLocked);
            Assert.False(orbit.enabled);
            Vector3 d = pivot.position - tank.position; d.y = 0;
            Assert.True(d.magnitude <= last, "the move went back");
            last = d.magnitude;
            return false;
        }, 10), "the move did not end");
        Assert.True(last < 0.5f, "stopped " + last + " from the tank");
        Assert.Equal(tank.rotation.eulerAngles, pivot.rotation.eulerAngles);

        // unlocked on arrival: the held S flies back again
        Vector3 arrived = pivot.position;
        Frames(5);
        InputHost.KeyUp(KeyCode.S);
        Frames(1);
        Assert.False(ControlSystem.isLocked);
        Assert.True(orbit.enabled);
        Assert.True(Vector3.Dot(pivot.position - arrived, cam.forward) < -0.1f, "S did not fly back after the move");
    }

    [Fact]
    public void MouseOrbitsPansAndZoomsTheOrbitalCamera()
    {
        Site();
        Transform pivot = GameObject.Find("Camera Pivot").transform, cam = Camera.main.transform;
        void Drag(int button, float dx, float dy)
        {
            InputHost.SetMousePosition(Screen.width / 2f, Screen.height / 2f);
            Frames(1);
            InputHost.MouseDown(button);
            Frames(1);
            for (int i = 1; i <= 5; i++) { InputHost.SetMousePosition(Screen.width / 2f + dx * i, Screen.height / 2f + dy * i); Frames(1); }
            InputHost.MouseUp(button);
            Frames(2);
        }

        // left drag to the right orbits: the pivot turns about the vertical, the camera keeps its distance from it
        Vector3 at = pivot.position;
        float yaw = pivot.eulerAngles.y, distance = Vector3.Distance(cam.position, pivot.position);
        Drag(0, 20, 0);
        Assert.True(Mathf.DeltaAngle(yaw, pivot.eulerAngles.y) > 5, "orbit turned " + Mathf.DeltaAngle(yaw, pivot.eulerAngles.y));
        Assert.Equal(at, pivot.position);
        Assert.Equal(distance, Vector3.Distance(cam.position, pivot.position), 3);

        // right drag to the right pans: the view slides to the left (the ground is dragged with the mouse)
        at = pivot.position;
        Vector3 right = cam.right;
        Drag(1, 20, 0);
        Assert.True(Vector3.Dot(pivot.position - at, right) < -0.1f, "pan moved " + (pivot.position - at));

        // the wheel zooms: the camera comes closer to the pivot along its view
        Vector3 local = cam.localPosition;
        InputHost.Scroll(1);
        Frames(2);
        Assert.True(cam.localPosition.magnitude < local.magnitude - 0.1f, "zoom " + local + " -> " + cam.localPosition);
        Assert.True(Vector3.Cross(cam.localPosition - local, local).magnitude < 0.01f, "zoomed off the view line");
    }

    [Fact]
    public void ScriptStepsAddAndRemoveSubCameras()
    {
        Transform tank = Site().transform.Find("Tank A");
        RoamingCameras roaming = DataCore.GetCore().GetComponent<RoamingCameras>();
        int alarms = DataCore.GetCore().GetComponent<AlarmManager>().CurrentAlarms.Count;

        RunScript("<addsubcamera name=\"Overview\" position=\"0,10,-10\" rotation=\"30,0,0\"/>"
            + "<addsubcamera name=\"Follow\" attachto=\"Tank A\"/>");
        Assert.Equal(new[] { "Overview", "Follow" }, roaming.cameras.Select(c => c.Cam.name).ToArray());
        GameObject overview = roaming.cameras[0].Cam, follow = roaming.cameras[1].Cam;
        Assert.Equal(new Vector3(0, 10, -10), overview.transform.position);
        Assert.Same(tank, follow.transform.parent);   // follows the tank
        Assert.Equal("Following: Tank A", roaming.cameras[1].SortCanvas.GetComponent<SortButtons>().FollowText.text);
        // stacked down the right edge of the screen, over the main view
        Rect r0 = overview.GetComponent<Camera>().rect, r1 = follow.GetComponent<Camera>().rect;
        Assert.Equal(1f, r0.xMax, 3);
        Assert.Equal(r0.yMin, r1.yMax, 3);
        Assert.True(follow.GetComponent<Camera>().depth > Camera.main.depth);
        Assert.Equal(alarms, DataCore.GetCore().GetComponent<AlarmManager>().CurrentAlarms.Count);   // no "unable to locate"

        RunScript("<removesubcamera name=\"Overview\"/>");
        Frames(1);
        Assert.True(overview == null);
        Assert.Equal(new[] { "Follow" }, roaming.cameras.Select(c => c.Cam.name).ToArray());
        Assert.Equal(r0, follow.GetComponent<Camera>().rect);   // moved up into the first place
        Assert.Equal(0, roaming.cameras[0].SortCanvas.GetComponent<SortButtons>().Index);

        RunScript("<removesubcamera name=\"Nothing\"/><removesubcamera name=\"last\"/>");   // unknown names are left alone
        Assert.Empty(roaming.cameras);
    }

    [Fact]
    public void LocalFeedShowsTheFolderImagesInASubCameraWindow()
    {
        // the site offers a video feed service: the local test feed on its folder feed/, frame1.jpg 2x2, frame2.jpg 16x16, 2 a second
        Site();
        CameraSystem cams = DataCore.GetCore().GetComponent<CameraSystem>();
        Assert.True(cams.enabled, string.Join("\n", log.Where(l => l.Contains("Video"))));
        Assert.Equal(new[] { "Couldn't Help It" }, cams.Cameras.ToArray());

        RunScript("<addsubcamera type=\"Feed\" feedname=\"Couldn't Help It\" name=\"Yard\"/>");
        RoamingCameras roaming = DataCore.GetCore().GetComponent<RoamingCameras>();
        Assert.Single(roaming.cameras);
        Assert.Equal(RoamingCameras.CameraType.SecurityCam, roaming.cameras[0].CamType);
        RawImage image = roaming.cameras[0].Cam.GetComponent<RawImage>();
        Assert.Equal("Yard", image.name);

        // the frames come in turn
        var sizes = new List<int>();
        RunUntil(() => { int w = image.texture.width; if (sizes.Count == 0 || sizes[sizes.Count - 1] != w) sizes.Add(w); return sizes.Count >= 3; }, 5);
        Assert.Equal(new[] { 16, 2, 16 }, sizes.Take(3).ToArray());
        Assert.True(image.GetComponent<CameraSystemTexture>().Playing);

        // removing the window stops the feed
        RunScript("<removesubcamera name=\"Yard\"/>");
        Frames(1);
        Assert.Empty(roaming.cameras);
    }

    [Fact]
    public void WalkControllerOnTheCameraTakesOverWalksTurnsAndHoldsStillWhenLockedOrTabbedOff()
    {
        Site();
        Transform cam = Camera.main.transform;
        OrbitalCamera orbit = GameObject.Find("Camera Pivot").GetComponent<OrbitalCamera>();
        cam.gameObject.AddComponent<CharacterMotor>();   // as the walk rig holds it (with its CharacterController)
        CameraAndMovement walk = cam.gameObject.AddComponent<CameraAndMovement>();
        Frames(2);
        Assert.Same(walk, ControlSystem.GetActiveControlMethod());
        Assert.False(orbit.enabled);
        InputHost.TapKey(KeyCode.LeftControl);   // flight: no gravity
        Frames(2);
        Assert.True(walk.FlightMode);

        Vector3 Walked(KeyCode k) { Vector3 at = cam.position; InputHost.KeyDown(k); Frames(10); InputHost.KeyUp(k); Frames(10); return cam.position - at; }
        Vector3 forward = cam.forward; forward.y = 0;
        Assert.True(Vector3.Dot(Walked(KeyCode.W), forward.normalized) > 0.5f, "W did not walk forward");
        Assert.True(Vector3.Dot(Walked(KeyCode.LeftArrow), cam.right) < -0.5f, "left arrow did not walk left");

        // the mouse moved to the right turns to the right
        InputHost.SetMousePosition(100, 100); Frames(1);
        float yaw = cam.localEulerAngles.y;
        InputHost.SetMousePosition(150, 100); Frames(1);
        Assert.True(Mathf.DeltaAngle(yaw, cam.localEulerAngles.y) > 5, "turned " + Mathf.DeltaAngle(yaw, cam.localEulerAngles.y));

        // a lock, and Tab, hold it still; unlocked and tabbed back it walks again
        ControlSystem.LockControl(cam.gameObject);
        Assert.True(Walked(KeyCode.W).magnitude < 0.01f, "walked while locked");
        ControlSystem.UnlockControl(cam.gameObject);
        InputHost.TapKey(KeyCode.Tab); Frames(2);
        Assert.True(Walked(KeyCode.W).magnitude < 0.01f, "walked after Tab");
        InputHost.TapKey(KeyCode.Tab); Frames(2);
        Assert.True(Walked(KeyCode.W).magnitude > 0.5f, "did not walk after the second Tab");
    }

    [Fact]
    public void WalkSceneSideMenuSearchGoesToTheChosenAsset()
    {
        StartScene.Walk = true;   // player --walk
        try
        {
            Transform pump = Site().transform.Find("Pump P-1"), cam = Camera.main.transform;
            Assert.IsType<CameraAndMovement>(ControlSystem.GetActiveControlMethod());
            void Click(Func<GUIRecord, bool> which, int frames = 3) { InputHost.ClickGUI(InputHost.LastFrameGUI.Last(which).rect); Frames(frames); }
            Click(g => g.style == "TabButtonOpen", 30);   // the tab slides the menu in
            Click(g => g.text == "Search", 20);
            Click(g => g.kind == "TextField");
            InputHost.TypeText("Pump");
            Frames(2);
            Click(g => g.text == "Pump P-1");
            Click(g => g.text == "Find");
            Click(g => g.text == "Go To");
            // the screen fades, the camera is put above the asset's point on the (stand-in, everywhere walkable) NavMesh
            Assert.True(RunUntil(() => Vector3.Distance(cam.position, pump.position + 2 * Vector3.up) < 0.01f, 3), "camera at " + cam.position);
            Frames(2);
            Assert.True(Vector3.Angle(cam.forward, pump.position - cam.position) < 1, "does not look at the pump: " + cam.forward);   // Tare kept the look
        }
        finally { StartScene.Walk = false; }
    }
}
