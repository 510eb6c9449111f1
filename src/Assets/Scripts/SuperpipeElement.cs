/*
 * Flags the assigned Superpipe for an update whenever this object's position or rotation changes
 * between frames.
 */
using UnityEngine;

/// <summary>
/// Handles a single line link and its 'indicator'.
/// </summary>
public class SuperpipeElement : MonoBehaviour {
	
	public Superpipe Pipe;
	
	private Vector3 LastPosition;
	private Quaternion LastRotation;
	
	/// <summary>
	/// Recording the starting pose here keeps the first Update from flagging a change.
	/// </summary>
	void Start () {
		LastPosition = this.transform.position;
		LastRotation = this.transform.rotation;
	}
	
	void Update () {
		if(LastPosition != this.transform.position || LastRotation != this.transform.rotation){
			Pipe.UpdateNeeded = true;
			LastPosition = this.transform.position;
			LastRotation = this.transform.rotation;
		}
	}
}
