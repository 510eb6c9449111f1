/*
 * Turns a SteamVR hand controller into a pointer that highlights objects, clicks world-space UI
 * panels and moves the player rig. Each frame, Update casts a ray along the controller's forward
 * axis. Holding the trigger highlights the object under the ray, and releasing it flies the rig
 * toward that object. The menu button returns the rig to its VROriginPoint. While Moving is true,
 * new trigger and menu input is ignored until the rig reaches TargetPosition and TargetScale.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class VRControls : MonoBehaviour {


	public LineRenderer line;
	Ray ray;
	RaycastHit rayHit;
	public LayerMask CastToLayer;

	public GameObject PlayerObject;
	/// <summary>
	/// Supplies the trigger and menu button states read every frame in Update.
	/// </summary>
	public Valve.VR.InteractionSystem.Hand hand;
	public GameObject VRCamera;

	/// <summary>
	/// Start and goal of the current move; the Transition branch of Update steps between them and
	/// reads the Previous values to size its steps.
	/// </summary>
	public Vector3 TargetPosition;
	public Vector3 PreviousPosition;
	public Vector3 PreviousScale;
	public Vector3 TargetScale;
	public bool Moving;

	/// <summary>
	/// ScaleSpeed, total, percentMoved and scaleTo are recomputed on every Transition frame.
	/// </summary>
	public float ScaleRate = 1;
	public float MinScale = 1;
	public float MoveSpeed = 1;
	public float ScaleSpeed;
	public float total;
	public float percentMoved;
	public float scaleTo;

	public enum MoveType
	{
		Instant,
		Transition,
		Fade
	}
	public MoveType MovementType = MoveType.Transition;
	/// <summary>
	/// A new move divides its distance by this value to get the per-frame step, so a move lasts
	/// about this many frames.
	/// </summary>
	public float numSteps = 10;
	public GameObject HighlightUI;
	public Material HighlightMaterial;


	/// <summary>
	/// Static, so edit mode is shared by every instance; while it is set, the trigger neither shows
	/// the line, highlights nor starts a move.
	/// </summary>
	public static bool VREditMode = false;
	public static bool VRRampage = false;

	public VRUIPanel vruiPanel;

	public GameObject HitIndicator;
	public GameObject RaIndicatorTest;
	public GameObject RaHighLightTest;

	public bool EE_Sequence;

    /// <summary>
    /// Set in Start, so the last VRControls to start wins.
    /// </summary>
    public static VRControls Instance;

	// Use this for initialization
	void Start () {
        Instance = this;

        if ( PlayerObject == null)
        {
            // Without an assigned player, the whole hierarchy this controller sits in is moved.
            PlayerObject = transform.root.gameObject;
        }

		line.enabled = false;
	}


    private UnityEngine.UI.Text SelectedAssetName;
    private GameObject LastHighlight;
    private Vector3 LineHitPoint = Vector3.zero;

    /// <summary>
    /// Walks from G up through its parents and returns the first Identity found, so a hit on a
    /// child mesh still names the asset it belongs to; returns null if no ancestor has one.
    /// </summary>
    private Identity GetNearestIdentity(GameObject G)
    {
        Transform Cur = G.transform;
        while (Cur != null)
        {
            var IdentityReference = Cur.gameObject.GetComponent<Identity>();
            if (IdentityReference != null)
            {
                return IdentityReference;
            }
            Cur = Cur.parent;
        }
        return null;
    }
	
	void Update () {
		ray.origin = this.transform.position;
		ray.direction = this.transform.forward;

		if( HitIndicator != null)
        {
			HitIndicator.SetActive(false);
        }

		if (hand.GetStandardInteractionButtonDown() == true && !Moving && !VREditMode)
		{
			line.enabled = true;
		}
		if (hand.GetStandardInteractionButton() == true && !Moving)
		{
            if (!VREditMode)
            {
                // Tests the result against CastToLayer, and then keeps only hits whose layer bit
                // in that mask equals 256, which is bit 8. A hit on any other masked layer leaves
                // the current highlight unchanged.
                var HitObject = InteriorRaycast.Cast(ray, 50000, CastToLayer);
                if (HitObject != null)
                {
                    if ((CastToLayer.value & (1 << HitObject.layer)) == 256)
                    {
                        // Looks up the child Text named "Content" once and caches it for later
                        // frames.
                        if (SelectedAssetName == null)
                        {
                            var TextElements = HighlightUI.GetComponentsInChildren<Text>();
                            foreach (var Text in TextElements)
                            {
                                if (Text.name == "Content")
                                {
                                    SelectedAssetName = Text;
                                    break;
                                }
                            }
                        }

                        var HitTarget = HitObject;
                        // Work only happens when the pointed object changes, so holding the ray on
                        // one object does not re-add beacons every frame.
                        if (HitTarget != LastHighlight)
                        {
                            var HitIdentity = GetNearestIdentity(HitTarget);
                            if (HitIdentity != null)
                            {
                                HighlightUI.SetActive(true);
                                SelectedAssetName.text = HitIdentity.Name;
                            }
                            else
                            {
                                HighlightUI.SetActive(false);
                            }

                            if (LastHighlight != null)
                            {
                                var OldBeacon = LastHighlight.GetComponentInChildren<InteractionBeacon>();
                                if (OldBeacon != null)
                                {
                                    // GetComponentInChildren also searches the object's children,
                                    // so a beacon on a child would be removed as well.
                                    GameObject.Destroy(OldBeacon);
                                }
                            }

                            LastHighlight = HitTarget;
                            if (LastHighlight != null)
                            {
                                var Beacon = LastHighlight.AddComponent<InteractionBeacon>();
                                Beacon.Highlight = HighlightMaterial;
                                Beacon.Active = true;
                                Beacon.SetColor(Color.yellow);
                            }
                        }
                    }
                }
                else
                {
                    if (LastHighlight != null)
                    {
                        var OldBeacon = LastHighlight.GetComponentInChildren<InteractionBeacon>();
                        if (OldBeacon != null)
                        {
                            GameObject.Destroy(OldBeacon);
                        }
                    }
                    LastHighlight = null;
                    HighlightUI.SetActive(false);
                }
            }
		}
		else
		{
            // Releasing the trigger, or moving, clears the highlight and hides its panel.
            if (LastHighlight != null)
            {
                var OldBeacon = LastHighlight.GetComponentInChildren<InteractionBeacon>();
                if (OldBeacon != null)
                {
                    GameObject.Destroy(OldBeacon);
                }
            }
            LastHighlight = null;
            HighlightUI.SetActive(false);
		}
		if (hand.GetStandardInteractionButtonUp() == true && !Moving && !VREditMode)
		{

            // Releasing the trigger passes false here, while the per-frame call further down
            // passes true.
            VRUIPanel.OnPanelClick(ray.origin, ray.direction, false);

			line.enabled = false;

			if (Physics.Raycast(ray, out rayHit, Mathf.Infinity, CastToLayer) == true)
			{
				Debug.Log("Layer Comparison " + (CastToLayer.value & (1 << rayHit.collider.gameObject.layer)));
				if ((CastToLayer.value & (1 << rayHit.collider.gameObject.layer)) == 256)
				{
					// Turns off object tracking so that it does not fight the move that starts
					// here.
					if (PlayerObject.GetComponent<VRTrackToObject>().TrackToObject == true)
					{
						PlayerObject.GetComponent<VRTrackToObject>().TrackToObject = false;
					}

					PreviousPosition = PlayerObject.transform.position;
					Vector3 pos = rayHit.collider.gameObject.transform.position;
					MeshRenderer m = rayHit.collider.gameObject.GetComponent<MeshRenderer>();
					if (m != null)
					{
						// The renderer's bounds centre is used when present, since the transform's
						// pivot may lie off the visible mesh.
						pos = m.bounds.center;
					}
					Vector3 scale = Vector3.one;
					PreviousScale = PlayerObject.transform.localScale;
					TargetScale = scale;

					// Stands 4 units back along the camera's view, keeping the target's height.
					// For example, pos (10,2,0) with a forward of (0,0,1) gives (10,2,-4).
					Vector3 target = pos + ((VRCamera.transform.forward) * -4);
					target.y = pos.y;
					TargetPosition = target;

					// For example, 20 units with numSteps 10 gives 2 units per frame.
					MoveSpeed = Vector3.Distance(PlayerObject.transform.position, TargetPosition) / numSteps;

					Moving = true;
				}
			}
		}
		if (Moving == true)
		{
			if (MovementType == MoveType.Instant)
			{
				PlayerObject.transform.position = TargetPosition;
				PlayerObject.transform.localScale = TargetScale;
				Moving = false;
			}
			else if (MovementType == MoveType.Transition)
			{
				total = Vector3.Distance(PreviousPosition, TargetPosition);
				Vector3 lastPos = PlayerObject.transform.position;
				// percentMoved is this frame's share of the whole trip, so 2 of 20 units is 0.1. A
				// zero-length trip counts as 1, which avoids dividing by zero.
				Vector3 newPos = Vector3.MoveTowards(PlayerObject.transform.position, TargetPosition, MoveSpeed);
				PlayerObject.transform.position = newPos;
				percentMoved = total > 0f ? Vector3.Distance(lastPos, newPos) / total : 1f;

				Vector3 newScale = PlayerObject.transform.localScale;
				// Adds or subtracts the same amount on every axis but compares only x. When
				// growing, each step is percentMoved times the target x; when shrinking, it is
				// percentMoved times the starting x. A step that overshoots is clamped to
				// TargetScale.
				if (TargetScale.x > PreviousScale.x)
				{
					scaleTo = TargetScale.x;
					ScaleSpeed = percentMoved * scaleTo;
					newScale.x += ScaleSpeed;
					newScale.y += ScaleSpeed;
					newScale.z += ScaleSpeed;
					if (newScale.x > TargetScale.x)
					{
						newScale = TargetScale;
					}
				}
				else
				{
					scaleTo = PreviousScale.x;
					ScaleSpeed = percentMoved * scaleTo;
					newScale.x -= ScaleSpeed;
					newScale.y -= ScaleSpeed;
					newScale.z -= ScaleSpeed;
					if (newScale.x < TargetScale.x)
					{
						newScale = TargetScale;
					}
				}
				PlayerObject.transform.localScale = newScale;

				// Moving ends only when both the position and the scale have landed exactly;
				// MoveTowards and the clamp both produce exact target values.
				if (newPos == TargetPosition && newScale == TargetScale)
				{
					Moving = false;
				}
			}
		}

		// Only handled when no move is running, so a press during a flight is dropped.
		if (Moving == false && hand != null && hand.controller != null && hand.controller.GetPressDown(Valve.VR.EVRButtonId.k_EButton_ApplicationMenu))
		{
			var originPoint = PlayerObject.transform.GetComponent<VROriginPoint>();
			if (originPoint != null)
			{
				PreviousScale = PlayerObject.transform.localScale;
				PreviousPosition = PlayerObject.transform.position;

				TargetPosition = originPoint.OriginPosition;
				TargetScale = originPoint.OriginScale;

				// Measures from the root transform rather than from PlayerObject.
				MoveSpeed = Vector3.Distance(transform.root.position, TargetPosition) / numSteps;

				Moving = true;
			}
		}

		VRUIPanel.OnPanelClick(ray.origin, ray.direction, true);

        Vector3[] LinePos = new Vector3[2];
        LinePos[0] = ray.origin;

        // A zero RCHitPoint counts as no panel hit. In that case the line falls back to a point
        // 1000 units along the ray.
        if (vruiPanel != null && vruiPanel.RCHitPoint != Vector3.zero && vruiPanel.VRUICanvas.activeSelf == true)
        {
            LinePos[1] = vruiPanel.RCHitPoint;
            line.enabled = true;
            if (HitIndicator != null)
            {
                if (hand.GetStandardInteractionButton() == true)
                {
                    HitIndicator.SetActive(true);
                }
                HitIndicator.transform.position = vruiPanel.RCHitPoint;
            }
        }
        else
        {
            LinePos[1] = ray.direction * 1000 + ray.origin;

            if (HitIndicator != null)
            {
                HitIndicator.SetActive(false);
            }
            // Outside a panel, the line stays visible only while the trigger is held.
            if (hand.GetStandardInteractionButton() == false)
            {
                line.enabled = false;
            }

            Button selectedButton = vruiPanel != null ? vruiPanel.SelectedButton : null;
            InputField selectedInputField = vruiPanel != null ? vruiPanel.TargetInputField : null;

            if (selectedButton != null)
            {
                // Disabling and re-enabling the component runs its OnDisable and OnEnable, which
                // resets its visual selection state after OnDeselect.
                selectedButton.OnDeselect(null);
                selectedButton.enabled = false;
                selectedButton.enabled = true;
            }
            if (selectedInputField != null)
            {
                selectedInputField.OnDeselect(null);
                selectedInputField.enabled = false;
                selectedInputField.enabled = true;
            }
        }

		line.SetPositions(LinePos);
		// Keeps the beam width in proportion to the rig. For example, a root scale of 2 gives
		// 0.01.
		line.widthMultiplier = transform.root.localScale.x / 200f;

		// Both test objects follow EE_Sequence, and they are left untouched unless both are
		// assigned.
		if (RaIndicatorTest != null && RaHighLightTest != null)
		{
			if (this.EE_Sequence)
			{
				RaIndicatorTest.SetActive(true);
				RaHighLightTest.SetActive(true);
			}
			else if (!this.EE_Sequence)
			{
				RaIndicatorTest.SetActive(false);
				RaHighLightTest.SetActive(false);
			}
		}
	}
}
