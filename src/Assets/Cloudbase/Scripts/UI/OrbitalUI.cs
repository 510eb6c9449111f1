/*
 * Holds inspector references for a camera transition, tracker list, materials and target points,
 * plus fade state. Start begins a fade with FadingOut false. Activate sets the active flag on an
 * object and each descendant.
 */
using System.Net.Sockets;
using UnityEngine;

public class OrbitalUI : MonoBehaviour
{
    public CamTransition TransitioningCamera;
    public Transform U1Start;
    public Transform InductionStart;
    public PeopleList TrackerList;
    public Material Highlight;
    public Material Subtle;
    public GameObject TrackingObjects;
    public Transform GovenorPoint;
    public Transform HydraulicPoint;
    private int Mode;

    private float FadeTimer = -1;
    private bool FadingOut = true;
    
	void Start ()
    {
        Fade(false);
    }

    void Fade(bool Direction)
    {
        FadingOut = Direction;
        // Time.time marks when the fade began. FadeTimer holds -1 until the first call.
        FadeTimer = Time.time;
    }

    void OnGUI()
    {
        
    }

    void Activate(GameObject G, bool Mode)
    {
        // The recursion sets the legacy active flag on every child individually, not just on the
        // root.
        G.active = Mode;
        for (int I = 0; I < G.transform.childCount; I++)
            Activate(G.transform.GetChild(I).gameObject, Mode);
    }
}
