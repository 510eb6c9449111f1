/*
 * Turns to face the main camera each frame, then applies Offset as extra Euler rotation.
 */
using UnityEngine;

public class WatchCamera : MonoBehaviour
{
	public Vector3 Offset = Vector3.zero;

	void Update ()
	{
		transform.LookAt (Camera.main.transform);
		transform.Rotate(Offset);
	}
}
