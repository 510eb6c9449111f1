using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

// Picture-in-picture sub-cameras: extra views of the world (PIPCam) or security camera feeds (SecurityCam)
// shown in a strip at the top right of the screen, or all tiled over the screen in view-all mode.
// Each one has a sort canvas (SortButtons) to move it up/down the strip, remove it or bind it to an asset.
public class RoamingCameras : MonoBehaviour {

	public enum CameraType { PIPCam, SecurityCam };

	public class SubCamera {
		public GameObject SortCanvas;	// The SortButtons UI for this camera
		public CameraType CamType;
		public GameObject Cam;			// Camera object, or the RawImage showing the feed
	}

	public static RoamingCameras Instance;

	public List<SubCamera> cameras = new List<SubCamera>();

	public GameObject SortPrefab;		// SortButtons UI made for each camera
	public Canvas FeedCanvas;			// Where feed images are placed (made if not set)
	public float CamScreenSize = 0.25f;	// Height of each sub-camera as part of the screen
	public Vector2 Offset = Vector2.zero;	// Pixel offset of the strip from the top right corner
	public float Aspect = 1.3333f;		// Width/height of a sub-camera in the strip

	private bool ViewAll = false;
	private bool Showing = true;
	private int Made = 0;

	void Awake () {
		Instance = this;
	}

	static RoamingCameras Find () {
		if (Instance == null)
			Instance = FindObjectOfType<RoamingCameras> ();
		if (Instance == null)
			Debug.LogError ("No RoamingCameras in the scene");
		return Instance;
	}

	// Sub-camera at a world pose, optionally attached (following) an asset
	public static GameObject AddSubCamera (Vector3 Position, Quaternion Rotation, GameObject AttachTo) {
		RoamingCameras R = Find ();
		if (R == null)
			return null;
		GameObject G = R.AddCamera (Position, Rotation, null);
		if (AttachTo != null)
			R.Attach (G, AttachTo);
		return G;
	}

	// Sub-camera where the main camera is now
	public static GameObject AddSubCamera (GameObject AttachTo) {
		return AddSubCamera (Camera.main.transform.position, Camera.main.transform.rotation, AttachTo);
	}

	// Remove a sub-camera by name, or the newest with "last"
	public static void RemoveSubCamera (string Name) {
		RoamingCameras R = Find ();
		if (R == null || R.cameras.Count == 0)
			return;
		if (Name == "last") {
			R.RemoveCamera (R.cameras.Count - 1);
			return;
		}
		int i = R.cameras.FindIndex (x => x.Cam != null && x.Cam.name == Name);
		if (i == -1)
			Debug.Log ("No sub-camera named " + Name);
		else
			R.RemoveCamera (i);
	}

	// Position is local to LockTo when given (as saved by PerspectiveUI), else world
	public GameObject AddCamera (Vector3 Position, Quaternion Rotation, GameObject LockTo) {
		Made++;
		GameObject G = new GameObject ("SubCamera " + Made);
		Camera C = G.AddComponent<Camera> ();
		if (Camera.main != null) {
			C.fieldOfView = Camera.main.fieldOfView;
			C.cullingMask = Camera.main.cullingMask;
			C.nearClipPlane = Camera.main.nearClipPlane;
			C.farClipPlane = Camera.main.farClipPlane;
		}
		if (LockTo != null) {
			G.transform.SetParent (LockTo.transform, false);
			G.transform.localPosition = Position;
		} else
			G.transform.position = Position;
		G.transform.rotation = Rotation;

		SubCamera S = new SubCamera ();
		S.CamType = CameraType.PIPCam;
		S.Cam = G;
		S.SortCanvas = MakeSortCanvas (G);
		cameras.Add (S);

		if (LockTo != null)
			S.SortCanvas.GetComponent<SortButtons> ().FollowText.text = "Following: " + LockTo.name;

		Layout ();
		return G;
	}

	// A security camera feed (CameraSystem) as a sub-camera
	public GameObject AddFeed (string FeedName) {
		CameraFeed Feed = CameraSystem.instance != null ? CameraSystem.instance.GetFeed (FeedName) : null;
		if (Feed == null) {
			Debug.LogWarning ("No camera feed named " + FeedName);
			return null;
		}

		if (FeedCanvas == null) {
			GameObject CG = new GameObject ("SubCamera Feeds");
			CG.transform.SetParent (transform, false);
			FeedCanvas = CG.AddComponent<Canvas> ();
		}

		GameObject G = new GameObject (FeedName, typeof(RectTransform));
		G.transform.SetParent (FeedCanvas.transform, false);
		RawImage RI = G.AddComponent<RawImage> ();
		RI.material = new Material (Shader.Find ("UI/Default"));
		CameraSystemTexture CST = G.AddComponent<CameraSystemTexture> ();
		CST.Feed = Feed;

		SubCamera S = new SubCamera ();
		S.CamType = CameraType.SecurityCam;
		S.Cam = G;
		S.SortCanvas = MakeSortCanvas (G);
		cameras.Add (S);

		Layout ();
		return G;
	}

	GameObject MakeSortCanvas (GameObject Cam) {
		GameObject SC;
		if (SortPrefab != null) {
			SC = Instantiate (SortPrefab);
			SC.transform.SetParent (transform, false);
			SC.SetActive (true);
		} else {
			SC = new GameObject ("Sort " + Cam.name, typeof(RectTransform));
			SC.transform.SetParent (transform, false);
		}
		SortButtons SB = SC.GetComponent<SortButtons> ();
		if (SB == null)
			SB = SC.AddComponent<SortButtons> ();
		if (SB.FollowText == null)
			SB.FollowText = SC.AddComponent<Text> ();
		SB.Roaming = this;
		SB.Camera = Cam;
		SB.Index = cameras.Count;
		return SC;
	}

	void Attach (GameObject Cam, GameObject To) {
		Cam.transform.SetParent (To.transform, true);
		SubCamera S = cameras.Find (x => x.Cam == Cam);
		if (S != null)
			S.SortCanvas.GetComponent<SortButtons> ().FollowText.text = "Following: " + To.name;
	}

	public void RemoveCamera (int Index) {
		if (Index < 0 || Index >= cameras.Count)
			return;
		SubCamera S = cameras [Index];
		cameras.RemoveAt (Index);
		if (S.Cam != null)
			Destroy (S.Cam);
		if (S.SortCanvas != null)
			Destroy (S.SortCanvas);
		Layout ();
	}

	public void SortCameraUp (int Index) {
		if (Index <= 0 || Index >= cameras.Count)
			return;
		SubCamera S = cameras [Index];
		cameras [Index] = cameras [Index - 1];
		cameras [Index - 1] = S;
		Layout ();
	}

	public void SortCameraDown (int Index) {
		if (Index < 0 || Index >= cameras.Count - 1)
			return;
		SubCamera S = cameras [Index];
		cameras [Index] = cameras [Index + 1];
		cameras [Index + 1] = S;
		Layout ();
	}

	// Strip of cameras <-> all cameras tiled over the screen
	public void SwitchViewMode () {
		ViewAll = !ViewAll;
		Layout ();
	}

	public void ClearAllCameras () {
		while (cameras.Count > 0)
			RemoveCamera (cameras.Count - 1);
	}

	public void ToggleCameras (bool On) {
		Showing = On;
		Layout ();
	}

	void Update () {
		// Size and offset can be changed from outside (shares, panel moves)
		Layout ();
	}

	// Place every sub-camera (viewport rect or feed image anchors) and its sort canvas
	void Layout () {
		int Count = cameras.Count;
		int Cols = Mathf.CeilToInt (Mathf.Sqrt (Count));
		int Rows = Cols > 0 ? Mathf.CeilToInt ((float)Count / Cols) : 0;
		float MainDepth = Camera.main != null ? Camera.main.depth : 0f;

		for (int i = 0; i < Count; i++) {
			SubCamera S = cameras [i];
			Rect R;
			if (ViewAll) {
				R = new Rect ((float)(i % Cols) / Cols, 1f - (float)(i / Cols + 1) / Rows, 1f / Cols, 1f / Rows);
			} else {
				float H = CamScreenSize;
				float W = H * Aspect * Screen.height / Mathf.Max (1, Screen.width);
				R = new Rect (1f - W + Offset.x / Mathf.Max (1, Screen.width), 1f - (i + 1) * H + Offset.y / Mathf.Max (1, Screen.height), W, H);
			}

			if (S.Cam != null) {
				Camera C = S.Cam.GetComponent<Camera> ();
				if (C != null) {
					C.rect = R;
					C.depth = MainDepth + 1 + i;
					C.enabled = Showing;
				} else {
					Place (S.Cam, R);
					if (S.Cam.activeSelf != Showing)
						S.Cam.SetActive (Showing);
				}
			}
			if (S.SortCanvas != null) {
				Place (S.SortCanvas, R);
				if (S.SortCanvas.activeSelf != Showing)
					S.SortCanvas.SetActive (Showing);
				SortButtons SB = S.SortCanvas.GetComponent<SortButtons> ();
				if (SB != null)
					SB.Index = i;
			}
		}
	}

	static void Place (GameObject G, Rect R) {
		RectTransform RT = G.GetComponent<RectTransform> ();
		if (RT == null)
			return;
		RT.anchorMin = new Vector2 (R.x, R.y);
		RT.anchorMax = new Vector2 (R.xMax, R.yMax);
		RT.offsetMin = Vector2.zero;
		RT.offsetMax = Vector2.zero;
	}
}
