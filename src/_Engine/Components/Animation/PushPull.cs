/*
 * Holds settings for moving Target along Direction by Amount; its Start does nothing.
 */
using UnityEngine;

public class PushPull : MonoBehaviour {
	public float Amount;
	public GameObject Target;
	public Vector3 Direction = Vector3.forward;
	public float  Multiplier = 1f;
	public bool WorldUnits = true;
	private float LastValue;
	// Use this for initialization
	void Start () {
		
	}
}
