/*
 * When enabled and on Start, passes this object's camera and the chosen mode to VR; when disabled,
 * resets VR to none with no camera.
 */
using UnityEngine;

public class VRSupport : MonoBehaviour
{
	public VR.VRMode Mode;

	void OnEnable()
	{
		Debug.Log("VR Being Enabled!");
		VR.EnableVR(Mode, gameObject.GetComponent<Camera>());
	}

	void OnDisable()
	{
		Debug.LogError("VR Being Disabled?");
		VR.EnableVR(VR.VRMode.none, null);
	}

	void Start ()
	{
		Debug.Log("Default to VR being ON...");
		VR.EnableVR(Mode, gameObject.GetComponent<Camera>());
	}
}
