using UnityEngine;
using System.Collections.Generic;

// The panel of the sub-camera windows (RoamingCameras): pick a security feed to add from a popup list,
// switch between the strip and view-all, move the panel. Actions are shared with the collaboration group.
public class SubCameraUI : MonoBehaviour {

	public static SubCameraUI Instance;

	public RoamingCameras Roaming;
	public GameObject Panel;			// The panel's own controls
	public Vector2 Offset = Vector2.zero;	// Pixel offset of the panel (shared with Roaming.Offset)

	private bool ViewAllMode = false;
	private RectTransform PanelRect;
	private Vector2 PanelHome;

	void Awake () {
		Instance = this;
	}

	void Start () {
		if (Panel != null) {
			PanelRect = Panel.GetComponent<RectTransform> ();
			if (PanelRect != null)
				PanelHome = PanelRect.anchoredPosition;
		}
	}

	void Update () {
		if (PanelRect != null)
			PanelRect.anchoredPosition = PanelHome + Offset;
	}

	// Script step "addsubcamera" Type="Feed": a named security camera window
	public static void AddSecuritySubCamera (string Feed, string Name) {
		if (Instance == null)
			Instance = FindObjectOfType<SubCameraUI> ();
		if (Instance == null) {
			Debug.LogError ("No SubCameraUI in the scene");
			return;
		}
		Instance.TogglePanel (true);
		GameObject G = Instance.AddFeedCamera (Feed);
		if (G != null && !string.IsNullOrEmpty (Name))
			G.name = Name;
	}

	public GameObject AddFeedCamera (string Feed) {
		if (Roaming == null)
			Roaming = RoamingCameras.Instance;
		Roaming.ToggleCameras (true);
		return Roaming.AddFeed (Feed);
	}

	// Popup choice: the feed name is the code
	public void HandlePopup (int i, string Code) {
		if (Code == "Cancel" || string.IsNullOrEmpty (Code))
			return;
		if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) {
			CollabConnection.Instance.BroadcastToGroup ("ADDFEED^" + Code);
		}
		AddFeedCamera (Code);
	}

	public void ToggleViewAllMode () {
		ViewAllMode = !ViewAllMode;
	}

	public void TogglePanel (bool On) {
		if (Panel != null)
			Panel.SetActive (On);
	}
}
