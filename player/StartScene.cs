// The startup scene that Unity would load: the objects src/ looks up, with the real components.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public static class StartScene
{
    // Components fetched through DataCore.GetCore().GetComponent<T>(), added when they are in the build.
    public static readonly string[] CoreComponents = {
        "ARDIServer", "DynamicServerSource", "InteractionSystem", "ControlSystem", "AlarmManager", "DisplayModeBase",
        "FaderSystem", "SearchIndex", "ScriptSystemNewUI", "ARDIHistoryPlayback", "RelationshipDetails",
        "RelationshipPathCollection", "RelationshipVis", "PlayerGuidance", "PropertyDisplay", "ShowTagged", "PinSet",
        "FilterSystem", "PropertyFlowManager", "AlertOverlayCamera", "WebProbePeopleUnifi", "EnvironmentConstraints",
        "DateRangeUI", "CameraSystem", "ARCCCollaboration", "TextureHub", "PeopleList", "OptimisedEnvBuild",
        "DynamicLayoutManager", "AutoFocusRegister", "SceneBuilder360", "EvacuationPoints", "EditMode", "DataCore" };
    // Components fetched through Camera.main.GetComponent<T>().
    public static readonly string[] CameraComponents = {
        "OrbitalCamera", "VEMouseUI", "IndustrialUI", "EditorMode", "PointerOverlay", "DisplayUI", "Skybox",
        "RelationshipOverlay", "OrbitalUI", "InteractionMenu", "DisplayRecording", "ControlledBy", "ScriptSystemNewUI",
        "RecentScans", "PointChooser", "MapUI", "ChoosePipe", "AudioSequencePlayer", "ActivityDisplay" };
    // Objects found by name.
    public static readonly string[] NamedObjects = { "Dynamic Object Base", "TrailBaseObject", "Environment", "Plant Rules", "ScriptUI", "Feature Controls", "Point light" };

    public static List<string> Missing = new List<string>();
    public static GameObject Core, MainCamera;

    public static Type Find(string name)
    {
        return typeof(DataCore).Assembly.GetType(name) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + name);
    }

    static void AddAll(GameObject go, string[] names)
    {
        foreach (string n in names)
        {
            Type t = Find(n);
            if (t == null) { Missing.Add(go.name + ":" + n); continue; }
            if (go.GetComponent(t) == null) go.AddComponent(t);
        }
    }

    public static void Build()
    {
        Missing.Clear();
        foreach (string n in NamedObjects) new GameObject(n);
        new GameObject("EventSystem", typeof(EventSystem));
        // The camera comes first: DataCore.GetCore() falls back to it, and scripts' Awake may ask for Camera.main.
        MainCamera = new GameObject("Main Camera");
        MainCamera.tag = "MainCamera";
        MainCamera.AddComponent<Camera>();
        MainCamera.transform.position = new Vector3(0, 10, -20);
        Core = new GameObject("DataCore");
        Core.SetActive(false);   // components get their Awake once all are in place, as a scene load does
        AddAll(Core, CoreComponents);
        MainCamera.SetActive(false);
        AddAll(MainCamera, CameraComponents);
        DataCore.Core = Core;    // both exist from the start in a loaded scene, whichever wakes first
        MainCamera.SetActive(true);
        Core.SetActive(true);
        if (Missing.Count > 0) Debug.Log("Startup scene: not in the build yet: " + string.Join(", ", Missing));
    }
}
