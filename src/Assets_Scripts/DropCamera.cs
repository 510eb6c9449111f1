/*
 * Temporarily re-centres the main camera's parent rig on a target and puts everything back when
 * escaped. Start registers with Escapable and records the world poses of the camera and its parent
 * before moving anything. Escaped, or a direct call to Cancel, restores those poses unless Remain
 * was called, and Escaped then leaves the Escapable queue.
 */
using UnityEngine;

public class DropCamera : MonoBehaviour, EscapableAction {
	
	public GameObject Target;
	
	Transform OriginalParent;
	Vector3 OriginalPosition;
	Quaternion OriginalRotation;
	
	Vector3 OriginalPPosition;
	Quaternion OriginalPRotation;

	
	public OrbitalCamera Orbital;
	
	IControlMethod OldControlMethod;
	
	GameObject Rotor;
	
	Camera MovedCamera;
	
	public bool DropInPlace;	//Don't move at all, just hook onto orbital.
	
	bool RemainHere = false;
	
	// Use this for initialization
	void Start () {
		
		// Passing true means an earlier registration of this same instance is told to escape
		// before it is added again.
		Escapable.AddEscapable(this, true);
		
		MovedCamera = Camera.main;
		
		OriginalParent = Camera.main.transform.parent;
		
		OriginalRotation = Camera.main.transform.rotation;
		OriginalPosition = Camera.main.transform.position;
		if (OriginalParent != null)
		{
			OriginalPPosition = OriginalParent.position;
			OriginalPRotation = OriginalParent.rotation;
		}
		
		Orbital = Camera.main.transform.parent.GetComponent<OrbitalCamera>();
		Rotor = Camera.main.transform.parent.gameObject;
		
		
		Camera C = Camera.main;
		
		if (!DropInPlace) {
			GameObject Cam = Camera.main.gameObject;
			
			Cam.transform.parent.position = Target.transform.position;
			
			if (Target.GetComponent<Renderer>() != null) {
				Cam.transform.parent.position = Target.GetComponent<Renderer>().bounds.center;
			}
			
			// The camera sits 1.5 units up and 5 back in the parent's local space, then faces the
			// parent's origin.
			Cam.transform.localPosition = new Vector3(0,1.5f,5.0f);
			Cam.transform.LookAt(Cam.transform.parent.position, Cam.transform.parent.up);
		} 
		
		
	}
	
	public void Refocus(GameObject G) {
		Rotor.transform.position = G.transform.position;
	}
	
	// Update is called once per frame
	void Update () {
		
		
	}
	
	public void Cancel() {
		if (!RemainHere) {
		
			try {
				if (OriginalParent != null)
				{
					// The parent is restored first, so that setting the camera's world pose
					// afterwards is not shifted by moving its parent.
					OriginalParent.position = OriginalPPosition;
					OriginalParent.rotation = OriginalPRotation;
				}
				
					Camera.main.transform.rotation = OriginalRotation;
					Camera.main.transform.position = OriginalPosition;
				
			} catch (System.Exception S) {
				Debug.LogError(S.Message + " - " + S.StackTrace);
			}
		}
}
	
	public void Remain() {
		RemainHere = true;
	}
	
	#region EscapableAction implementation
	public void Escaped ()
	{
		
		if (!RemainHere) {
			Cancel();
		}
		Escapable.RemoveEscapable(this);
	}
	#endregion
}
