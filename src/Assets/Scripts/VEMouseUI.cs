/*
 * Turns pointer clicks, controller presses and hovers over world objects into a selection, and
 * keeps a floating selection panel pinned on screen to the selected object. Update does most of
 * the work each frame: it rebuilds or repositions the panel, casts a ray from the pointer or
 * camera, and tells a click from a drag by pixel distance and a double click by time.
 * SetSelectedAsset is the single path that discards the old panel, notifies SelectedBehaviour
 * components and builds the new panel; Select, InteractWith and Interact reach it from other code.
 * Shared state includes the static Instance, the InteractLock and DisableSelection flags, and the
 * Interacting flag, which is kept paired with registration in Escapable. Start must run before the
 * static helpers are used, because it sets Instance, the camera and the fade timers.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VEMouseUI : MonoBehaviour, EscapableAction
{
	public GameObject UI_Mouse_Selection;
	public GameObject UI_Mouse_Point;
	public GameObject UI_Mouse_Information;
	public LayerMask ColliderLayer;
	/// <summary>
	/// Set to walker whenever SetSelectedAsset resolves the mode "Relationships", and to none
	/// otherwise. While it is walker, a click refocuses RelationshipDetails instead of opening a
	/// panel.
	/// </summary>
	public SpecialModes CurrentMode;
	/// <summary>
	/// Set by the last mouse click. When true, SelectedPositionOffset is added so the panel anchors
	/// to the clicked point instead of the bounds centre.
	/// </summary>
	public bool HasStretchModel;
	private CameraAndMovement Cam;
	/// <summary>
	/// Paired with DoubleClickTimer: a second click on this same Identity within 0.5 seconds counts
	/// as a double click.
	/// </summary>
	private Identity DoubleClickItem;
	private LinearTimer MouseHover;
	public Camera PrimaryCamera;
	private GameObject Target;
	private Interactor Int;
	private bool Interacting;
	private Identity Ident;
	private Identity OldIdent;
	private LinearTimer OptionFade;
	private DisplayModeBase DMB;
	private AdditionalUIData[] AdditionalData;
	private SharedVariable[] HoverProperties;
	private Quaternion OriginRot;
	private Quaternion DestinationRot;
	private GameObject SelectedObject;
	public static GameObject FadedObject;
	/// <summary>
	/// While true, SetSelectedAsset destroys any panel and forces ShowUI off, and Update keeps
	/// calling it so no panel survives.
	/// </summary>
	public static bool DisableSelection;
	public static VEMouseUI Instance;
	/// <summary>
	/// Blocks InteractWith, Interact and SetSelectedAsset entirely; SetSelectedAsset still tears
	/// down the panel for DisableSelection before it checks this lock.
	/// </summary>
	private bool InteractLock;
	/// <summary>
	/// Set by HideControls: selections are still recorded, but no panel is built until ShowControls
	/// clears it.
	/// </summary>
	private bool UIInhibited;
	private Rect PopupRect;
	private Rect SubMenuRect;
	private float PopupY;
	private Vector3 InitialClickPoint;
	private Camera Camx;
	public Identity SelectedAsset;
	private GameObject SelectionUI;
	private GameObject PropertyUI;
	private Identity LastIdent;
	private bool Nonphysical;
	private SpecialModes WasSpecialMode;
	/// <summary>
	/// The mouse raycast reaches Distance * 4, so 40 units by default.
	/// </summary>
	public float Distance = 10f;
	public float ZoomLevel = 1f;
	/// <summary>
	/// The world point the panel follows: the object position plus NonphysicalOffset, plus
	/// SelectedPositionOffset for stretch models.
	/// </summary>
	public Vector3 SelectedPosition = Vector3.zero;
	public Vector3 SelectedPositionOffset = Vector3.zero;
	private float DoubleClickTimer = -1f;
	/// <summary>
	/// Fade timer of 0.5 seconds, driven up on selection and down when the interaction ends.
	/// </summary>
	private LinearTimer Tmr = new LinearTimer(0.5f);
	private System.Collections.Generic.List<int> Taps = new System.Collections.Generic.List<int>();
	private Vector3 LockPosition = new Vector3(0f, 0f, 0f);
	private int ActiveInteraction = -1;
	/// <summary>
	/// Bounds centre minus object position from CalculateOffset; it stays zero for objects that
	/// have their own Renderer.
	/// </summary>
	private Vector3 NonphysicalOffset = Vector3.zero;
	/// <summary>
	/// The corner the panel currently extends toward. It is reset to topright on each new
	/// selection, and FitUIOnScreen flips it near the canvas edges.
	/// </summary>
	private UIPosition UIPositionBase = UIPosition.topright;
	private float OriginalScrollX = -1f;

	public enum SpecialModes
	{
		none = 0,
		walker = 1,
	}

	private enum UIPosition
	{
		topleft = 0,
		topright = 1,
		bottomleft = 2,
		bottomright = 3,
	}

	public void Select(GameObject GO, string Mode = "Values", bool ShowUI = true)
	{
		InteractWith(GO, Mode, ShowUI);
	}

	/// <summary>
	/// Returns the object last positioned by CenterOnGameObject, which is updated only while a
	/// panel exists, so it can differ from SelectedAsset.
	/// </summary>
	public static GameObject GetSelectedObject()
	{
		if (Instance != null)
			return Instance.SelectedObject;
		return null;
	}

	public bool HasSelection
	{
		get { return SelectedAsset != null; }
	}

	/// <summary>
	/// Dereferences Instance, so it needs Start or Update to have run first.
	/// </summary>
	public static void SetInteractLock(bool val)
	{
		Instance.InteractLock = val;
	}

	public static bool GetInteractLock()
	{
		return Instance.InteractLock;
	}

	public static void Interact(GameObject G)
	{
		// InteractWith checks the lock again, so this check only skips the call.
		if (!Instance.InteractLock)
			Instance.InteractWith(G, "Values", true);
	}

	public static bool IsVR()
	{
		// When true, Update takes the VR branch, where a single press acts on the hit object at
		// once.
		return UnityEngine.XR.XRDevice.isPresent;
	}

	/// <summary>
	/// Only the panel is removed; SelectedAsset stays set so ShowControls can rebuild the panel.
	/// </summary>
	public void HideControls()
	{
		if (SelectionUI != null)
		{
			Destroy(SelectionUI);
			SelectionUI = null;
		}
		UIInhibited = true;
	}

	public void ShowControls()
	{
		UIInhibited = false;
		// SelectionUI is null after HideControls, so SetSelectedAsset does not take its early
		// return for an unchanged selection and builds the panel again.
		if (SelectedAsset != null)
			SetSelectedAsset(SelectedAsset, "Default", true);
		else
			SetSelectedAsset(null, "Default", true);
	}

	public GameObject GetSelection()
	{
		if (SelectedAsset == null)
			return null;
		return SelectedAsset.gameObject;
	}

	public void InteractWith(GameObject G, string Mode = "Values", bool ShowUI = true)
	{
		if (Instance.InteractLock)
			return;

		// A null object clears the selection without touching Escapable or the timers.
		if (G == null)
		{
			ShaderHistory.Remove(G, this, true);
			Ident = null;
			Interacting = false;
			SetSelectedAsset(null, "Default", true);
			return;
		}

		Debug.Log("Interacting With " + G.name);
		ShaderHistory.Show(G, this, true, 500);
		if (Interacting)
			Escapable.RemoveEscapable(this);

		Target = G;
		LockPosition = G.transform.position;
		Ident = Target.GetComponent<Identity>();
		if (Ident == null)
		{
			Int = null;
			Ident = null;
		}
		else
		{
			OldIdent = Ident;
		}
		Target = G;
		// An Interactor is created even when the object has no Identity.
		Int = new Interactor(Target);
		CalculateOffset(G);
		if (HasStretchModel)
			SelectedPosition = G.transform.position + NonphysicalOffset + SelectedPositionOffset;
		else
			SelectedPosition = G.transform.position + NonphysicalOffset;

		// Selection goes through SetSelectedAsset, so the lock, broadcast and panel rules there
		// also apply to programmatic selections.
		SetSelectedAsset(G.GetComponent<Identity>(), Mode, ShowUI);
		Interacting = true;
		Escapable.AddEscapable(this, true);
		if (Tmr == null)
		{
			Tmr = new LinearTimer(0.5f);
			Tmr.Start();
		}
		Tmr.Upwards();
		OptionFade.Upwards();
		if (MouseHover != null)
			MouseHover.Downwards();

		// Turns the camera toward the target only to read the resulting rotation, with roll
		// removed, then restores it, so the camera does not visibly move here.
		OriginRot = PrimaryCamera.transform.rotation;
		PrimaryCamera.transform.LookAt(Target.transform, PrimaryCamera.transform.up);
		DestinationRot = PrimaryCamera.transform.rotation;
		Vector3 euler = DestinationRot.eulerAngles;
		DestinationRot = Quaternion.Euler(new Vector3(euler.x, euler.y, 0f));
		PrimaryCamera.transform.rotation = OriginRot;

		foreach (SelectedBehaviour behaviour in G.GetComponents<SelectedBehaviour>())
			behaviour.AssetSelected();
	}

	private void Start()
	{
		Instance = this;
		DisableSelection = false;
		// In VR the active VR camera is preferred; Camera.main is the fallback when nothing is
		// assigned.
		if (VRCameraState.VREnabled)
			PrimaryCamera = VRCameraState.ActiveCam;
		if (PrimaryCamera == null)
			PrimaryCamera = Camera.main;

		Tmr = new LinearTimer(0.5f);
		OptionFade = new LinearTimer(0.5f);
		Cam = PrimaryCamera.GetComponent<CameraAndMovement>();
		// The movement component may sit on the camera itself or on its parent rig.
		if (Cam == null && PrimaryCamera.transform.parent != null)
			Cam = PrimaryCamera.transform.parent.GetComponent<CameraAndMovement>();

		if (Screen.dpi > 150f)
			ZoomLevel = 1.25f;
	}

	/// <summary>
	/// Unlike Escaped, this leaves AdditionalData active and keeps Ident and Int set.
	/// </summary>
	private void EndInteraction()
	{
		Interacting = false;
		Escapable.RemoveEscapable(this);
		OptionFade.Downwards();
		Taps.Clear();
		Target = null;
		Tmr.Downwards();
	}

	/// <summary>
	/// Maps a world point to canvas-local coordinates whose origin is the canvas centre. For
	/// example, on a 1920-pixel-wide screen with an 800-wide canvas, screen x 1440 gives 0.75 * 800
	/// - 400 = 200. The cam argument is not read; projection always uses Instance.PrimaryCamera.
	/// The returned z is depth, which is negative behind the camera.
	/// </summary>
	public static Vector3 GetScreenPosition(Vector3 position, Canvas canvas, Camera cam)
	{
		RectTransform canvasRect = canvas.GetComponent<RectTransform>();
		Vector3 screenPoint = Instance.PrimaryCamera.WorldToScreenPoint(position);
		float width = canvasRect.sizeDelta.x;
		float height = canvasRect.sizeDelta.y;
		float relativeX = screenPoint.x / Screen.width;
		float relativeY = screenPoint.y / Screen.height;
		return new Vector3(width * relativeX - width / 2f, relativeY * height - height / 2f, screenPoint.z);
	}

	public GameObject GetSelectionUI()
	{
		return SelectionUI;
	}

	public static GameObject GetSelectedUI()
	{
		return Instance.GetSelectionUI();
	}

	/// <summary>
	/// AssetUnselected is not called here. Clearing LastIdent makes the next SetSelectedAsset for
	/// the same asset rebuild the panel.
	/// </summary>
	public void Deselect()
	{
		if (SelectionUI != null)
			Destroy(SelectionUI);
		if (SelectedAsset != null)
			ShaderHistory.Remove(SelectedAsset.gameObject, this, true);
		SelectedAsset = null;
		SelectionUI = null;
		Ident = null;
		LastIdent = null;
	}

	private void CenterOnGameObject(GameObject GU, GameObject G)
	{
		// Camx is only forwarded to GetScreenPosition, which does not read it.
		if (Camx == null)
			Camx = Camera.main;
		if (GU == null)
			return;

		if (HasStretchModel)
			SelectedPosition = G.transform.position + NonphysicalOffset + SelectedPositionOffset;
		else
			SelectedPosition = G.transform.position + NonphysicalOffset;

		Vector3 screenPosition = GetScreenPosition(SelectedPosition, GU.transform.parent.GetComponent<Canvas>(), Camx);
		RectTransform rect = GU.GetComponent<RectTransform>();
		rect.transform.localPosition = new Vector3(screenPosition.x, screenPosition.y, 0f);
		// Hides the panel while the anchor point is behind the camera, where the projected
		// position would be mirrored.
		GU.SetActive(screenPosition.z > 0f);
		SelectedObject = G;
	}

	/// <summary>
	/// Depth-first pre-order search over the transform tree, starting with Parent itself. It
	/// returns the first name match, or null if there is none.
	/// </summary>
	private GameObject FindAssetNamed(string Name, GameObject Parent)
	{
		if (Parent.name == Name)
			return Parent;
		for (int index = 0; index < Parent.transform.childCount; index++)
		{
			GameObject found = FindAssetNamed(Name, Parent.transform.GetChild(index).gameObject);
			if (found != null)
				return found;
		}
		return null;
	}

	/// <summary>
	/// Merges the world bounds of every Renderer below G. For example, renderers spanning x from -1
	/// to 3 under an object at x 0 give an offset x of 1. With no renderers, the ±99999 sentinels
	/// leave max.x below min.x, and the offset is zero.
	/// </summary>
	private void CalculateOffset(GameObject G)
	{
		Vector3 min = new Vector3(99999f, 99999f, 99999f);
		Vector3 max = new Vector3(-99999f, -99999f, -99999f);
		foreach (Renderer renderer in G.GetComponentsInChildren<Renderer>())
		{
			Bounds bounds = renderer.bounds;
			if (bounds.min.x < min.x)
				min.x = bounds.min.x;
			if (bounds.max.x > max.x)
				max.x = bounds.max.x;
			if (bounds.min.z < min.z)
				min.z = bounds.min.z;
			if (bounds.max.z > max.z)
				max.z = bounds.max.z;
			if (bounds.min.y < min.y)
				min.y = bounds.min.y;
			if (bounds.max.y > max.y)
				max.y = bounds.max.y;
		}
		NonphysicalOffset = max.x < min.x ? Vector3.zero : new Vector3((max.x + min.x) / 2f, (max.y + min.y) / 2f, (max.z + min.z) / 2f) - G.transform.position;
	}

	/// <summary>
	/// Order matters: the DisableSelection teardown comes first, then the lock check, the broadcast
	/// (sent even when the selection is unchanged), the same-selection early return,
	/// AssetUnselected on the previous asset, and finally the panel rebuild.
	/// </summary>
	public void SetSelectedAsset(Identity ID, string Mode = "Default", bool ShowUI = true)
	{
		if (DisableSelection)
		{
			ShowUI = !DisableSelection;
			if (SelectionUI != null)
			{
				Destroy(SelectionUI);
				SelectionUI = null;
			}
		}
		if (InteractLock)
			return;

		if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting && ID != null)
		{
			CollabConnection.Instance.BroadcastToGroup("SelectAsset^#" + ID.ARDIID);
			Debug.Log("Broadcasting: BROADCAST^SelectAsset^#" + ID.ARDIID);
		}
		// Reselecting the current asset while its panel exists does nothing, so the per-frame
		// calls from Update are cheap.
		if (ID == LastIdent && SelectionUI != null)
			return;

		if (LastIdent != null && LastIdent != ID)
		{
			foreach (SelectedBehaviour behaviour in LastIdent.gameObject.GetComponents<SelectedBehaviour>())
				behaviour.AssetUnselected();
		}
		LastIdent = ID;

		if (SelectionUI != null)
		{
			Destroy(SelectionUI);
			SelectionUI = null;
		}
		if (ID == null)
		{
			Ident = null;
			SelectedAsset = null;
			return;
		}

		// "Default" resolves from the current mode. "Relationships" switches to walker mode and
		// never shows the panel.
		if (Mode == "Default")
		{
			if (CurrentMode == SpecialModes.walker)
				Mode = "Relationships";
			else
				Mode = "Values";
		}
		if (Mode == "Relationships")
		{
			CurrentMode = SpecialModes.walker;
			ShowUI = false;
		}
		else
		{
			CurrentMode = SpecialModes.none;
		}
		UIPositionBase = UIPosition.topright;

		GameObject selected = ID.gameObject;
		NonphysicalOffset = Vector3.zero;
		Nonphysical = false;
		// A root without its own Renderer is treated as nonphysical, and the panel anchors to the
		// centre of its children's bounds.
		if (selected.GetComponent<Renderer>() == null)
		{
			CalculateOffset(selected);
			Nonphysical = true;
		}
		if (UIInhibited)
			ShowUI = false;
		// SelectedAsset is set before the ShowUI check, so hidden selections are still remembered.
		SelectedAsset = ID;

		if (!ShowUI)
			return;

		// Clones the template panel under the template's own canvas parent, which
		// CenterOnGameObject needs to find the Canvas.
		SelectionUI = Instantiate<GameObject>(UI_Mouse_Selection);
		SelectionUI.transform.SetParent(UI_Mouse_Selection.transform.parent, false);
		SelectionUI.SetActive(true);
		SelectionUI.GetComponent<NewUIMode>().Ident = Ident;
		CenterOnGameObject(SelectionUI, selected);
		foreach (SelectedBehaviour behaviour in selected.gameObject.GetComponents<SelectedBehaviour>())
			behaviour.AssetSelected();

		GameObject element = FindAssetNamed("AssetName", SelectionUI);
		Text label = element.GetComponent<Text>();
		label.text = ID.Name;
		element = FindAssetNamed("AssetTag", SelectionUI);
		label = element.GetComponent<Text>();
		label.text = ID.TagName;
		// With no tag text, the tag label is removed and the name area is compacted. For example,
		// an 80-high NameTag becomes 52 high, and ViewOptions moves down by 20.
		if (label.text == string.Empty)
		{
			Destroy(element);
			GameObject part = FindAssetNamed("NameTag", SelectionUI);
			RectTransform rect = part.GetComponent<RectTransform>();
			float shift = rect.sizeDelta.y * 0.25f;
			rect.sizeDelta = new Vector2(rect.sizeDelta.x, rect.sizeDelta.y * 0.65f);
			part = FindAssetNamed("AssetName", SelectionUI);
			rect = part.GetComponent<RectTransform>();
			rect.offsetMin = new Vector2(10f, 10f);
			rect.offsetMax = new Vector2(-10f, -10f);
			part = FindAssetNamed("ViewOptions", SelectionUI);
			part.GetComponent<RectTransform>().Translate(0f, -shift, 0f);
			NewUIMode layout = SelectionUI.GetComponent<NewUIMode>();
			layout.Values.transform.Translate(0f, 10f, 0f);
			layout.RelList.transform.Translate(0f, 10f, 0f);
			layout.Actions.transform.Translate(0f, 10f, 0f);
		}

		// The Identity is assigned only after the layout edits, just before the mode change.
		NewUIMode uiMode = SelectionUI.GetComponent<NewUIMode>();
		uiMode.Ident = ID;
		uiMode.ChangeUIMode(Mode);
	}

	private void ShowProperties()
	{
		// Requires a live panel; it throws if SelectionUI is null.
		NewUIMode uiMode = SelectionUI.GetComponent<NewUIMode>();
		uiMode.ChangeUIMode("Values");
	}

	/// <summary>
	/// Approximates the panel as a 350 by 100 rectangle in canvas coordinates, shifted left by 200
	/// or down by 100 for the corner it extends toward. For example, topright at x 100 gives xMax
	/// 450, which is over 400, so the panel flips to topleft. A left edge below -250 flips it back
	/// to the right.
	/// </summary>
	private void FitUIOnScreen()
	{
		if (SelectionUI == null)
			return;

		RectTransform rect = SelectionUI.GetComponent<RectTransform>();
		float width = 350f;
		Rect area = new Rect(rect.localPosition.x, rect.localPosition.y, width, 100f);
		if (UIPositionBase == UIPosition.topleft)
			area = new Rect(rect.localPosition.x - 200f, rect.localPosition.y, width, 100f);
		if (UIPositionBase == UIPosition.bottomleft)
			area = new Rect(rect.localPosition.x - 200f, rect.localPosition.y - 100f, width, 100f);
		if (UIPositionBase == UIPosition.bottomright)
			area = new Rect(rect.localPosition.x, rect.localPosition.y - 100f, width, 100f);

		if (area.xMax > 400f)
		{
			if (UIPositionBase == UIPosition.bottomright)
				ChangeUIPosition(UIPosition.bottomleft);
			if (UIPositionBase == UIPosition.topright)
				ChangeUIPosition(UIPosition.topleft);
		}
		if (area.xMin < -600f + width)
		{
			if (UIPositionBase == UIPosition.bottomleft)
				ChangeUIPosition(UIPosition.bottomright);
			if (UIPositionBase == UIPosition.topleft)
				ChangeUIPosition(UIPosition.topright);
		}
	}

	/// <summary>
	/// The root is always mirrored. Children are mirrored only if their names are listed, which
	/// undoes the root mirror for those elements so their contents keep reading the right way, and
	/// their pivot is moved to the new side. A Scrollbar is moved between x 0 and -218 instead of
	/// being scaled. Every child is visited whatever its name.
	/// </summary>
	private void FlipIt(bool horiz, bool vert, GameObject target, bool Force = true)
	{
		bool flip = Force;
		bool adjustPivot = false;
		if (!flip)
		{
			switch (target.name)
			{
				case "NameTag":
				case "Relationships":
				case "Values":
				case "Actions":
				case "ViewOptions":
				case "UpLocation":
					flip = true;
					adjustPivot = true;
					break;
				case "Scrollbar":
					RectTransform bar = target.GetComponent<RectTransform>();
					if (bar.anchoredPosition.x == 0f)
						bar.anchoredPosition = new Vector2(-218f, bar.anchoredPosition.y);
					else
						bar.anchoredPosition = new Vector2(0f, bar.anchoredPosition.y);
					break;
			}
		}

		if (flip)
		{
			RectTransform rect = target.GetComponent<RectTransform>();
			if (horiz)
			{
				if (vert)
					rect.localScale = new Vector3(-rect.localScale.x, -rect.localScale.y, rect.localScale.z);
				else
					rect.localScale = new Vector3(-rect.localScale.x, rect.localScale.y, rect.localScale.z);

				if (adjustPivot)
				{
					if (rect.localScale.x < 0f)
						rect.pivot = new Vector2(1f, 0.5f);
					else
						rect.pivot = new Vector2(0f, 0.5f);
				}
			}
			else
			{
				rect.localScale = new Vector3(rect.localScale.x, -rect.localScale.y, rect.localScale.z);
			}
		}

		for (int index = 0; index < target.transform.childCount; index++)
			FlipIt(horiz, vert, target.transform.GetChild(index).gameObject, false);
	}

	private void ChangeUIPosition(UIPosition P)
	{
		if (P == UIPositionBase)
			return;

		// The defaults describe topright, which has no case of its own below.
		bool wasTop = true;
		bool isTop = true;
		bool wasRight = true;
		bool isRight = true;
		switch (UIPositionBase)
		{
			case UIPosition.bottomleft:
				wasTop = false;
				wasRight = false;
				break;
			case UIPosition.bottomright:
				wasTop = false;
				wasRight = true;
				break;
			case UIPosition.topleft:
				wasTop = true;
				wasRight = false;
				break;
		}
		switch (P)
		{
			case UIPosition.bottomleft:
				isTop = false;
				isRight = false;
				break;
			case UIPosition.bottomright:
				isTop = false;
				isRight = true;
				break;
			case UIPosition.topleft:
				isTop = true;
				isRight = false;
				break;
		}
		if (wasTop == isTop && wasRight == isRight)
			return;

		// Mirrors only the axes that changed, so a move from topright to bottomright flips only
		// vertically.
		FlipIt(wasRight != isRight, wasTop != isTop, SelectionUI, true);
		UIPositionBase = P;
	}

	private void Update()
	{
		if (Instance == null)
			Instance = this;
		// These two checks keep the panel in step with DisableSelection: remove it while selection
		// is disabled, and rebuild it once selection is allowed again.
		if (DisableSelection && SelectedAsset != null && SelectionUI != null)
			SetSelectedAsset(SelectedAsset, "Default", true);
		if (!DisableSelection && SelectedAsset != null && SelectionUI == null)
			SetSelectedAsset(SelectedAsset, "Default", true);

		if (Scenario.Instance != null)
		{
			// Scenario zoom objectives are judged from this object's local z: below -50 counts as
			// zoomed out, above -20 as zoomed in.
			if (Scenario.getCurrentObjectiveAction() == "ZoomedOut" && transform.localPosition.z < -50f)
				Scenario.ActionComplete("ZoomedOut");
			if (Scenario.getCurrentObjectiveAction() == "ZoomedIn" && transform.localPosition.z > -20f)
				Scenario.ActionComplete("ZoomedIn");
		}

		if (Tmr != null)
			Tmr.Update();
		if (OptionFade != null)
			OptionFade.Update();
		if (MouseHover != null)
		{
			MouseHover.Update();
			// The hover timer is dropped once it has fully faded to low.
			if (MouseHover.State == Timer.TimerState.low)
				MouseHover = null;
		}

		// When leaving walker mode, LastIdent is cleared so SetSelectedAsset cannot take its
		// same-selection return and rebuilds the panel in Values mode.
		if (CurrentMode == SpecialModes.none && WasSpecialMode != SpecialModes.none)
		{
			Identity previous = LastIdent;
			LastIdent = null;
			SetSelectedAsset(previous, "Default", true);
		}
		WasSpecialMode = CurrentMode;
		if (SelectedAsset != null)
		{
			CenterOnGameObject(SelectionUI, SelectedAsset.gameObject);
			FitUIOnScreen();
		}

		bool keepTarget = false;
		RaycastHit hit;
		Ray ray;
		bool overUI = false;
		Vector3 pointer = Input.mousePosition;
		// The controller button casts along the camera's forward axis and walks up the parents to
		// the nearest Identity. The frame then continues into the mouse logic below with that same
		// ray.
		if (Input.GetButtonDown("AButton"))
		{
			Debug.Log("Controller button pressed");
			hit = default(RaycastHit);
			ray = new Ray(PrimaryCamera.transform.position, PrimaryCamera.transform.forward);
			GameObject hitObject = InteriorRaycast.Cast(ray, 1000f);
			if (hitObject != null)
			{
				GameObject current = hitObject;
				Identity identity = current.GetComponent<Identity>();
				while (identity == null && current != null)
				{
					if (current.transform.parent != null)
					{
						current = current.transform.parent.gameObject;
						identity = current.GetComponent<Identity>();
					}
					else
					{
						break;
					}
				}
				if (identity != null)
				{
					SetSelectedAsset(identity.Follow(), "Default", true);
					DoubleClickItem = identity;
					DoubleClickTimer = Time.time;
					if (current != null)
						scriptperspective.Standalone(current, "auto");
				}
			}
		}
		else
		{
			hit = default(RaycastHit);
			ray = PrimaryCamera.ScreenPointToRay(pointer);
			// Over a UI element, world picking is skipped for this frame.
			if (EventSystem.current.IsPointerOverGameObject())
				overUI = true;
		}

		if (!overUI)
		{
			GameObject hitObject = InteriorRaycast.Cast(ray, Distance * 4f, ColliderLayer);
			if (hitObject != null)
			{
				// In VR, a press on a hit object either runs its first interaction or, when it has
				// none, opens a perspective. For a Secondary identity, the perspective opens on
				// the nearest ancestor with a non-Secondary Identity. The frame always ends here
				// once something is hit.
				if (IsVR())
				{
					if (Input.GetMouseButtonDown(0))
					{
						if (Interacting)
							Escapable.RemoveEscapable(this);
						Target = hitObject;
						Int = new Interactor(Target);
						keepTarget = true;
						Ident = Target.GetComponent<Identity>();
						if (Ident == null)
						{
							Int = null;
							Ident = null;
							Debug.Log("No Identity Component Found!");
						}
						else
						{
							Ident = Ident.Follow();
							OldIdent = Ident;
						}
						if (Int == null)
							return;
						if (Int.Interactions.Count == 0)
						{
							GameObject focus = Ident.gameObject;
							if (Ident.Secondary)
							{
								while (focus != null)
								{
									focus = focus.transform.parent.gameObject;
									Identity parentIdentity = focus.GetComponent<Identity>();
									if (parentIdentity != null && !parentIdentity.Secondary)
										break;
								}
							}
							if (focus != null)
								scriptperspective.Standalone(focus, "auto");
						}
						else
						{
							Int.Interact(Int.Interactions[0]);
						}
					}
					return;
				}

				// Shift-clicks are ignored, so they stay free for other controls.
				if (Input.GetMouseButtonDown(0) && !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
					InitialClickPoint = pointer;

				if (Input.GetMouseButtonUp(0) && !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
				{
					// For stretch models, a back ray cast from twice the hit distance finds where
					// the ray exits the collider. The anchor is then placed 0.5 units inside the
					// surface along the through direction, and is stored relative to the object.
					if (hitObject.GetComponent<StretchModel>() != null)
					{
						HasStretchModel = true;
						Collider collider = hitObject.GetComponent<Collider>();
						if (collider.Raycast(ray, out hit, float.PositiveInfinity))
						{
							Ray backRay = default(Ray);
							backRay.origin = ray.origin + ray.direction * (Vector3.Distance(ray.origin, hit.point) * 2f);
							backRay.direction = -ray.direction;
							SelectedPosition = hit.point;
							SelectedPositionOffset = SelectedPosition - hitObject.transform.position;
							RaycastHit backHit;
							if (collider.Raycast(backRay, out backHit, Vector3.Distance(ray.origin, backRay.origin)))
							{
								Vector3 through = backHit.point - hit.point;
								through.Normalize();
								SelectedPosition = hit.point + 0.5f * through;
								SelectedPositionOffset = SelectedPosition - hitObject.transform.position;
							}
						}
					}
					else
					{
						SelectedPosition = hitObject.transform.position;
						HasStretchModel = false;
					}

					// Click tolerance is one tenth of the screen dpi, for example 16 pixels at 160
					// dpi, with 2 pixels when dpi is 10 or less. A larger release movement counts
					// as a drag and selects nothing.
					float clickTolerance = 2f;
					if (Screen.dpi > 10f)
						clickTolerance = Screen.dpi / 10f;

					if ((InitialClickPoint - pointer).magnitude < clickTolerance)
					{
						if (Interacting)
							Escapable.RemoveEscapable(this);
						Target = hitObject;
						Int = new Interactor(Target);
						keepTarget = true;
						Ident = Target.GetComponent<Identity>();
						if (Ident == null)
						{
							Int = null;
							Ident = null;
							Debug.Log("No Identity Component Found!");
						}
						else
						{
							Ident = Ident.Follow();
							OldIdent = Ident;
						}
						if (Ident != null)
							SetSelectedAsset(Ident, "Default", true);
						else
							HoverProperties = null;

						// In walker mode a click only refocuses the relationship view; no
						// interaction starts.
						if (CurrentMode == SpecialModes.walker)
						{
							RelationshipDetails details = DataCore.GetCore().GetComponent<RelationshipDetails>();
							details.RefocusOn(Target, Vector3.zero);
							return;
						}

						Interacting = true;
						LockPosition = hit.point;
						// A second click on the same Identity within 0.5 seconds runs its first
						// interaction, or opens a perspective when there is none, then resets the
						// double-click state.
						if (DoubleClickItem == Ident)
						{
							if (Time.time - DoubleClickTimer < 0.5f)
							{
								if (Int == null || Int.Interactions == null)
									return;
								if (Int.Interactions.Count == 0)
								{
									GameObject focus = Ident.gameObject;
									if (focus != null)
										scriptperspective.Standalone(focus, "auto");
								}
								else
								{
									Int.Interact(Int.Interactions[0]);
								}
								Interacting = false;
								Ident = null;
								DoubleClickTimer = -1f;
								DoubleClickItem = null;
								return;
							}
							DoubleClickTimer = Time.time;
						}
						else
						{
							DoubleClickItem = Ident;
							DoubleClickTimer = Time.time;
						}

						if (Ident == null)
							Debug.LogError("No Identity Found!");
						Escapable.AddEscapable(this, true);
						// Panels contributed by the previous selection are cancelled before the
						// new object's AdditionalUIData are activated. A failure here, such as a
						// missing Ident, is only logged.
						if (AdditionalData != null)
						{
							foreach (AdditionalUIData data in AdditionalData)
								data.Cancel();
							AdditionalData = null;
						}
						try
						{
							AdditionalData = Ident.gameObject.GetComponents<AdditionalUIData>();
							if (AdditionalData != null)
							{
								foreach (AdditionalUIData data in AdditionalData)
									data.Activate();
							}
						}
						catch (Exception ex)
						{
							Debug.Log(ex.Message);
						}

						if (Tmr == null)
						{
							Tmr = new LinearTimer(0.5f);
							Tmr.Start();
						}
						Tmr.Upwards();
						OptionFade.Upwards();
						if (MouseHover != null)
							MouseHover.Downwards();
						if (Target == null)
							Debug.Log("TARGET IS NULL");

						OriginRot = PrimaryCamera.transform.rotation;
						try
						{
							PrimaryCamera.transform.LookAt(Target.transform, PrimaryCamera.transform.up);
						}
						catch (Exception ex)
						{
							Debug.Log("WTF.... " + ex.Message);
						}
						DestinationRot = PrimaryCamera.transform.rotation;
						Vector3 euler = DestinationRot.eulerAngles;
						DestinationRot = Quaternion.Euler(new Vector3(euler.x, euler.y, 0f));
						PrimaryCamera.transform.rotation = OriginRot;
						return;
					}
				}
				else
				{
					// Any frame without a qualifying release is treated as hover. It gathers the
					// SharedVariable components of the hovered Identity and raises the 0.3-second
					// hover timer, then returns before the hover timer is lowered at the end of
					// the frame.
					if (hitObject != null && !Interacting)
					{
						if (!Input.GetMouseButton(0))
						{
							Target = hitObject;
							Ident = Target.GetComponent<Identity>();
							if (Ident == null)
							{
								Int = null;
								Ident = null;
							}
							else
							{
								Ident = Ident.Follow();
							}
							if (OldIdent != Ident || Ident != null)
							{
								if (Ident != null)
									HoverProperties = Ident.gameObject.GetComponents<SharedVariable>();
								if (HoverProperties != null && HoverProperties.Length == 0)
									HoverProperties = null;
							}
							else
							{
								HoverProperties = null;
							}
							if (MouseHover == null)
							{
								MouseHover = new LinearTimer(0.3f);
								MouseHover.Start();
							}
							else
							{
								MouseHover.Upwards();
							}
						}
						else
						{
							Target = hitObject;
						}
					}
					else if (!Interacting)
					{
						Tmr.Downwards();
						if (MouseHover != null)
							MouseHover.Downwards();
					}
					else
					{
						keepTarget = true;
					}
					return;
				}
			}
			else if (Interacting)
			{
				keepTarget = true;
			}
			// A released drag keeps the current target rather than ending the interaction.
			if (Target != null)
				keepTarget = true;
		}
		else if (!Interacting)
		{
			Target = null;
			if (MouseHover != null)
				MouseHover.Downwards();
			Tmr.Downwards();
		}
		else
		{
			keepTarget = true;
		}

		// When nothing was kept this frame, the interaction ends: the Escapable registration is
		// removed and the fades are lowered.
		if (!keepTarget)
		{
			if (Interacting)
			{
				Interacting = false;
				Escapable.RemoveEscapable(this);
			}
			Target = null;
			Int = null;
			Ident = null;
			Tmr.Downwards();
			if (OptionFade != null)
				OptionFade.Downwards();
		}
		if (MouseHover != null)
			MouseHover.Downwards();
	}

	/// <summary>
	/// Runs when Escapable dispatches this action. It ends the interaction and cancels
	/// AdditionalUIData, but leaves the selection and its panel in place.
	/// </summary>
	public void Escaped()
	{
		if (!Interacting)
			return;

		Interacting = false;
		Escapable.RemoveEscapable(this);
		if (AdditionalData != null)
		{
			foreach (AdditionalUIData data in AdditionalData)
				data.Cancel();
			AdditionalData = null;
		}
		Target = null;
		Ident = null;
		Int = null;
		Tmr.Downwards();
		OptionFade.Downwards();
	}

	private void LateUpdate()
	{
		if (!Interacting)
			return;

		// Converts PopupRect from top-left origin GUI units to scaled bottom-left screen units
		// before blocking input there. For example, y 100, height 200 and scaling 1.5 on a
		// 1080-high screen give height 300 and y 1080 - 400 = 680.
		ScaleDetails scale = UIScaling.ScaleDetail();
		Rect blocked = PopupRect;
		blocked.height *= scale.Scaling;
		blocked.width *= scale.Scaling;
		blocked.y = Screen.height - (blocked.y + blocked.height);
		ControlSystem.BlockoutRect(blocked);
		if (Int == null)
			return;

		// The submenu area is blocked only while the interactor has sub-entries.
		if (Int.Subs != null && Int.Subs.Count != 0)
		{
			blocked = SubMenuRect;
			blocked.height *= scale.Scaling;
			blocked.width *= scale.Scaling;
			blocked.y = Screen.height - (blocked.y + blocked.height);
			ControlSystem.BlockoutRect(blocked);
		}
	}
}
