/*
 * Sets one asset's pose in a single step; a Target of "Camera" maps to the asset named "Player".
 * With AttachTo, the object snaps to that asset's position and rotation, is parented to it, and
 * Position becomes local. Otherwise Position is a world position. Then LocalPosition is applied as
 * a translation along the object's own axes, followed by facing a point and then facing an object.
 * The step always finishes inside Begin, even when the target is missing.
 */
using UnityEngine;
using System;

using static ScriptSystem2;

public class scriptsetposition : ScriptStep 
{
		public string Target;
		public string Position;
		public string AttachTo;
		public string FaceTowardsPoint;
		public string FaceTowardsObject;

		public string LocalPosition = "0,0,0";

		public override void Begin() 
		{
			GameObject theObject = null;

			if (Target == "Camera") 
			{
				theObject = VEAssetHierarchy.Find("Player");
			} 
			else 
			{
				theObject = VEAssetHierarchy.Find(Target);
			}

			if (theObject != null) 
			{
			Debug.Log ("Object found - " + theObject.name);
				if(AttachTo != null)
				{
					GameObject AT = VEAssetHierarchy.Find(AttachTo);
					if(AT != null)
					{
						theObject.transform.position = AT.transform.position;
						theObject.transform.rotation = AT.transform.rotation;
						// Because the pose already matches AT, keeping the world pose leaves the
						// local position zero and the local rotation identity.
						theObject.transform.SetParent(AT.transform, true);

						if(Position != null)
						{
							theObject.transform.localPosition = ScriptStepUtils.ParsePosition (Position);
						}
					}
				}
				else
				{
					if(Position != null)
					{
						Vector3 myPosition = ScriptStepUtils.ParsePosition (Position);
						Debug.Log ("Setting position - " + myPosition);						
						theObject.transform.position = myPosition;
					}
				}

				// The default "0,0,0" makes this a zero move unless LocalPosition is set;
				// Translate defaults to the object's local axes.
				if(LocalPosition != null)
				{
					Vector3 local = ScriptStepUtils.ParsePosition (LocalPosition);
					theObject.transform.Translate (local);
				}

				if(FaceTowardsPoint != null)
				{
						Vector3 lookAt = ScriptStepUtils.ParsePosition (FaceTowardsPoint);
						Vector3 BaseA = lookAt - theObject.transform.position;
						// The left vector is the cross of the view direction and world up, and its
						// cross with the view gives an up vector with no roll.
						Vector3 left = Vector3.Cross(BaseA, Vector3.up);
						Vector3 BaseUp = -Vector3.Cross(BaseA, left);
						theObject.transform.rotation = Quaternion.LookRotation(BaseA, BaseUp);
				}

				// Applied after FaceTowardsPoint, so when both are given, the object's direction
				// is the one kept.
				if(FaceTowardsObject != null)
				{
					GameObject FaceObj = VEAssetHierarchy.Find(FaceTowardsObject);	
					if(FaceObj != null)
					{
						Vector3 lookAt = FaceObj.transform.position;
						Vector3 BaseA = lookAt - theObject.transform.position;
						Vector3 left = Vector3.Cross(BaseA, Vector3.up);
						Vector3 BaseUp = -Vector3.Cross(BaseA, left);
						theObject.transform.rotation = Quaternion.LookRotation(BaseA,BaseUp);
					}
					else
					{
						AlarmManager.AddError ("Unable to locate asset: " + FaceTowardsObject, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
					}
				}
			} 
			else 
			{
				Debug.Log ("Error: No object with the name: " + Target + " - could be found in the scene.");
				AlarmManager.AddError ("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
			}
			Finished ();
				
		}
}
