/*
 * Stores the origin position and scale that VRRestoreLost records after fitting.
 */
using UnityEngine;

public class VROriginPoint : MonoBehaviour {

	public Vector3 OriginPosition;
	public Vector3 OriginScale;
}
