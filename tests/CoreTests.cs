using UnityEngine;
using Xunit;

// The program's shared object: DataCore.GetCore() finds the object named "DataCore", else the main camera.
public class CoreTests
{
    [Fact]
    public void GetCoreFindsTheDataCoreObject()
    {
        // Both the engine and the cached core are cleared; otherwise GetCore would return the
        // object it found before.
        EngineHost.Reset();
        DataCore.Core = null;
        var core = new GameObject("DataCore");
        Assert.Same(core, DataCore.GetCore());
        EngineHost.Reset();
        DataCore.Core = null;
        // With no object named DataCore, the object tagged MainCamera with a Camera is used.
        var cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        Assert.Same(cam, DataCore.GetCore());
    }
}
