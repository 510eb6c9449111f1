/*
 * Keeps a loading panel facing Target each frame, tilted by RotationXOffset degrees about X. It
 * copies the flat loading text into the VR text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILoadingScreen : MonoBehaviour
{
	public GameObject Target;

	public Text VRLoadingText;

	public Text FlatLoadingText;

	public GameObject WhiteScreen;

	public OptimisedEnvBuild builder;

	public float RotationXOffset = -25f;

	private void LateUpdate()
	{
		((Component)this).transform.LookAt(Target.transform);
		((Component)this).transform.Rotate(RotationXOffset, 0f, 0f);
		if (FlatLoadingText != null && VRLoadingText != null)
		{
			VRLoadingText.text = FlatLoadingText.text;
		}
		// The screen hides itself and the white screen only when a builder and a white screen are
		// set, the text is exactly "Connected", and this object is still active.
		if (!(builder != null) || !(WhiteScreen != null) || FlatLoadingText.text.CompareTo("Connected") != 0 || !((Component)this).gameObject.activeSelf)
		{
			return;
		}
		WhiteScreen.SetActive(value: false);
		((Component)this).gameObject.SetActive(value: false);
	}
}
