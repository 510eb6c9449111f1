/*
 * Script step that switches cameras by name through the PerspectiveUI component. That component is
 * found by walking from a root object named UI to its child Feature Controls and then to that
 * object's child Perspectives. Each level must be a direct child with an exact name match.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class changecamera : ScriptStep {

    public string Name = "Default";

    public changecamera()
    {

    }

    /// <summary>
    /// Returns the first direct child of G named S, or null. A null G yields null, so the lookups
    /// in Begin can chain without checks between them.
    /// </summary>
    protected GameObject GetChild(GameObject G, string S)
    {
        if (G == null)
        {
            return null;
        }

        for (int i = 0; i < G.transform.childCount; ++i)
        {
            GameObject child = G.transform.GetChild(i).gameObject;
            if (child.name == S)
            {
                return child;
            }
        }

        return null;
    }

    public override void Begin()
    {
        PerspectiveUI PUI = null;

        GameObject[] obj;

        Scene s = SceneManager.GetActiveScene();
        obj = s.GetRootGameObjects();

        GameObject UI = null;
        // Only root objects of the active scene are searched, and the first one named UI is used.
        // If there is none, UI stays null through both GetChild calls.
        foreach (GameObject o in obj)
        { 
            if (o.name == "UI")
            {
                UI = o;
                break;
            }
        }

        UI = GetChild(UI, "Feature Controls");
        UI = GetChild(UI, "Perspectives");


        if (UI != null) { PUI = UI.GetComponent<PerspectiveUI>(); }

        // Name defaults to "Default", so a step that never sets Name asks for the camera with that
        // name.
        PerspectiveUI.CameraDetails d = PUI.GetCameraNamed(Name);

        PUI.ActivateCamera(d,false);

        Finished();
    }
}
