/*
 * Holds the current VR mode and camera as static fields, which EnableVR sets together.
 */
using UnityEngine;

public class VR {

	public enum VRMode
	{
		none,
		gear,
		steamvr
	};

	public static VRMode Mode = VRMode.none;
	public static Camera Cam;

	public static void EnableVR(VRMode Md, Camera cam)
	{
		Mode = Md;
		Cam = cam;
	}
}
