// Camera control on the built sample site: the orbital camera flown by keys, a scripted move that
// locks it, sub-cameras added and removed by script steps, and a local image feed shown in a sub-camera window. The walk controller and the walk scene's side menu.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CameraTests : SiteTest
{
    /// <summary>
    /// Steps at a fixed 1/30 s, so per-frame movement is the same on every run.
    /// </summary>
    static void Frames(int n) { for (int i = 0; i < n; i++) EngineHost.Step(1 / 30f); }

    /// <summary>
    /// Waits for the built site, the logged script, and no ScriptSystem2 left, so the START script
    /// is over before a test moves the camera.
    /// </summary>
    GameObject Site()
    {
        StartClient("ardi-admin");
        GameObject Base = null;
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5 && Logged("Script Content:")
            && UnityEngine.Object.FindObjectOfType<ScriptSystem2>() == null, 20), "site not built");   // and the START script framed the camera
        // Two more frames before the test reads any camera state.
        Frames(2);
        return Base;
    }

    /// <summary>
    /// log is read under lock(log), the same object other code can lock while adding lines.
    /// </summary>
    bool Logged(string text) { lock (log) return log.Any(l => l.Contains(text)); }

    static ScriptSystem2 RunScript(string steps)
    {
        ScriptSystem2 S = ScriptSystem2.Run(DataCore.GetCore(), "<script>" + steps + "</script>");
        // A destroyed ScriptSystem2 compares equal to null, which also counts as finished.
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
        // At least half a unit forward, with the cross product near zero, so the move has no
        // sideways drift.
        Assert.True(Vector3.Dot(moved, forward) > 0.5f, "W moved " + moved);
        Assert.True(Vector3.Cross(moved, forward).magnitude < 0.01f, "W moved off the view line " + moved);
        start = cam.position;
        InputHost.KeyDown(KeyCode.LeftArrow);
        Frames(10);
        InputHost.KeyUp(KeyCode.LeftArrow);
        Frames(1);
        // A negative component along cam.right means the camera moved left.
        Assert.True(Vector3.Dot(cam.position - start, right) < -0.5f, "left arrow moved " + (cam.position - start));

        // MoveTo takes the pivot to the tank (across the ground): the controller is off, held keys do nothing
        MoveTo move = pivot.gameObject.AddComponent<MoveTo>();
        move.Target = tank;
        // S is held all through the move, so any movement it caused while locked would make the
        // distance below grow.
        InputHost.KeyDown(KeyCode.S);
        float last = float.MaxValue;
        Assert.True(RunUntil(() =>
        {
            // MoveTo turns itself off on arrival, which ends the wait.
            if (!move.enabled) return true;
            Assert.True(ControlSystem.isLocked);
            Assert.False(orbit.enabled);
            // Only the horizontal distance is compared; y is zeroed because the pivot may sit at a
            // different height.
            Vector3 d = pivot.position - tank.position; d.y = 0;
            // The distance may never grow from one frame to the next.
            Assert.True(d.magnitude <= last, "the move went back");
            last = d.magnitude;
            return false;
        }, 10), "the move did not end");
        Assert.True(last < 0.5f, "stopped " + last + " from the tank");
        Assert.Equal(tank.rotation.eulerAngles, pivot.rotation.eulerAngles);

        // unlocked on arrival: the held S flies back again
        Vector3 arrived = pivot.position;
        // S is still held here, so it flies back as soon as the lock is lifted.
        Frames(5);
        InputHost.KeyUp(KeyCode.S);
        Frames(1);
        Assert.False(ControlSystem.isLocked);
        Assert.True(orbit.enabled);
        // A negative component along forward means the camera moved backward.
        Assert.True(Vector3.Dot(pivot.position - arrived, cam.forward) < -0.1f, "S did not fly back after the move");
    }

    [Fact]
    public void MouseOrbitsPansAndZoomsTheOrbitalCamera()
    {
        Site();
        Transform pivot = GameObject.Find("Camera Pivot").transform, cam = Camera.main.transform;
        // the player's drag command, from the middle of the screen
        void Drag(int button, float dx, float dy) => Program.Run($"drag {Screen.width / 2} {Screen.height / 2} {Screen.width / 2 + dx} {Screen.height / 2 + dy} {button}");

        // left drag to the right orbits: the pivot turns about the vertical, the camera keeps its distance from it
        Vector3 at = pivot.position;
        float yaw = pivot.eulerAngles.y, distance = Vector3.Distance(cam.position, pivot.position);
        Drag(0, 100, 0);
        // DeltaAngle handles the wrap at 360, for example from 355 to 5 is +10.
        Assert.True(Mathf.DeltaAngle(yaw, pivot.eulerAngles.y) > 5, "orbit turned " + Mathf.DeltaAngle(yaw, pivot.eulerAngles.y));
        Assert.Equal(at, pivot.position);
        // Compared to 3 decimals: orbiting keeps the distance.
        Assert.Equal(distance, Vector3.Distance(cam.position, pivot.position), 3);

        // right drag to the right pans: the view slides to the left (the ground is dragged with the mouse)
        at = pivot.position;
        Vector3 right = cam.right;
        Drag(1, 100, 0);
        // The pan moves the pivot against the drag: the drag went right and the pivot moved left.
        Assert.True(Vector3.Dot(pivot.position - at, right) < -0.1f, "pan moved " + (pivot.position - at));

        // the wheel zooms: the camera comes closer to the pivot along its view
        Vector3 local = cam.localPosition;
        Program.Run("wheel 1");
        // localPosition is relative to the pivot, so its length is the distance to the pivot.
        Assert.True(cam.localPosition.magnitude < local.magnitude - 0.1f, "zoom " + local + " -> " + cam.localPosition);
        // The change is parallel to the old offset: the camera moved along its view line.
        Assert.True(Vector3.Cross(cam.localPosition - local, local).magnitude < 0.01f, "zoomed off the view line");
    }

    [Fact]
    public void ScriptStepsAddAndRemoveSubCameras()
    {
        Transform tank = Site().transform.Find("Tank A");
        RoamingCameras roaming = DataCore.GetCore().GetComponent<RoamingCameras>();
        // The alarm count is recorded before the script and compared afterwards.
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
        // The right edge sits at viewport x 1.
        Assert.Equal(1f, r0.xMax, 3);
        // Follow's top edge meets Overview's bottom edge, so the two are stacked with no gap.
        Assert.Equal(r0.yMin, r1.yMax, 3);
        // A higher depth draws over the main view.
        Assert.True(follow.GetComponent<Camera>().depth > Camera.main.depth);
        Assert.Equal(alarms, DataCore.GetCore().GetComponent<AlarmManager>().CurrentAlarms.Count);   // no "unable to locate"

        RunScript("<removesubcamera name=\"Overview\"/>");
        // Destroy takes effect at the end of a frame, so one frame runs before the null check.
        Frames(1);
        Assert.True(overview == null);
        Assert.Equal(new[] { "Follow" }, roaming.cameras.Select(c => c.Cam.name).ToArray());
        // Follow moves up into Overview's old rectangle.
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
        // If the system is off, the failure message lists every log line that mentions "Video".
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
        // A width is added only when it changes, so a frame shown over several polls counts once.
        // The 2x2 and 16x16 frames are told apart by width.
        RunUntil(() => { int w = image.texture.width; if (sizes.Count == 0 || sizes[sizes.Count - 1] != w) sizes.Add(w); return sizes.Count >= 3; }, 5);
        // Widths alternating between 16 and 2 show the two frames taking turns.
        Assert.Equal(new[] { 16, 2, 16 }, sizes.Take(3).ToArray());
        Assert.True(image.GetComponent<CameraSystemTexture>().Playing);

        // removing the window stops the feed
        RunScript("<removesubcamera name=\"Yard\"/>");
        // One frame so the removed window is destroyed before the check.
        Frames(1);
        Assert.Empty(roaming.cameras);
    }

    [Fact]
    public void WalkControllerOnTheCameraTakesOverWalksTurnsAndHoldsStillWhenLockedOrTabbedOff()
    {
        Site();
        Transform cam = Camera.main.transform;
        OrbitalCamera orbit = GameObject.Find("Camera Pivot").GetComponent<OrbitalCamera>();
        // CharacterMotor is added before CameraAndMovement, as on the walk rig.
        cam.gameObject.AddComponent<CharacterMotor>();   // as the walk rig holds it (with its CharacterController)
        CameraAndMovement walk = cam.gameObject.AddComponent<CameraAndMovement>();
        Frames(2);
        // Adding the walk controller makes it the active control method and turns the orbit off.
        Assert.Same(walk, ControlSystem.GetActiveControlMethod());
        Assert.False(orbit.enabled);
        InputHost.TapKey(KeyCode.LeftControl);   // flight: no gravity
        Frames(2);
        Assert.True(walk.FlightMode);

        // Ten more frames after release so any remaining motion is counted in the result.
        Vector3 Walked(KeyCode k) { Vector3 at = cam.position; InputHost.KeyDown(k); Frames(10); InputHost.KeyUp(k); Frames(10); return cam.position - at; }
        // Forward is flattened because the walk is compared on the ground plane.
        Vector3 forward = cam.forward; forward.y = 0;
        Assert.True(Vector3.Dot(Walked(KeyCode.W), forward.normalized) > 0.5f, "W did not walk forward");
        Assert.True(Vector3.Dot(Walked(KeyCode.LeftArrow), cam.right) < -0.5f, "left arrow did not walk left");

        // the mouse moved to the right turns to the right
        InputHost.SetMousePosition(100, 100); Frames(1);
        // The mouse moves 50 px to the right between the two readings.
        float yaw = cam.localEulerAngles.y;
        InputHost.SetMousePosition(150, 100); Frames(1);
        Assert.True(Mathf.DeltaAngle(yaw, cam.localEulerAngles.y) > 5, "turned " + Mathf.DeltaAngle(yaw, cam.localEulerAngles.y));

        // a lock, and Tab, hold it still; unlocked and tabbed back it walks again
        ControlSystem.LockControl(cam.gameObject);
        Assert.True(Walked(KeyCode.W).magnitude < 0.01f, "walked while locked");
        ControlSystem.UnlockControl(cam.gameObject);
        // Tab toggles: the first press holds the walker still, the second lets it walk again.
        InputHost.TapKey(KeyCode.Tab); Frames(2);
        Assert.True(Walked(KeyCode.W).magnitude < 0.01f, "walked after Tab");
        InputHost.TapKey(KeyCode.Tab); Frames(2);
        Assert.True(Walked(KeyCode.W).magnitude > 0.5f, "did not walk after the second Tab");
    }

    [Fact]
    public void WalkSceneSideMenuSearchGoesToTheChosenAsset()
    {
        // A static flag; restored in finally for the tests that follow.
        StartScene.Walk = true;   // player --walk
        try
        {
            Transform pump = Site().transform.Find("Pump P-1"), cam = Camera.main.transform;
            Assert.IsType<CameraAndMovement>(ControlSystem.GetActiveControlMethod());
            // Clicks the last GUI record from the previous frame that matches, then runs frames so
            // the click takes effect.
            void Click(Func<GUIRecord, bool> which, int frames = 3) { InputHost.ClickGUI(InputHost.LastFrameGUI.Last(which).rect); Frames(frames); }
            // 30 frames give the menu time to slide in.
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

    [Fact]
    public void RouteStepsLineToTheClosestTargetAndWalkTheCameraToAnother()
    {
        Transform Base = Site().transform, pivot = GameObject.Find("Camera Pivot").transform;
        PlayerGuidance guide = DataCore.GetCore().GetComponent<PlayerGuidance>();
        // guidetoclosest: a guide line (NavRoute) to the nearer of the two; Esc takes it away
        Transform near = new[] { "Tank A", "Tank B" }.Select(n => Base.Find(n)).OrderBy(t => Vector3.Distance(t.position, Camera.main.transform.position)).First();
        // The targets are given Tank B first; the test expects the nearer one, whatever its place
        // in the list.
        ScriptSystem2.Run(DataCore.GetCore(), "<script><guidetoclosest targets=\"Tank B|Tank A\"/></script>");
        Assert.True(RunUntil(() => guide.LineObject != null, 5), "no guide line");
        GameObject line = guide.LineObject;
        Assert.Same(near.gameObject, UnityEngine.Object.FindObjectOfType<NavRoute>().Target);
        // The line ends at the target's x.
        Assert.Equal(near.position.x, line.GetComponent<LineMarking>().Points.Last().x, 3);
        // The script is skipped before Esc so only Esc removes the line.
        ScriptSystem2.SkipAll();
        InputHost.TapKey(KeyCode.Escape);
        Frames(2);
        Assert.True(line == null, "Esc left the guide line");

        // navigateto: the pivot walks (FlyRoute) toward the pump, turned to it; the step ends with the walk
        Transform pump = Base.Find("Pump P-1");
        // Horizontal distance to the pump.
        float Flat(Vector3 a) { a -= pump.position; a.y = 0; return a.magnitude; }
        float from = Flat(Camera.main.transform.position);   // the route starts at the camera, the rig's pivot walks it
        ScriptSystem2 S = ScriptSystem2.Run(DataCore.GetCore(), "<script><navigateto target=\"Pump P-1\"/></script>");
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<FlyRoute>() != null, 5), "no walk");
        Assert.True(RunUntil(() => S == null || !S.Playing, 20), "the walk did not end");
        Assert.False(guide.Guiding);
        // At least one unit closer on the ground plane.
        Assert.True(Flat(pivot.position) < from - 1, "walked " + from + " -> " + Flat(pivot.position));
        Vector3 to = pump.position - pivot.position; to.y = 0;
        Vector3 fwd = pivot.forward; fwd.y = 0;
        Assert.True(Vector3.Angle(fwd, to) < 5, "not turned to the pump: " + Vector3.Angle(fwd, to));

        // teleport (no view offset): the pivot lands beside Tank B, short of it along the route
        Transform tankB = Base.Find("Tank B");
        guide.Destinations = new[] { tankB };
        // Escape returns true when it moves the rig.
        Assert.True(guide.Escape(PlayerGuidance.NavMethod.Teleport));
        Vector3 off = tankB.position - pivot.position; off.y = 0;
        // Within 4 units of Tank B on the ground plane.
        Assert.True(off.magnitude < 4, "teleported " + off.magnitude + " from Tank B");
    }

    [Fact]
    public void ScriptedTurnAndFocusedMoveLookAtTheirTargetsAndDropCameraReturnsOnEscape()
    {
        Transform Base = Site().transform, pivot = GameObject.Find("Camera Pivot").transform, cam = Camera.main.transform;
        Transform tankB = Base.Find("Tank B"), pump = Base.Find("Pump P-1");
        RunScript("<rotatecamera target=\"Tank B\" duration=\"0.3\"/>");
        Assert.True(Vector3.Angle(cam.forward, tankB.position - cam.position) < 1, "rotatecamera: " + cam.forward);

        // MoveToWithFocus: locked while it goes to the pump looking at Tank B, then unlocked
        MoveToWithFocus move = pivot.gameObject.AddComponent<MoveToWithFocus>();
        move.Target = pump; move.LookAtTarget = tankB;
        move.Go();
        // The lock starts right at Go, not on a later frame.
        Assert.True(ControlSystem.isLocked);
        Assert.True(RunUntil(() => !ControlSystem.isLocked, 20), "the move did not end");
        Assert.True(Vector3.Distance(pivot.position, pump.position) < 0.01f, "stopped at " + pivot.position);
        Assert.True(Vector3.Angle(pivot.forward, tankB.position - pivot.position) < 1);
        // Removed so it cannot act on the pivot during the DropCamera part.
        UnityEngine.Object.Destroy(move);

        // DropCamera (PositionARTag): the rig drops beside the asset looking at it; Esc puts it back
        Vector3 at = pivot.position, camAt = cam.position;
        DropCamera drop = tankB.gameObject.AddComponent<DropCamera>();
        drop.Target = tankB.gameObject;
        Frames(2);
        // The pivot lands on the centre of the tank's renderer bounds.
        Assert.True(Vector3.Distance(tankB.GetComponent<Renderer>().bounds.center, pivot.position) < 0.01f);
        Assert.True(Vector3.Angle(cam.forward, pivot.position - cam.position) < 1);
        InputHost.TapKey(KeyCode.Escape);
        Frames(2);
        // Both distances are summed, so the pivot and the camera must both be back.
        Assert.True(Vector3.Distance(at, pivot.position) + Vector3.Distance(camAt, cam.position) < 0.01f, "not put back");
    }

    [Fact]
    public void CamTransitionGlidesToTheWalkCameraAndEscapeBringsTheOrbitBack()
    {
        Site();
        Transform pivot = GameObject.Find("Camera Pivot").transform;
        GameObject walker = new GameObject("Walker");
        walker.transform.position = new Vector3(10, 2, -10);
        walker.AddComponent<CharacterMotor>();
        GameObject eye = new GameObject("Eye");
        eye.AddComponent<Camera>();
        eye.transform.SetParent(walker.transform, false);
        // Disabled at first; the transition is what hands control to it.
        walker.AddComponent<CameraAndMovement>().enabled = false;
        CamTransition t = new GameObject("Transition").AddComponent<CamTransition>();
        t.Camera1 = Camera.main.gameObject; t.Camera2 = eye;
        Vector3 orbitAt = Camera.main.transform.position;

        t.Toggle();
        // 65 frames at 1/30 s is about 2.17 s, just past the glide.
        Frames(65);   // a 2 s glide
        Assert.True(t.SecondCamera, "no switch");
        Assert.Same(walker.GetComponent<CameraAndMovement>(), ControlSystem.GetActiveControlMethod());
        Assert.True(!pivot.gameObject.activeSelf && eye.activeSelf, "the orbit rig not swapped for the walker");
        InputHost.TapKey(KeyCode.Escape);
        Frames(65);
        Assert.True(!t.SecondCamera && ControlSystem.GetActiveControlMethod() is OrbitalCamera, "Esc did not switch back");
        Assert.True(pivot.gameObject.activeSelf, "the orbit rig not back");
        // A 0.5 tolerance for the position after the glide back.
        Assert.True(Vector3.Distance(orbitAt, Camera.main.transform.position) < 0.5f, "back at " + Camera.main.transform.position + ", not " + orbitAt);
    }

    [Fact]
    public void PerspectiveAllFramesTheSiteAndOnlyTheAutoFocusAssetsWhenSomeAre()
    {
        Transform Base = Site().transform, cam = Camera.main.transform;
        RunScript("<perspective target=\"all\"/>");
        // The midpoint of the two tanks stands for the whole site.
        Vector3 mid = (Base.Find("Tank A").position + Base.Find("Tank B").position) / 2;
        Assert.True(Vector3.Angle(cam.forward, mid - cam.position) < 10, "all: looks " + cam.forward + " from " + cam.position);

        // Once any asset is registered, "all" frames only the registered ones.
        DataCore.GetCore().AddComponent<AutoFocusRegister>().Register(Base.Find("Tank B").gameObject);   // as the AutoFocus behaviour does
        RunScript("<perspective target=\"all\"/>");
        Assert.True(Vector3.Angle(cam.forward, Base.Find("Tank B").position - cam.position) < 5, "autofocus: looks " + cam.forward);
        RunScript("<perspective target=\"Tank B\" angle=\"under\"/>");   // from below: looking up
        // forward.y above 0.99 means looking almost straight up.
        Assert.True(cam.forward.y > 0.99f && cam.position.y < Base.Find("Tank B").position.y, "under: looks " + cam.forward + " from " + cam.position);
    }

    [Fact]
    public void MappingCameraPansByKeysFasterWithShiftAndZoomsItsOrthographicView()
    {
        Site();
        GameObject map = new GameObject("Map");
        // Built inactive so MappingCamera first runs with its disabled OrbitalCamera and
        // orthographic child camera already in place.
        map.SetActive(false);
        map.AddComponent<OrbitalCamera>().enabled = false;
        Camera ortho = new GameObject("MapCam").AddComponent<Camera>();
        ortho.orthographic = true; ortho.orthographicSize = 10;
        ortho.transform.SetParent(map.transform, false);
        map.AddComponent<MappingCamera>();
        map.SetActive(true);
        Frames(1);
        float Panned(params KeyCode[] keys) { float x = map.transform.position.x; foreach (var k in keys) InputHost.KeyDown(k); Frames(10); foreach (var k in keys) InputHost.KeyUp(k); Frames(1); return map.transform.position.x - x; }
        float slow = Panned(KeyCode.RightArrow);
        Assert.True(slow > 0.5f, "panned " + slow);
        // Holding Shift pans more than five times as far in the same 10 frames.
        Assert.True(Panned(KeyCode.RightArrow, KeyCode.LeftShift) > 5 * slow);
        InputHost.Scroll(1); Frames(1);
        Assert.True(ortho.orthographicSize < 10, "zoom " + ortho.orthographicSize);
        // the main camera's orbit locked: the map holds still
        GameObject.Find("Camera Pivot").GetComponent<OrbitalCamera>().LockControls = true;
        // Exactly zero: the map's keys do nothing while the main orbit is locked.
        Assert.Equal(0, Panned(KeyCode.RightArrow));
    }

    [Fact]
    public void CameraSystemOnAMilestoneConnectStringListsItsCameras()
    {
        Environment.SetEnvironmentVariable("MILESTONE_CAMERAS", "Gate, Dock");   // the stand-in's camera list: no XProtect server here
        try
        {
            CameraSystem cams = new GameObject("Cams").AddComponent<CameraSystem>();
            cams.ConnectString = "milestonexp;127.0.0.1;user;pass";
            Frames(2);
            Assert.True(cams.Connected);
            // The cameras come back sorted, with the spaces from the list trimmed.
            Assert.Equal(new[] { "Dock", "Gate" }, cams.Cameras.ToArray());
        }
        finally { Environment.SetEnvironmentVariable("MILESTONE_CAMERAS", null); }
    }
}
