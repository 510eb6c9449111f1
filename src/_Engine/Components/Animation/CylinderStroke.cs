/*
 * Slides Rod between this object's origin (Percentage 0) and its starting local position (100),
 * with Inverted flipping the mapping; 25 places it a quarter of the way out, or three quarters
 * when inverted.
 */
using UnityEngine;

public class CylinderStroke : MonoBehaviour {
	public float Percentage;
	public bool Inverted = false;
	private Vector3 Offset;
	private float Last = 100f;
	public GameObject Rod;
	// Use this for initialization
	void Start () {
		Offset = Rod.transform.localPosition;
		// Last starts at the value matching the rod's starting pose, so no move happens until
		// Percentage changes.
		if (Inverted) { Last = 0f; }
	}
	
	// Update is called once per frame
	void Update () {
		if (Last != Percentage) {
			float V = Percentage / 100f;
			if (Inverted) { V = 1f - V; }
			Rod.transform.localPosition = Offset * V;
			Last = Percentage;
		}
	}
	
	void OnDrawGizmos () {
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine (transform.position, Rod.transform.position + (Rod.transform.position - transform.position));
	}
}
