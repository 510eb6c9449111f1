/*
 * Links object pairs in two ways: ABCon attaches a configured ConnectionPointEditor to A that
 * targets B, while CDCon asks the editor control to connect C and D directly.
 */
using UnityEngine;

public class PathEditorTest : MonoBehaviour
{
    public PathEditorControl Editor;
    public GameObject A;
    public GameObject B;
    public GameObject C;
    public GameObject D;

    public GameObject APoint;
    public GameObject BPoint;
    public GameObject CPoint;
    public GameObject DPoint;
    float Timing;

    // Use this for initialization
    void Start()
    {
        Timing = 0;
    }

    public void ABCon()
    {
        ConnectionPointEditor C1 = A.AddComponent<ConnectionPointEditor>();
        C1.EditorLayer = Editor.EditorLayerID;
        C1.ConPointModel = Editor.PointIndicator;
        C1.NextObject = B;

    }

    public void CDCon()
    {
        // Each end passes its marker's world position and up vector, and the final 0.1 goes to
        // Connect unchanged.
        Editor.Connect(C,CPoint.transform.position, CPoint.transform.up, D, DPoint.transform.position, DPoint.transform.up, 0.1f);
    }
}
