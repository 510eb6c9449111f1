/*
 * Pans this object with the movement axes and zooms a child camera's orthographic size with the
 * wheel, while the main camera's parent OrbitalCamera leaves controls unlocked.
 */
using UnityEngine;

public class MappingCamera : MonoBehaviour {

	private OrbitalCamera Orb;
	private Camera Cam;

	public float Mult = 4;
	public float WheelSensitivity = 0.2f;

	// Use this for initialization
	void Start () {

		Orb = this.gameObject.GetComponent<OrbitalCamera>();
		// An enabled OrbitalCamera turns this mode off.
		if (Orb.enabled)
		{
			this.enabled = false;
		}
		Cam = GetComponentInChildren<Camera>();
	}
	
	// Update is called once per frame
	void Update () {
		if(Camera.main.transform.parent.GetComponent<OrbitalCamera>().LockControls == false)
		{
			float tmp = Mult * Time.deltaTime;
			// Each held shift key multiplies speed by ten, so both give a hundredfold step, for
			// the pan and the zoom alike.
			if(Input.GetKey(KeyCode.LeftShift))
			{
				tmp *= 10;
			}
			if(Input.GetKey(KeyCode.RightShift))
			{
				tmp *= 10;
			}
			this.transform.Translate(Input.GetAxis("Horizontal") * tmp, Input.GetAxis("Vertical") * tmp, 0);
			
			float orthoZoom = Input.GetAxis("Mouse ScrollWheel");
			if(orthoZoom != 0)
			{
				Cam.orthographicSize -= orthoZoom * WheelSensitivity * tmp; 
			}
		}

	}
}
