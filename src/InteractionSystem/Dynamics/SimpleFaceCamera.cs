/*
 * Turns the object toward the main camera every frame, then rebuilds its local Euler angles. Face
 * picks the one angle that is held at its value from Start.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
	public enum FacingMode
	{
		spinony,
		spinonx,
		spinonz
	}
	public FacingMode Face;
	Vector3 Original;
	// Use this for initialization
	void Start ()
	{
		Original = transform.localRotation.eulerAngles;
	}
	
	// Update is called once per frame
	void Update ()
	{
		transform.LookAt (Camera.main.transform, transform.up);
		// The two angles that are not held are the look-at angles plus the start angles; for
		// example, look-at x 10 with start x 5 gives 15.
		Vector3 Rotation = transform.localRotation.eulerAngles + Original;
		if (Face == FacingMode.spinony) {
			Rotation = new Vector3(Rotation.x,Original.y,Rotation.z);
			transform.localRotation = Quaternion.Euler(Rotation);
		}
		if (Face == FacingMode.spinonx) {
			Rotation = new Vector3(Original.x,Rotation.y,Rotation.z);
			transform.localRotation = Quaternion.Euler(Rotation);		
		}
		if (Face == FacingMode.spinonz) {
			Rotation = new Vector3(Rotation.x,Rotation.y,Original.z);
			transform.localRotation = Quaternion.Euler(Rotation);		
		}

	}
}
