using UnityEngine;

// A labelled alert marker on an object, drawn by the AlertOverlayCamera on DataCore.
// Active shows the label, OK fades it out.
public class Alerter : MonoBehaviour
{
	public enum AlertState
	{
		Active,
		OK
	}

	public string Name;
	public Color Colour;
	public bool EvenWhenDisabled;	// Draw even while the object is inactive
	public bool SelfDestruct;		// Remove once faded out
	public string[] Interactions;
	public AlertState State;

	// Kept by the AlertOverlayCamera.
	[HideInInspector] public AlertState PreviousState;
	[HideInInspector] public float Transition;
	[HideInInspector] public int PreviousAngle;

	// Register with the overlay (an alerter added to an inactive object is registered by whoever adds it).
	void Start()
	{
		AlertOverlayCamera Overlay = DataCore.GetCore().GetComponent<AlertOverlayCamera>();
		if (Overlay == null)
			Overlay = DataCore.GetCore().gameObject.AddComponent<AlertOverlayCamera>();
		Overlay.RemoveAlerter(this);
		Overlay.AddAlerter(this);
	}

	void OnDestroy()
	{
		AlertOverlayCamera Overlay = DataCore.GetCore().GetComponent<AlertOverlayCamera>();
		if (Overlay != null)
			Overlay.RemoveAlerter(this);
	}
}
