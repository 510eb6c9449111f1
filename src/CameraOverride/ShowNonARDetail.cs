/*
 * Runs a timed camera hand-over to a detail view as a stage machine in Update, started by TakeOver
 * and idle while TransitionTiming is -1. Each stage fires when Time.time passes the stored
 * deadline. After one second the camera switches to depth-only clearing; after another, it levels
 * its roll over one second. It then moves over two seconds to face the target's parent from in
 * front of the target. After a further second, relationship details are loaded in place.
 */
using UnityEngine;

public class ShowNonARDetail : MonoBehaviour
{
	Quaternion OriginalRotation;
	Quaternion TargetRotation;
	Vector3 StartPosition;
	Vector3 EndPosition;
	public int TransitionStage = 0;
	public float TransitionTiming = -1;
	Transform ParentObject;
	
    void Update()
    {
		if (TransitionTiming!=-1)
		{
			if (TransitionStage==0 && TransitionTiming<Time.time)
			{
				GetComponent<Camera>().clearFlags = CameraClearFlags.Depth;
				TransitionStage++;
				TransitionTiming = Time.time+1;
			}
			
			if (TransitionStage==1 && TransitionTiming<Time.time)
			{
				TransitionTiming = Time.time+1;
				TransitionStage++;
			}
			
			if (TransitionStage==2)
			{
				if (TransitionTiming<Time.time)
				{
					TransitionStage++;
					TransitionTiming = Time.time+2;
					
					// The end pose is found by placing the camera there and reading it back, then
					// the start pose is restored so the next stage can interpolate between them.
					Camera.main.transform.rotation = TargetRotation;
					StartPosition = Camera.main.transform.position;
					OriginalRotation = Camera.main.transform.rotation;
					
					// The current camera-to-target distance is kept, with a minimum of 5; a camera
					// 3 units away ends 5 units out along the target's forward axis.
					float MaxDist = (Camera.main.transform.position - ParentObject.position).magnitude;
					if (MaxDist<5) MaxDist = 5;
					
					Camera.main.transform.localPosition = ParentObject.position + (ParentObject.forward*MaxDist);
					Camera.main.transform.LookAt(ParentObject.transform.parent.position);
					
					EndPosition = Camera.main.transform.position;
					TargetRotation = Camera.main.transform.rotation;
		
					Camera.main.transform.position = StartPosition;
					Camera.main.transform.rotation = OriginalRotation;
				}
				else
				{
					// Mod runs from 0 to 1 over the final second; with 0.25 s left it is 0.75.
					float Mod = 1 - (TransitionTiming-Time.time);
					Camera.main.transform.rotation = Quaternion.Slerp(OriginalRotation,TargetRotation,Mathf.SmoothStep(0,1,Mod));
				}
			}
			
			if (TransitionStage==3)
			{
				if (TransitionTiming<Time.time)
				{
					TransitionStage++;
					TransitionTiming = Time.time+1;
					
					Camera.main.transform.rotation = TargetRotation;
					Camera.main.transform.position = EndPosition;
				}
				else
				{					
					// Linear maps the two-second window to 0..1; with 0.5 s left it is 0.75, and
					// SmoothStep eases both ends.
					float Linear = (2-(TransitionTiming-Time.time))/2;
					float Eased = Mathf.SmoothStep(0,1,Linear);
					Camera.main.transform.rotation = Quaternion.Slerp(OriginalRotation,TargetRotation,Eased);
					Camera.main.transform.position = Vector3.Lerp(StartPosition,EndPosition,Eased);
				}
			}
			
			if (TransitionStage==4 && TransitionTiming<Time.time)
			{
				TransitionStage++;
				TransitionTiming = Time.time+1;
			}
			
			if (TransitionStage==5)
			{				
				RelationshipDetails Details = DataCore.GetCore().GetComponent<RelationshipDetails>();
				Details.Target = ParentObject.parent.gameObject;
				Details.DropInPlace = true;
				Details.DontFade = true;
				Details.LoadDetail();
				
				RelationshipVis Vis = DataCore.GetCore().GetComponent<RelationshipVis>();
				Escapable.RemoveEscapable(Vis);
				Escapable.RemoveEscapable(Details);
				
				// Setting -1 stops the machine, and stage 6 matches no branch.
				TransitionTiming = -1;
				TransitionStage++;
			}
		}
    }
	
	public void TakeOver(Transform T)
	{
		ParentObject = T;
				
		TransitionTiming = Time.time+1;
		TransitionStage = 0;
		
		OriginalRotation = Camera.main.transform.rotation;
		
		Vector3 Angles = Camera.main.transform.rotation.eulerAngles;
		TargetRotation = Quaternion.Euler(new Vector3(Angles.x,Angles.y,0));
	}
}
