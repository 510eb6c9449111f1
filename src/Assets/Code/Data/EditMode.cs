/*
 * Switches into an edit view by hiding the main camera and showing EditModeBase, and registers
 * with Escapable so that pressing escape runs Escaped, which restores the stored camera and
 * unregisters. Begin(G) also passes G and the first child's camera to ObjectSelectionUI.
 */
using UnityEngine;

public class EditMode : MonoBehaviour, EscapableAction {
    Camera OldCamera;
    public GameObject EditModeBase;
    public void Escaped()
    {
        End();
        Escapable.RemoveEscapable(this);
    }

    public void Begin()
    {
        OldCamera = Camera.main;
        OldCamera.gameObject.SetActive(false);

        EditModeBase.SetActive(true);
        Escapable.AddEscapable(this, true);
    }
    public void Begin(GameObject G)
    {
        OldCamera = Camera.main;
        OldCamera.gameObject.SetActive(false);

        EditModeBase.SetActive(true);
        Escapable.AddEscapable(this, true);
        ObjectSelectionUI OSUI = EditModeBase.GetComponentInChildren<ObjectSelectionUI>();
        OSUI.Select(G, EditModeBase.transform.GetChild(0).GetComponent<Camera>());
    }

    public void End()
    {
        EditModeBase.SetActive(false);
        OldCamera.gameObject.SetActive(true);
    }
}
