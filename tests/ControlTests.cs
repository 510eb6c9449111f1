/*
 * Runs the engine frame by frame with EngineHost.Step and fakes keys with InputHost to test
 * ControlSystem and the Escapable stack. KeyController counts the frames in which it reads W and
 * the times it is synced, so a test can see which controller took input and when it was handed
 * control. A new controller waits until every locking object has unlocked, blockout rects apply
 * for one frame, and escape unwinds the stack from the top.
 */
using UnityEngine;
using Xunit;

// A camera controller as OrbitalCamera is one: disabling it stops its Update reading input.
public class KeyController : MonoBehaviour, IControlMethod
{
    public int Moves, Syncs;
    void Update() { if (Input.GetKey(KeyCode.W)) Moves++; }
    public void DisableController() { enabled = false; }
    public void EnableController() { enabled = true; }
    public void Sync() { Syncs++; }
    public void LookAt(Vector3 V) { }
    public void SetRotation(Quaternion Q) { }
    public GameObject GetObject() { return gameObject; }
}

// ControlSystem (controllers, locks, blockout rects) and the Escapable stack.
public class ControlTests
{
    /// <summary>
    /// Each step is one 1/30 s frame, so a held W adds one Move per frame to an enabled controller.
    /// </summary>
    static void Frames(int n) { for (int i = 0; i < n; i++) EngineHost.Step(1 / 30f); }

    static KeyController Controller(string name)
    {
        var c = new GameObject(name).AddComponent<KeyController>();
        ControlSystem.RegisterControlMethod(c);
        ControlSystem.ActiveControlMethod(c);
        return c;
    }

    [Fact]
    public void LockedControlIgnoresInputAndANewControllerTakesOver()
    {
        var core = PropertyTests.Core();
        core.AddComponent<ControlSystem>();
        var orbit = Controller("Orbit");
        KeyController walk = null;
        GameObject script = new GameObject("Script"), tour = new GameObject("Tour");
        try
        {
            InputHost.KeyDown(KeyCode.W);
            Frames(1);
            Assert.Equal(1, orbit.Moves);

            ControlSystem.LockControl(script);
            ControlSystem.LockControl(tour);
            Frames(2);
            Assert.Equal(1, orbit.Moves);

            // Made active while the tour lock is still held, so it must not start reading input
            // yet.
            walk = Controller("Walk");   // takes over while locked: waits for the unlock
            ControlSystem.UnlockControl(script);
            Frames(1);
            // One lock remains: the old controller is already off but the new one has not moved.
            Assert.False(orbit.enabled);
            Assert.Equal(0, walk.Moves);

            ControlSystem.UnlockControl(tour);
            Frames(1);
            Assert.Same(walk, ControlSystem.GetActiveControlMethod());
            Assert.Equal(1, walk.Moves);
            // Enabled only once the last lock is gone, and synced exactly once on taking over.
            Assert.Equal(1, walk.Syncs);
            Assert.Equal(1, orbit.Moves);
        }
        finally
        {
            // ControlSystem's static state outlives the test, so the key, both locks and both
            // controllers are released here, with one frame for the change.
            InputHost.KeyUp(KeyCode.W);
            ControlSystem.UnlockControl(script);
            ControlSystem.UnlockControl(tour);
            if (walk != null) ControlSystem.UnregisterControlMethod(walk);
            ControlSystem.UnregisterControlMethod(orbit);
            Frames(1);
        }
    }

    [Fact]
    public void BlockoutRectsHoldForTheNextFrameOnly()
    {
        PropertyTests.Core().AddComponent<ControlSystem>();
        Frames(1);
        ControlSystem.BlockoutRect(new Rect(0, 0, 100, 50));
        Assert.True(ControlSystem.BlockoutTest(new Vector2(10, 10)));   // registered this frame
        // A point inside the 100×50 rect now gives false; a point outside, at x 150, gives true.
        Frames(1);
        Assert.False(ControlSystem.BlockoutTest(new Vector2(10, 10)));
        Assert.True(ControlSystem.BlockoutTest(new Vector2(150, 10)));
        Frames(1);
        Assert.True(ControlSystem.BlockoutTest(new Vector2(10, 10)));   // panel not drawn again
    }

    // Closes itself when escaped, unless Stuck.
    class Panel : EscapableAction
    {
        public string Name; public bool Stuck; public System.Collections.Generic.List<string> Log;
        /// <summary>
        /// A Stuck panel stays on the stack after it is escaped.
        /// </summary>
        public void Escaped() { Log.Add(Name); if (!Stuck) Escapable.RemoveEscapable(this); }
    }

    [Fact]
    public void EscapeKeyUnwindsTheStack()
    {
        var core = PropertyTests.Core();
        var esc = core.AddComponent<Escapable>();
        esc.OnLastEscape = Escapable.EscapeOptions.exitapplication;
        Frames(1);
        var log = new System.Collections.Generic.List<string>();
        Escapable.AddEscapable(new Panel { Name = "menu", Log = log });
        Escapable.AddEscapable(new Panel { Name = "stuck", Stuck = true, Log = log });
        Escapable.AddEscapable(new Panel { Name = "popup", Log = log });

        for (int i = 0; i < 3; i++)
        {
            InputHost.TapKey("Escape");
            Frames(5);
        }
        // The stuck panel was escaped but the next tap still reached menu, and the alarm records
        // the routine that did not finish.
        Assert.Equal(new[] { "popup", "stuck", "menu" }, log);
        Assert.Contains(core.GetComponent<AlarmManager>().CurrentAlarms, a => a.Name.StartsWith("Escape Routine Did Not Complete"));
        Assert.False(EngineHost.QuitRequested);

        // The stack is now empty, so with exitapplication this escape sets QuitRequested.
        InputHost.TapKey("Escape");
        Frames(2);
        Assert.True(EngineHost.QuitRequested);
        // Static flag, reset for later tests.
        EngineHost.QuitRequested = false;
    }
}
