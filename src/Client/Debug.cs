/*
 * Drives a debug overlay: each frame it shows how many cameras are active, the frame rate and data
 * update rate from Src, and, in modes 2 to 4, a readout about the selected object.
 * NewOptionSelected sets ModeNo, which Update reads, and shows the panel for that mode.
 * UpdatePosition and mode 1 place Marker from three typed coordinates converted by
 * EnvironmentConstraints.ARDIToUnity.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugDisplay : MonoBehaviour
{
    public DynamicServerSource Src;
    public Text FrameRate;
    public Text DataUpdateRate;
    public Camera[] Cams;
    public GameObject PointPanel;
    public GameObject TextPanel;
    public GameObject Marker;
    public Dropdown OptionsDrop;
    public InputField XPos;
    public InputField YPos;
    public InputField ZPos;
    public Text Txt;
    public GameObject GridScale;
    public EditorMode EMode;

    /// <summary>
    /// Mode 0 hides the marker, 1 enters a point, 2 to 4 show readouts, and 5 edits the grid scale.
    /// </summary>
    int ModeNo = 0;

    void Update()
    {
        int i = 0;
        // Counts only cameras that are enabled and whose object is active in the hierarchy.
        foreach (Camera c in Cams)
        {
            if (c.enabled && c.gameObject.activeInHierarchy)
            {
                i++;
            }
        }
        string s;
        s = Src.DUR.ToString("0.0");
        if (Src.AnimationActive)
        {
            s += "*";
        }
        FrameRate.text = i + " / " + Src.FPS.ToString("0.0");
        DataUpdateRate.text = Src.DUR.ToString("0.0");
        if (ModeNo >= 2 && ModeNo <= 4)
        {
            GameObject Obj = VEMouseUI.GetSelectedObject();
            
            if (Obj != null)
            {
                if (ModeNo == 2)
                {
                    Vector3 V = Obj.transform.position - Marker.transform.position;
                    // Components are printed in x, z, y order, so a difference of (1, 2, 3) reads
                    // "1, 3, 2".
                    Txt.text = V.x + ", " + V.z + ", " + V.y;
                }
                if (ModeNo == 3)
                {
                    // Gives the marker's position in the selected object's local space, so scale
                    // and rotation are applied.
                    Vector3 V = Obj.transform.InverseTransformPoint(Marker.transform.position);
                    Txt.text = V.x + ", " + V.z + ", " + V.y;
                }
                if (ModeNo == 4)
                {
                    Vector3 V = Obj.transform.localScale;
                    Txt.text = V.x + ", " + V.z + ", " + V.y;
                }
            }
            else
            {
                Txt.text = "[No Object Selected]";
            }
        }
    }

    public void UpdatePosition()
    {
        try
        {
            Marker.transform.position = EnvironmentConstraints.ARDIToUnity(
            new Vector3(float.Parse(XPos.text), float.Parse(YPos.text), float.Parse(ZPos.text)));
        }
        catch
        {
            // If any field is not a number, including an empty field, the marker goes to the Unity
            // origin.
            Marker.transform.position = Vector3.zero;
        }
    }

    public void FindMarker()
    {
        scriptperspective.Standalone(Marker, "auto");
    }

    public void NewOptionSelected(int i)
    {
        ModeNo = i;
        // Hides every panel first, so only the one the new mode enables stays visible.
        PointPanel.SetActive(false);
        TextPanel.SetActive(false);
        GridScale.SetActive(false);
        if (i == 0)
        {
            Marker.SetActive(false);
        }
        if (i == 1)
        {
            PointPanel.SetActive(true);
            Marker.SetActive(true);
            Marker.transform.position = EnvironmentConstraints.ARDIToUnity(
            new Vector3(float.Parse(XPos.text), float.Parse(YPos.text), float.Parse(ZPos.text)));
        }
        // Modes 2, 3 and 4 use the text readout, as does any index above 5.
        if (i > 1 && i != 5)
        {
            TextPanel.SetActive(true);
        }
        if (i == 5)
        {
            GridScale.SetActive(true);
        }
    }
    public void UpdateEditorModeGridScale()
    {
        // Passes the raw text of the first InputField found under GridScale.
        EMode.UpdateGridScale(GridScale.GetComponentInChildren<InputField>().text);
    }

}
