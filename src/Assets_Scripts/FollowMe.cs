using UnityEngine;

/// <summary>
/// Each frame this object is placed at Offset in ToFollow's local space, facing FacingDirection
/// mapped the same way.
/// </summary>
public class FollowMe : MonoBehaviour{

    public GameObject ToFollow;
    public Vector3 Offset = new Vector3(1f, 0f, 0f);
	public Vector3 FacingDirection = new Vector3(1, 0, 0);
    public Vector3 MaintainUpVector = new Vector3(0f, 0f, 1f);
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
		// make the offset relative to the controller
        Vector3 forward = ToFollow.transform.TransformVector(FacingDirection);
  
		 // add the offset to the objects position
        transform.position = ToFollow.transform.position + ToFollow.transform.TransformVector(Offset);
       
         // calculate what the new rotation should be
        Vector3 axis = Vector3.Cross(forward, MaintainUpVector);
        // The double cross product keeps only the part of MaintainUpVector perpendicular to
        // forward, so LookRotation gets an orthogonal up.
        Vector3 up = Vector3.Cross(axis, forward);

        transform.rotation = Quaternion.LookRotation(forward, up);
	}
}
