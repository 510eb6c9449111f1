/*
 * Moves and scales a target transform from a SteamVR controller. The touchpad axis gives a desired
 * velocity in this controller's frame. The current velocity approaches it with a per-frame change
 * capped by MaxAcc and a magnitude capped by MaxSpeed, and it moves the target ten times faster
 * while the pad is pressed. Holding grip records the controller-to-camera distance, and later grip
 * frames scale the target by the square of the change in that distance.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;
using Valve.VR;

public class VRNavigation : MonoBehaviour {

	public Hand Hand;
	public Transform ToMove;

	public Camera RelativeCam;
	private bool WasGripPressed;
	private float InitialDistance;
	private float InitialScale = 1;
	private bool DistanceModded;

	private Vector3 TravelSpeed = Vector3.zero;
	public float MaxSpeed = 0.5f;
	public float MaxAcc = 0.1f;

	void Start () {
 
	}
	// Update is called once per frame
	void Update()
	{
		var Controller = Hand.controller;
		if (Controller == null)
			return;

		var axis = Controller.GetAxis(EVRButtonId.k_EButton_Axis0);
		var des = transform.TransformVector(new Vector3(axis.x, 0, axis.y));
		Vector3 diff = des - TravelSpeed;
		float diffMag = diff.magnitude;
		if (diffMag > MaxAcc)
		{
			// With MaxAcc 0.1, a difference of length 0.5 is cut to 0.1 and then multiplied by
			// deltaTime.
			diff = diff.normalized * MaxAcc;
		}
		TravelSpeed += diff * Time.deltaTime;
		if (TravelSpeed.magnitude > MaxSpeed)
		{
			TravelSpeed = TravelSpeed.normalized * MaxSpeed;
		}

		if (Controller.GetPress(EVRButtonId.k_EButton_Axis0))
		{
			ToMove.position += TravelSpeed * 10 * Time.deltaTime;
		}
		else
		{
			ToMove.position += TravelSpeed * Time.deltaTime;
		}

		if (Controller.GetPress(Valve.VR.EVRButtonId.k_EButton_Grip))
		{
			// A frame that scaled is followed by one that skips, so while grip is held, scaling
			// happens at most every other frame.
			if (DistanceModded)
			{
				DistanceModded = false;
			}
			else
			{
				if (WasGripPressed == false)
				{
					InitialDistance = (transform.localPosition - RelativeCam.transform.localPosition).magnitude;
					InitialScale = ToMove.transform.localScale.x;
					WasGripPressed = true;
				}
				else
				{
					var dis = ((transform.localPosition - RelativeCam.transform.localPosition).magnitude);
					// If the distance doubles from 0.3 to 0.6, Mod is 4, so a starting scale of 1
					// becomes 4.
					var Mod = Mathf.Pow(dis / InitialDistance, 2);

					var Trans = RelativeCam.transform.position;
					ToMove.transform.localScale = new Vector3(InitialScale * Mod,
						InitialScale * Mod, InitialScale * Mod);

					// Shifts the target by however far the camera's world position moved during
					// the rescale.
					var Adjustment = (Trans - RelativeCam.transform.position);
					ToMove.transform.position += Adjustment;
					Debug.Log("Adjustment: " + Adjustment);

					DistanceModded = true;
				}
			}
		}
		else
		{
			WasGripPressed = false;
		}
	}
}
