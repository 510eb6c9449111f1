/*
 * Lets the user place a GameObject by mouse and saves the result to a web server. StartPositioning
 * swaps in a preview material, hides the object and stores its scale and layer. Update then steps
 * through Waiting, Position (raycast onto CollideWith surfaces), Scale (distance to a temporary
 * adjustment plane) and Rotate (look at the plane hit), with a left click moving to the next
 * stage. ScaleOnly, MoveOnly and RotateOnly jump to one stage and set OneTaskOnly so the next
 * click finishes. PlaceComplete restores the object, clears ToPosition and starts a coroutine that
 * posts local position, rotation and scale.
 */
using UnityEngine;
using System.Collections;

public class DynamicObjectPlacement : MonoBehaviour {

	/// <summary>
	/// The plane gets this layer, but the Scale and Rotate raycasts use AdjustWith, so the plane is
	/// only hit if this layer is in that mask.
	/// </summary>
	public int AdjustmentLayerID = 9;
	public LayerMask CollideWith;
	public LayerMask AdjustWith;
	public GameObject ToPosition;

	public Material ObjectMaterial;
	public Material AdjustmentRotation;
	public Material AdjustmentScale;

	public GameObject EditorCameraParent;

	private Material OriginalObjectMaterial;
	private int OriginalLayer;
	GameObject LastOb;
	/// <summary>
	/// Renderer material from before StartPositioning, put back by PlaceComplete.
	/// </summary>
	Material Original;

	/// <summary>
	/// Tracks the last MakeVisible state so renderers are toggled only when the raycast result
	/// changes.
	/// </summary>
	bool Visible = true;

	Vector3 InitialScale = new Vector3(1, 1, 1);

	Camera OriginalCamera;

	public string Units = "m";

	string Adjustment = string.Empty;

	enum PosState {
		Position = 0,
		Scale,
		Rotate,
		Waiting
	};

	PosState CurrentState;

	/// <summary>
	/// True from StartPositioning until PlaceComplete clears ToPosition.
	/// </summary>
	public bool IsPositioning {
		get {
			if (ToPosition != null) {
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Ob must not be null. Resets OneTaskOnly, so a ScaleOnly, MoveOnly or RotateOnly call must
	/// come after this one.
	/// </summary>
	public void StartPositioning(GameObject Ob) {
		OneTaskOnly = false;

		ToPosition = Ob;

		if (ToPosition.GetComponent<Renderer>() != null) {
			Original = ToPosition.GetComponent<Renderer>().material;
			ToPosition.GetComponent<Renderer>().material = ObjectMaterial;
		}

		MakeVisible(Ob, false);
		Visible = false;

		InitialScale = ToPosition.transform.localScale;
		// Waiting lasts one frame, and Update then turns it into Position with OneTaskOnly
		// cleared. A single-stage call made before that frame replaces Waiting and so keeps
		// OneTaskOnly true.
		CurrentState = PosState.Waiting;

		OriginalLayer = ToPosition.layer;
		ToPosition.layer = 0;
	}

	/// <summary>
	/// Recurses through every descendant and only switches renderer.enabled, so colliders and
	/// scripts keep running.
	/// </summary>
	void MakeVisible(GameObject O, bool Vis) {
		if (O.GetComponent<Renderer>() != null) {
			O.GetComponent<Renderer>().enabled = Vis;
		}
		for (int i = 0; i < O.transform.childCount; i++) {
			MakeVisible(O.transform.GetChild(i).gameObject, Vis);
		}
	}

	// Use this for initialization
	void Start () {
	}
	
	GameObject AdjustmentPlane;
	bool OneTaskOnly = false;

	/// <summary>
	/// Needs ToPosition set. Parenting puts the plane at the object's pivot with its rotation.
	/// Unparenting keeps that world transform, so the plane no longer follows the object's later
	/// scaling.
	/// </summary>
	public void ScaleOnly() {
		OneTaskOnly = true;
		CurrentState = PosState.Scale;
		MakeVisible(ToPosition, true);

		AdjustmentPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);
		AdjustmentPlane.transform.parent = ToPosition.transform;
		AdjustmentPlane.transform.localPosition = Vector3.zero;
		AdjustmentPlane.transform.localScale = new Vector3(2, 2, 2);
		AdjustmentPlane.transform.localRotation = Quaternion.Euler(0, 0, 0);
		AdjustmentPlane.layer = AdjustmentLayerID;

		AdjustmentPlane.transform.parent = null;

		AdjustmentPlane.GetComponent<Renderer>().material = AdjustmentScale;

	}

	/// <summary>
	/// Creates no plane, and the object stays hidden until the Position raycast hits.
	/// </summary>
	public void MoveOnly() {
		OneTaskOnly = true;
		CurrentState = PosState.Position;
	}

	public void RotateOnly() {
		OneTaskOnly = true;
		CurrentState = PosState.Rotate;
		MakeVisible(ToPosition, true);

		AdjustmentPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);
		AdjustmentPlane.transform.parent = ToPosition.transform;
		AdjustmentPlane.transform.localPosition = Vector3.zero;
		AdjustmentPlane.transform.localScale = new Vector3(2, 2, 2);
		AdjustmentPlane.transform.localRotation = Quaternion.Euler(0, 0, 0);
		AdjustmentPlane.layer = AdjustmentLayerID;

		AdjustmentPlane.transform.parent = null;

		AdjustmentPlane.GetComponent<Renderer>().material = AdjustmentRotation;

	}
	
	// Update is called once per frame
	void Update () {
		if (ToPosition != null) {

			if (CurrentState == PosState.Waiting) {
				CurrentState = PosState.Position;
				OneTaskOnly = false;
				return;
			}

			// Takes the last of the first four children of EditorCameraParent whose viewport holds
			// the mouse, so that parent needs at least four Camera children. Falls back to
			// Camera.main.
			Camera C = null;
			for (int i = 0; i < 4; i++) {
				Camera TestCam = EditorCameraParent.transform.GetChild(i).GetComponent<Camera>();
				if (TestCam.pixelRect.Contains(Input.mousePosition)) {
					C = TestCam;
				}
			}

			if (C == null) {
				C = Camera.main;
			}


			if (CurrentState == PosState.Position) {
				RaycastHit hit;
				hit = new RaycastHit();
				Ray ray2 = C.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
				if (Physics.Raycast(ray2, out hit, 100, CollideWith)) {

					if (!Visible) {
						MakeVisible(ToPosition, true);
						Visible = true;
					}

					ToPosition.transform.position = hit.point;
					// The extra 90° turn about X maps the object's local up onto the forward axis,
					// so the object stands with its up axis along the surface normal.
					ToPosition.transform.rotation = Quaternion.LookRotation(hit.normal) * Quaternion.Euler(new Vector3(90, 0, 0));
					// Reapplied every frame, so the Position stage always shows the starting
					// scale.
					ToPosition.transform.localScale = InitialScale;

					if (Input.GetMouseButtonDown(0)) {

						if (OneTaskOnly) {
							PlaceComplete();
							return;
						}

						CurrentState = PosState.Scale;

						AdjustmentPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);
						AdjustmentPlane.transform.parent = ToPosition.transform;
						AdjustmentPlane.transform.localPosition = Vector3.zero;
						AdjustmentPlane.transform.localScale = new Vector3(2, 2, 2);
						AdjustmentPlane.transform.localRotation = Quaternion.Euler(0, 0, 0);
						AdjustmentPlane.layer = AdjustmentLayerID;

						AdjustmentPlane.transform.parent = null;

						AdjustmentPlane.GetComponent<Renderer>().material = AdjustmentScale;
						return;
					}

				} else {
					// The object is hidden while the cursor is off every CollideWith surface.
					if (Visible) {
						MakeVisible(ToPosition, false);
						Visible = false;
					}
				}
			}

			if (CurrentState == PosState.Scale) {
				RaycastHit hit;
				hit = new RaycastHit();
				Ray ray2 = C.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
				if (Physics.Raycast(ray2, out hit, 100, AdjustWith)) {

					float Multiplier;
					// The uniform scale is the distance from the pivot to the plane hit, at least
					// 0.2. A hit 1.5 units away gives a scale of (1.5, 1.5, 1.5), whatever
					// InitialScale was.
					Vector3 difference = ToPosition.transform.position - hit.point;

					Multiplier = difference.magnitude;
					if (Multiplier < 0.2f) { Multiplier = 0.2f; }

					ToPosition.transform.localScale = new Vector3(Multiplier, Multiplier, Multiplier);

					// Throws if ToPosition has no Renderer.
					Adjustment =
						ToPosition.GetComponent<Renderer>().bounds.size.x + " x " +
						ToPosition.GetComponent<Renderer>().bounds.size.y + " x " +
						ToPosition.GetComponent<Renderer>().bounds.size.z;

					if (Input.GetMouseButtonDown(0)) {
						if (OneTaskOnly) {
							PlaceComplete();
							return;
						}
						CurrentState = PosState.Rotate;
						// Reuses the same plane for the rotation stage and only changes its
						// material.
						AdjustmentPlane.GetComponent<Renderer>().material = AdjustmentRotation;
						return;
					}
				}
			}

			if (CurrentState == PosState.Rotate) {
				RaycastHit hit;
				hit = new RaycastHit();
				Ray ray2 = C.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
				if (Physics.Raycast(ray2, out hit, 100, AdjustWith)) {

					// Any click in Rotate ends placement.
					ToPosition.transform.LookAt(hit.point, ToPosition.transform.up);
					if (Input.GetMouseButtonDown(0)) {
						PlaceComplete();
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// para holds id, position, rotation and scale in that order, as built by PlaceComplete. yield
	/// waits until the request finishes before the reply is logged.
	/// </summary>
	IEnumerator SavePosition(object[] para) {
		Debug.Log("Saving Position Information");

		string ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebServerURL;

		WWWForm WF = new WWWForm();
		WF.AddField("id", (int)para[0]);
		WF.AddField("position", (string)para[1]);
		WF.AddField("rotation", (string)para[2]);
		WF.AddField("scale", (string)para[3]);

		WWW ws = new WWW("http://" + ServerName + "/api/setlocation.php", WF);
		yield return ws;
		Debug.Log("Saved Item Position - " + ws.text);
	}

	/// <summary>
	/// Vector3 and Quaternion strings are wrapped in parentheses, so this turns "(1, 2, 3)" into
	/// "1, 2, 3".
	/// </summary>
	string Shave(string S) {
		return S.Substring(1, S.Length - 2);
	}

	/// <summary>
	/// The values are read into Para before ToPosition is cleared, so the coroutine works from this
	/// snapshot. Throws if the object has no Identity.
	/// </summary>
	private void PlaceComplete() {
		OneTaskOnly = false;

		if (AdjustmentPlane != null) {
			Destroy(AdjustmentPlane);
			AdjustmentPlane = null;
		}

		if (ToPosition.GetComponent<Renderer>() != null) ToPosition.GetComponent<Renderer>().material = Original;

		ToPosition.layer = OriginalLayer;

		float MaxScale = Mathf.Max(ToPosition.transform.localPosition.x, ToPosition.transform.localPosition.y);

		Vector3 Pos = ToPosition.transform.localPosition;
		Quaternion Rot = ToPosition.transform.localRotation;
		Vector3 Scale = ToPosition.transform.localScale;

		object[] Para = new object[4];
		Para[0] = ToPosition.GetComponent<Identity>().ARDIID;
		Para[1] = Shave(Pos.ToString("R"));
		Para[2] = Shave(Rot.ToString("R"));
		Para[3] = Shave(Scale.ToString("R"));

		// Stops Update's work and makes IsPositioning false.
		ToPosition = null;

		StartCoroutine(SavePosition(Para));
	}
}
