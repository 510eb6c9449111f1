/*
 * While TrackToObject is set, moves this object each frame to TrackedObject's position plus Offset
 * and leaves its rotation unchanged.
 */
using UnityEngine;

public class VRTrackToObject : MonoBehaviour {
public GameObject TrackedObject;
	public bool TrackToObject;

	public Vector3 Offset = Vector3.zero;

	// Update is called once per frame
	void Update () {
		if(TrackToObject)
        {
			transform.position = TrackedObject.transform.position;
            transform.position += Offset;
		}
	}
}
