using UnityEngine;

public class SimpleFaceCamera : MonoBehaviour
{
	public GameObject LockCam;
	public Vector3 OffsetA = Vector3.zero;
	public Vector3 OffsetB = Vector3.zero;
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (LockCam != null) {
			transform.LookAt (LockCam.transform,LockCam.transform.up);
			transform.Rotate (OffsetA,Space.Self);
			transform.Rotate (OffsetB,Space.Self);
		}
	}
}
