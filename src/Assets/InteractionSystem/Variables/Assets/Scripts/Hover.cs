/*
 * Holds the object at a fixed offset, Amount times Axis, from the position captured in Start. It
 * reapplies the offset every frame in local or world space and restores the start position when
 * destroyed.
 */
using UnityEngine;

public class Hover : MonoBehaviour
{
	public float Amount;
	public Vector3 Axis = Vector3.up; 
	public bool Local = true;
	private Vector3 StartPosition;
	// Use this for initialization
	void Start ()
	{
		if (Local) {
			StartPosition = transform.localPosition;
		} else {
			StartPosition = transform.position;
		}
	}
	
	void Update ()
	{
		Vector3 Pos = StartPosition + Amount * Axis;

		if (Local) {
			transform.localPosition = Pos;
		} else {
			transform.position = Pos;
		}	
	}
	void OnDestroy (){
		if (Local) {
			transform.localPosition = StartPosition;
		} else {
			transform.position = StartPosition;
		}
	}
}
