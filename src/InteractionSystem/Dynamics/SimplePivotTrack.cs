/*
 * Turns the object each frame to follow the main camera in the way chosen by PivotOn. PivotOnZ
 * computes a yaw from the horizontal offset and sets the world rotation about the vertical axis.
 * PivotOnX and PivotOnY look toward the camera with one coordinate held at the object's own.
 */
using UnityEngine;

public class PivotTrack : MonoBehaviour
{
	public enum PivotAxisName{
		PivotOnX,
		PivotOnY,
		PivotOnZ
	}
	public PivotAxisName PivotOn = PivotAxisName.PivotOnZ;
	Quaternion Base = Quaternion.identity;
	void Start (){
		Base = transform.rotation;	
	}

	// Update is called once per frame
	void Update ()
	{

		if (PivotOn == PivotAxisName.PivotOnZ) {
			float dx = transform.position.x - Camera.main.transform.position.x;
			float dz = transform.position.z - Camera.main.transform.position.z;
			
			float theta = Mathf.Atan2(dz, dx); // range (-PI, PI]
			

			
			theta *= 180f/Mathf.PI; // rads to degs, range (-180, 180]

			
			// For example, with the camera directly behind along z (dx 0, dz 1), theta is 90 and
			// the rotation is 0, which gives the identity rotation.
			float rotation = theta-90;

			Debug.Log("Rotation: "+rotation);
			transform.rotation = Quaternion.AngleAxis (rotation, new Vector3(0,-1,0));
		}

		if (PivotOn == PivotAxisName.PivotOnX) {
			// The target keeps the object's x, so the forward direction stays in the world YZ
			// plane.
			Vector3 Target = new Vector3(transform.position.x,Camera.main.transform.position.y,Camera.main.transform.position.z);
			transform.LookAt (Target,transform.up);
		}
		if (PivotOn == PivotAxisName.PivotOnY) {
			// The target is at the object's height, so the object turns only about the world
			// vertical axis.
			Vector3 Target = new Vector3(Camera.main.transform.position.x,transform.position.y,Camera.main.transform.position.z);
			transform.LookAt (Target,Vector3.up);
		}
	}
}
