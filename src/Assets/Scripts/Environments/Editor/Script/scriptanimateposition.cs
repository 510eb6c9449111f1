/*
 * Moves a target (the main camera's parent rig, or a named asset) along a Catmull-Rom spline
 * across frames. Begin builds Points starting at the object's current position, followed by
 * Positions or Position and optionally MoveToObject. It sets four indices p0–p3 as the window of
 * control points, with the drawn segment running from p1 to p2. OnUpdate converts elapsed time
 * into a 0–1 travel value per segment. When travel reaches 1, it shifts the window by one and
 * restarts the timer, wrapping in Looping mode and clamping to the last point otherwise. It
 * finishes when not looping and p2 reaches End. Facing options are applied each frame, and Offset
 * is added after the spline position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using static ScriptSystem2;

public class scriptanimateposition : ScriptStep 
{

	public string Target;
	public string Position;
	public string Offset;
	public string Positions;
	public string Speed;
	public string FaceTowardsNext;
	public string FaceTowardsObject;
	public string RotateLocal;
	public string Loop = "False";
	public string MoveToObject;
	public string NextRotationThreshold;

	/// <summary>
	/// Fraction of one segment covered per second; 0.1 makes each segment take 10 seconds.
	/// </summary>
	float AnimSpeed = 0.1f;
	Vector3 Start;
	Vector3 End;

	GameObject theObject;

	float startTime;
	float travel = 0;

	List<Vector3> Points;
	int p0 = 0;
	int p1 = 0;
	int p2 = 1;
	int p3 = 1;
	/// <summary>
	/// Fraction of the current segment's length, measured back from p2, over which facing blends
	/// toward the next segment's direction; 0.5 on a 10-unit segment blends over the last 5 units.
	/// </summary>
	public float TowardsNextThreshold = 0.5f;

	bool pointToNext;

	GameObject faceObject;

	bool faceToObject;

	Vector3 PositionOffset = Vector3.zero;

	public bool Looping;

	public bool IsFinished;


	Vector3 CameraStartLocal;

	/// <summary>
	/// Blend factor from RotStart to the look-at rotation; it grows by RotAdjustSpeed per second,
	/// so at 2.0 the turn completes in about half a second.
	/// </summary>
	float RotAdjustCounter;
	float RotAdjustSpeed = 2.0f;

	Quaternion RotStart;

	public override void Begin() 
	{
		// If the main camera's parent carries an OrbitalCamera, it is switched to flight mode and
		// unlocked from any asset before the move starts.
		OrbitalCamera orbitalCamera = Camera.main.transform.parent.GetComponent<OrbitalCamera>();
		if (orbitalCamera != null) {
			orbitalCamera.FlightMode = true;
			orbitalCamera.PerspUI.UnlockCameraFromAsset ();
		}
	
		Looping = ParseBool (Loop);

		// Resetting the indices lets the same step instance start again from the first segment.
		p0 = 0;
		p1 = 0;
		p2 = 1;
		p3 = 1;

		if(NextRotationThreshold != null)
		{
			TowardsNextThreshold = float.Parse (NextRotationThreshold);
		}
		startTime = Time.time;

		if (Target == "Camera") 
		{
			// Vuforia is hogging control on mobile devices. The camera will not move ever.
			// For mobile at least, we have to move the camera parent object instead.
			if (Camera.main.transform.localPosition != Vector3.zero) {
				// The camera's world position moves onto the parent and its local offset is
				// zeroed, so the rig starts where the camera visibly was.
				Camera.main.transform.parent.position = Camera.main.transform.position;
				Camera.main.transform.localPosition = Vector3.zero;
			}
			theObject = Camera.main.transform.parent.gameObject;
		} else {
			theObject = VEAssetHierarchy.Find(Target);
		}

		if (theObject == null) {
				Debug.Log ("Error: No object with the name: " + Target + " - could be found in the scene.");
				AlarmManager.AddError ("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
				Finished ();
				return;
		}
		RotStart = theObject.transform.rotation;

		Points = new List<Vector3>();

		if (Positions != null) 
		{
			string[] PositionParts = Positions.Split (' ');
			// The object's current position is always point 0, so the path starts where the object
			// stands.
			Points.Add (theObject.transform.position);
			foreach(string P in PositionParts)
			{
				Points.Add (EnvironmentConstraints.ARDIToUnity(ParseVector3 (P)));
			}

			// Repeating index 0 as p0 and p1 gives the first segment a leading control point; with
			// a single listed position (two points), p3 is clamped from 2 to 1.
			p0 = 0;
			p1 = 0;
			p2 = 1;
			p3 = 2;

			if(p2 >= Points.Count)
			{
				p2 = Points.Count-1;
			}

			if(p3 >= Points.Count)
			{
				p3 = Points.Count-1;
			}
		} 
		else if (Position != null) 
		{
			Points.Add (theObject.transform.position);
			Points.Add (EnvironmentConstraints.ARDIToUnity(ParseVector3 (Position)));
			p0 = 0;
			p1 = 0;
			p2 = 1;
			p3 = 1;
		}

		// The asset's position is appended after any other points, making it End.
		if (MoveToObject != null) 
		{
			GameObject FinalPos = VEAssetHierarchy.Find (MoveToObject);
			Points.Add (FinalPos.transform.position);
			p3 = 2;
		}

		// Only one facing mode applies, in the priority next node, then object, then RotateLocal.
		if (FaceTowardsNext != null) 
		{
			pointToNext = BoolActive (FaceTowardsNext);
		}
		else if (FaceTowardsObject != null) 
		{
			faceObject = VEAssetHierarchy.Find(FaceTowardsObject);	
			if (faceObject != null) 
			{
				faceToObject = true;
			}
		} 
		else if (RotateLocal != null) 
		{
			// RotateLocal is a one-time Euler rotation applied at Begin, not each frame.
			theObject.transform.Rotate (ScriptStepUtils.ParseVector3 (RotateLocal));
		}

		if (Points.Count > 0) {
				Start = Points [0];
				End = Points [Points.Count - 1];
		} else {
				Debug.Log ("Error: No valid points for movement were defined");
				Finished ();
		}

		if (Speed == null) 
		{
			AnimSpeed = 0.1f;
		} 
		else 
		{
			AnimSpeed = float.Parse (Speed);
		}

		if (Offset != null) 
		{
			PositionOffset = ParseVector3 (Offset);
		}
	}

	public override void Skip()
	{
		// Skip jumps to the last point and collapses all four indices onto it.
		theObject.transform.position = Points [Points.Count - 1];
		p0 = p1 = p2 = p3 = Points.Count - 1;
		IsFinished = true;

		base.Skip ();
	}

	public override void OnUpdate() 
	{
		// travel runs 0 to 1 over one segment, restarting whenever startTime is reset.
		travel = (Time.time - startTime) * AnimSpeed;

		Vector3 pos = ScriptStepUtils.GetCatmullRomPosition (travel, Points[p0],Points[p1],Points[p2],Points[p3]);

		theObject.transform.position = pos;

		if (travel >= (1.0f)) 
		{
			Debug.Log ("Travel hit 1");
			// Example with points A,B,C: first segment A→B; B is not End, so indices become
			// 1,1,2,3 with p3 clamped to 2. The next segment is B→C, and since C equals End the
			// step finishes.
			if(!Looping && End == (Points[p2] ))
			{
				theObject.transform.position = End;
				Debug.Log ("Reached Destination");
				IsFinished = true;
				Finished ();
			}
			else
			{
				startTime = Time.time;
				Debug.Log ("Shifting destination");
				p0++;
				p1++;
				p2++;
				p3++;

				// Wrapping to index 0 sends a looping path back to the object's starting position.
				if(Looping)
				{
					if(p0 >= Points.Count)
					{
						p0 = 0;
					}

					if(p1 >= Points.Count)
					{
						p1 = 0;
					}

					if(p2 >= Points.Count)
					{
						p2 = 0;
					}

					if(p3 >= Points.Count)
					{
						p3 = 0;
					}
				}
				else
				{
					// If we are not looping, keep last position constant on end rather than wrapping around to first
					if(p0 >= Points.Count)
					{
						p0 = Points.Count-1;
					}
					
					if(p1 >= Points.Count)
					{
						p1 = Points.Count-1;
					}
					
					if(p2 >= Points.Count)
					{
						p2 = Points.Count-1;
					}
					
					if(p3 >= Points.Count)
					{
						p3 = Points.Count-1;
					}

				}
			}
		}

		// Are we facing nodes in order?
		if(pointToNext)
		{
			// R1 faces along the current segment p1→p2, and R2 faces along the following segment
			// p2→p3.
			Vector3 Ahead = Points[p2];
			Vector3 B1 = Ahead - Points[p1];
			Quaternion R1 = Quaternion.LookRotation (B1, Vector3.up);

			Vector3 BeyondB = Points[p3] - Points[p2];
			Quaternion R2 = Quaternion.LookRotation (BeyondB, Vector3.up);

			float totalDist = Vector3.Distance(Points[p1],Points[p2]);
			float thresholdDist = TowardsNextThreshold * totalDist;
			float remaining = Vector3.Distance(theObject.transform.position,Points[p2]);
			// Within the threshold, spline to next rotation
			if(remaining < thresholdDist)
			{
				// percent falls from 1 to 0 as the object nears p2, so rotation moves from R1 to
				// R2; with 5 units of threshold and 2.5 remaining, it is halfway.
				float percent = (remaining / thresholdDist);// percent of way there
				theObject.transform.rotation = Quaternion.Slerp (R2, R1, percent);
			}
		}
		else if(faceToObject)
		{
			Vector3 lookAt = faceObject.transform.position;

			// Up is rebuilt perpendicular to the viewing direction within the vertical plane, so
			// the object looks at the target without roll.
			Vector3 BaseA = lookAt - theObject.transform.position;
			
			Vector3 left = Vector3.Cross(BaseA, Vector3.up);
			
			Vector3 BaseUp = -Vector3.Cross(BaseA, left);				
			Quaternion newRot = Quaternion.LookRotation(BaseA, BaseUp);

			theObject.transform.rotation = Quaternion.Slerp (RotStart, newRot, RotAdjustCounter);

			if(RotAdjustCounter < 1)
			{
				RotAdjustCounter += (RotAdjustSpeed * Time.deltaTime);
			}
			else
			{
				RotAdjustCounter = 1;
			}
		}

		// Position is recomputed from the spline every frame before the offset is added, so the
		// offset does not accumulate.
		theObject.transform.position = theObject.transform.position + PositionOffset;

	}

}
