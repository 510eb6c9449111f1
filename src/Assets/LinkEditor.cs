/*
 * Builds a square-section tube mesh on this object that runs through the world positions of three
 * referenced GameObjects and rounds off the corners between them. Start adds a renderer and a
 * filter, then GenMesh does the work. GenMesh clears the shared lists, builds the cross-section
 * profile, and lets GeneratePath fill Path and turn it into FinalPath, a list of world-space ring
 * matrices. It then stitches rings of profile vertices into triangles. Rebuild only sets a flag,
 * so Update regenerates at most once per frame however often it is called, and the static helpers
 * supply the plane and line intersections used to find each bend's centre of rotation.
 */
using System.Collections.Generic;
using UnityEngine;
public class LinkEditor : MonoBehaviour {
	/// <summary>
	/// A control point of the path; SmoothedPath marks the two points that replace a split corner,
	/// and only SmoothPathOld reads it so those points are not split again.
	/// </summary>
	protected class PathPoint
	{
		public Vector3 Position;
		public Vector3 Scale;
		public Quaternion Rotation;
		public bool SmoothedPath;
		/// <summary>
		/// Leaves every field at its default, including an all-zero Quaternion rather than
		/// identity, so callers must assign Rotation, Scale and Position themselves.
		/// </summary>
		public PathPoint()
		{
			
		}
		public PathPoint(Vector3 P, Quaternion R, Vector3 S)
		{
			Position = P;
			Rotation = R;
			Scale = S;
		}
	}
	/// <summary>
	/// Only the transform position, rotation and localScale of these three are read, once per
	/// rebuild, so all three must be assigned before Start.
	/// </summary>
	public GameObject First;
	public GameObject Mid;
	public GameObject Last;
	/// <summary>
	/// Sets how much of the path each bend uses: SmoothPath takes MinBendLength * angle / 180, so
	/// with 2 a 90-degree corner starts 0.5 before the corner point and ends 0.5 after it.
	/// </summary>
	public float MinBendLength = 2;
	public Material MaterialToUse;
	/// <summary>
	/// Control points, emptied by GenMesh and appended to by GeneratePath on every rebuild.
	/// </summary>
	protected List<PathPoint> Path = new List<PathPoint>();
	/// <summary>
	/// World-space TRS matrices, one per ring of profile vertices, in order along the tube; the
	/// profile's XY plane is placed across each matrix's local Z.
	/// </summary>
	List<Matrix4x4> FinalPath = new List<Matrix4x4>();
	/// <summary>
	/// Cross-section outline; consecutive entries, and the last with the first, form one side of
	/// the tube.
	/// </summary>
	List<Vector3> Profile;
	bool Changed = false;
	bool SmoothShaded = true;

	void Update()
	{
		// Clearing the flag before GenMesh means a Rebuild issued during the rebuild is picked up
		// on the following frame.
		if (Changed)
		{
			Changed = false;
			GenMesh();
		}
	}
	// Use this for initialization
	void Start () 
	{
		CreateLink();
	}
	
	void CreateLink () {
		// Components are added only when no filter is cached, so a second call just regenerates
		// the mesh.
		if (MF == null)
		{
			MR = gameObject.AddComponent<MeshRenderer>();
			MR.material = MaterialToUse;
			MF = gameObject.AddComponent<MeshFilter>();
		}
		GenMesh();
	}

	void GenerateProfile()
	{
		Profile = new List<Vector3>();
		// A 2 by 2 square before scaling; each ring's Scale stretches it, so a localScale of
		// (0.5,0.5,1) gives a 1 by 1 section.
		Vector3 newPoint = new Vector3(1,-1,0);
		Profile.Add(newPoint);
		newPoint = new Vector3(1,1,0);
		Profile.Add(newPoint);
		newPoint = new Vector3(-1,1,0);
		Profile.Add(newPoint);
		newPoint = new Vector3(-1,-1,0);
		Profile.Add(newPoint);
		// A four-point profile switches to flat shading, which makes GenMesh duplicate every ring
		// so adjacent sides share no vertices.
		if (Profile.Count == 4)
		{
			SmoothShaded = false;
		} 
	}

	public void Rebuild()
	{
		// Deferred to Update, so several calls in one frame cost one rebuild.
		Changed = true;
	}
	/// <summary>
	/// Overrides must append to Path, which is empty on entry, and must fill FinalPath, because
	/// GenMesh builds vertices from FinalPath alone.
	/// </summary>
	protected virtual void GeneratePath()
	{
		Path.Add(new PathPoint(First.transform.position, First.transform.rotation, First.transform.localScale));
		Path.Add(new PathPoint(Mid.transform.position, Mid.transform.rotation, Mid.transform.localScale));
		Path.Add(new PathPoint(Last.transform.position, Last.transform.rotation, Last.transform.localScale));
		SmoothPath();
	}
	protected void CalculateRotations()
	{
		// Each point faces along the segment arriving at it, with world up as the up hint; this
		// needs at least two points.
		for (int i=1; i< Path.Count; i++)
		{
			Path[i].Rotation = Quaternion.LookRotation(Path[i].Position - Path[i-1].Position, Vector3.up);
		}
		// The first point has no incoming segment, so it copies the second point's facing.
		Path[0].Rotation = Path[1].Rotation;
	}
	/// <summary>
	/// Uniform Catmull-Rom interpolation between p1 and p2, with p0 and p3 shaping the tangents; at
	/// t=0 it returns p1, and at t=1 the p0, p1 and p3 coefficients cancel to zero, leaving p2.
	/// </summary>
	Vector3 SplineSolver(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float x = 0f, y = 0f, z = 0f;
		float tt = t * t;
		float ttt = tt * t;
		x = 0.5f * ((2 * p1.x) +
		            (-p0.x + p2.x) * t +
		            (2 * p0.x - 5 * p1.x + 4 * p2.x - p3.x) * tt +
		            (-p0.x + 3 * p1.x - 3 * p2.x + p3.x) * ttt);
		y = 0.5f * ((2 * p1.y) +
		            (-p0.y + p2.y) * t +
		            (2 * p0.y - 5 * p1.y + 4 * p2.y - p3.y) * tt +
		            (-p0.y + 3 * p1.y - 3 * p2.y + p3.y) * ttt);
		z = 0.5f * ((2 * p1.z) +
		            (-p0.z + p2.z) * t +
		            (2 * p0.z - 5 * p1.z + 4 * p2.z - p3.z) * tt +
		            (-p0.z + 3 * p1.z - 3 * p2.z + p3.z) * ttt);
		return new Vector3(x,y,z);
	}
	protected void SmoothPath()
	{
		// Each control point yields either its own ring, or a swept arc of rings that replaces the
		// sharp corner with a bend.
		for (int i=0; i < Path.Count; i++)
		{
			Vector3 Vector1 = Path[i].Rotation * Vector3.forward;
			// Vector2 copies the point's forward before Vector1 is overwritten, so the last point
			// compares its incoming segment with its own facing and the first point compares its
			// facing with its outgoing segment.
			Vector3 Vector2 = Vector1;
			
			Vector3 LastScale = Path[i].Scale;
			Vector3 NextScale = Path[i].Scale;
			
			//Start
			Quaternion LastRotation = Path[i].Rotation;
			//End
			Quaternion NextRotation = Path[i].Rotation;
			
			if (i > 0)
			{
				Vector1 = Path[i].Position - Path[i-1].Position;
				LastScale = Path[i-1].Scale;
				LastRotation = Path[i-1].Rotation;
			}
			if ( i< Path.Count-1)
			{
				Vector2 = ( Path[i+1].Position - Path[i].Position);
				NextScale = Path[i+1].Scale;
				NextRotation = Path[i+1].Rotation;
			}
			
			Vector3 Vector1Normalized = Vector1.normalized;
			Vector3 Vector2Normalized = Vector2.normalized;
			Debug.Log ("Vectors - " + Vector1Normalized + " / " + Vector2Normalized);
				
			float AngleDifference = Vector3.Angle(Vector1Normalized, Vector2Normalized);
			
			// Below 0.01 degrees the point counts as straight and keeps its own ring.
			if (Mathf.Abs (AngleDifference) >= 0.01f)
			{
				Debug.Log ("Smoothing Required For Movement Between " + Vector1Normalized + " and " + Vector2Normalized + 
				           " (Point " + i +", " + AngleDifference + " Degrees)");
				
				// Worked case: MinBendLength 2 and a 90-degree turn give Distance 1, so each
				// tangent point sits 0.5 from the corner.
				float Distance = (MinBendLength * AngleDifference) / 180f;
				
				PathPoint CurrentPoint = Path[i];
				
				
				Matrix4x4 TempMatrix = Matrix4x4.TRS(Vector3.zero, CurrentPoint.Rotation, new Vector3(1,1,1));
				
				
				
				float FirstMagnitude = Vector1.magnitude;
				float SecondMagnitude = Vector2.magnitude;
				
				// Tangent rings blend scale by how far along each segment they sit: a segment 4
				// long and half-distance 0.5 give FirstPositionPercent 0.875 toward this point's
				// scale and SecondPositionPercent 0.125.
				float FirstPositionPercent = 1f - ((Distance / 2f) / FirstMagnitude);
				float SecondPositionPercent = (Distance / 2f) / SecondMagnitude;

				
				
				
				PathPoint FirstPoint = new PathPoint();
				// The entry ring faces along the incoming segment but keeps the corner's own up
				// axis, so the section does not twist at the bend.
				FirstPoint.Rotation = Quaternion.LookRotation(Vector1Normalized, Path[i].Rotation * Vector3.up );
				FirstPoint.Scale = Vector3.Lerp(LastScale, Path[i].Scale, FirstPositionPercent); 
				Vector3 MatrixPosition = Vector1Normalized;
				MatrixPosition.Normalize();
				
				// Position starts at zero, so this sets it to the corner pulled back half the bend
				// distance along the incoming direction.
				FirstPoint.Position += CurrentPoint.Position - MatrixPosition * ((Distance/2f));
				
				PathPoint SecondPoint = new PathPoint();
				SecondPoint.Position = Path[i].Position + (Vector2Normalized * (Distance/2f));
				SecondPoint.Rotation = Quaternion.LookRotation(Vector2Normalized, Path[i].Rotation * Vector3.up);
				SecondPoint.Scale = Vector3.Lerp (Path[i].Scale, NextScale, SecondPositionPercent);
				
				FirstPoint.SmoothedPath = true;
				SecondPoint.SmoothedPath = true;

				// Each plane is normal to the direction of travel at its tangent point, so an arc
				// meeting both tangents has its centre on the line where the planes cross.
				Vector3 PlaneNormal1 = FirstPoint.Rotation * Vector3.forward;
				Vector3 PlanePoint1 = FirstPoint.Position;

				Vector3 PlaneNormal2 = SecondPoint.Rotation * Vector3.forward;
				Vector3 PlanePoint2 = SecondPoint.Position;
				
				Vector3 IntersectionPoint, IntersectionVector;
				IntersectionPoint = new Vector3();
				IntersectionVector = new Vector3();
				// Nearly parallel normals, meaning a shallow bend, make this fail and fall back to
				// two plain rings.
				if (PlanePlaneIntersection(out IntersectionPoint, out IntersectionVector, PlaneNormal1, PlanePoint1, PlaneNormal2, PlanePoint2))
				{
					Vector3 FinalPoint;
					FinalPoint = new Vector3();
					
					// The line's direction is used as both line vector and plane normal, so this
					// picks the point on the axis level with FirstPoint, which is then used as the
					// pivot of the arc.
					if(LinePlaneIntersection(out FinalPoint, IntersectionPoint, IntersectionVector, IntersectionVector, FirstPoint.Position))
					{
						
						Debug.Log ("Center Of Rotation: " + FinalPoint + " For Angle " + AngleDifference);
						Vector3 ScaleMatrixPosition = new Vector3(1,1,1);
						
						
						// One ring per 5 degrees with at least 2, so 90 degrees gives 18 rings and
						// 7 degrees gives 2.
						float NumberPoints = Mathf.Floor (AngleDifference / 5f);
						if (NumberPoints < 2)
						{
							NumberPoints = (float) 2;	
						}
						
						for (int j=0; j < NumberPoints; j++)
						{
							float RotationPosition = j / (NumberPoints - 1f);
							// The composed matrix is translate(centre) * slerped rotation *
							// inverse(first rotation) * translate(-centre), which swings
							// FirstPoint's frame about the centre: j=0 reproduces FirstPoint and
							// the last j reaches SecondPoint's orientation, while scale stays
							// FirstPoint.Scale throughout.
							Matrix4x4 RotationMatrix = Matrix4x4.TRS(FinalPoint, Quaternion.Slerp(FirstPoint.Rotation, SecondPoint.Rotation, RotationPosition), ScaleMatrixPosition);
							try
							{
								RotationMatrix *=Matrix4x4.TRS(Vector3.zero,  Quaternion.Inverse(FirstPoint.Rotation), ScaleMatrixPosition);
								RotationMatrix *=  Matrix4x4.TRS(-FinalPoint,Quaternion.identity,ScaleMatrixPosition);
							}
							catch (System.Exception)
							{
								Debug.Log ("Failed Slerping!");
							}
						
							FinalPath.Add(RotationMatrix * Matrix4x4.TRS(FirstPoint.Position, FirstPoint.Rotation, FirstPoint.Scale));
							
						}
						
						
						
					}
					else
					{	
						// No usable centre, so the corner is cut with just the entry and exit
						// rings.
						FinalPath.Add(Matrix4x4.TRS(FirstPoint.Position, FirstPoint.Rotation, FirstPoint.Scale));
						FinalPath.Add(Matrix4x4.TRS(SecondPoint.Position, SecondPoint.Rotation, SecondPoint.Scale));						
					}
						
				}
				else
				{	
					FinalPath.Add(Matrix4x4.TRS(FirstPoint.Position, FirstPoint.Rotation, FirstPoint.Scale));
					FinalPath.Add(Matrix4x4.TRS(SecondPoint.Position, SecondPoint.Rotation, SecondPoint.Scale));				
				}
				
			}	
			else
			{
				// A straight point contributes its own ring unchanged.
				FinalPath.Add(Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));
			}
		}
		
		for (int i=0; i < Path.Count; i++)
		{
			Debug.Log ("Path Element #" + i + " = " + Path[i].Position + " / " + Path[i].Rotation.eulerAngles);
		}
	}
	void SmoothPathNice()
	{
		// The first point is emitted unchanged and the last after the loop, so only interior
		// points, compared by their own facing against the outgoing segment, can become bends.
		FinalPath.Add(Matrix4x4.TRS (Path[0].Position, Path[0].Rotation, Path[0].Scale));
		
		for (int i=1; i < Path.Count; i++)
		{
			Vector3 Vector1 = -(Path[i].Rotation * Vector3.forward);
			Vector3 Vector2 = -Vector1;
			
			if ( i< Path.Count-1)
			{
				Vector1 = Path[i].Rotation * Vector3.forward;
				Vector2 = ( Path[i+1].Position - Path[i].Position);
				
				Vector1.Normalize();
				Vector2.Normalize();
				
				float AngleDifference = Vector3.Angle(Vector1, Vector2);
				
				if (Mathf.Abs (AngleDifference) >= 0.01f)
				{
					Debug.Log ("Smoothing Required For Movement Between " + (i) + " ( " + Path[i].Position +" ) and " + (i+1) + " ( " + Path[i+1].Position + " ) ");
				
					float Distance = (MinBendLength * AngleDifference) / 180f;
					
					
					PathPoint CurrentPoint = Path[i];
					
					Matrix4x4 TempMatrix = Matrix4x4.TRS(Vector3.zero, CurrentPoint.Rotation, new Vector3(1,1,1));
				
					float FirstMagnitude;
					
					Vector3 Q = Path[i].Position - Path[i-1].Position;
					
					FirstMagnitude = Q.magnitude;
					
					float SecondMagnitude;
					Vector3 R = Path[i+1].Position - Path[i].Position;
					
					SecondMagnitude = R.magnitude;
					
					float FirstPositionPercent = 1f - ((Distance / 2f) / FirstMagnitude);
					float SecondPositionPercent = (Distance / 2f) / SecondMagnitude;
				
				
					// When half the bend would overshoot the incoming segment, the corner itself
					// is pushed along its own facing by the excess and the magnitudes are redone;
					// for example half-distance 1.5 against a segment of 1 moves the point 0.5,
					// and this changes Path permanently.
					if ( (Distance / 2f) > FirstMagnitude)
					{
					
					
						float AdjustmentDistance = (Distance / 2f) - FirstMagnitude;
						
						Path[i].Position = Path[i].Position + ( Path[i].Rotation * Vector3.forward) * AdjustmentDistance;
						
						Vector3 Z = Path[i].Position - Path[i-1].Position;
						FirstMagnitude = Z.magnitude;	
						
						Vector3 Zp = Path[i+1].Position - Path[i].Position;
						SecondMagnitude = Zp.magnitude;
						FirstPositionPercent = 1f - ((Distance / 2f) / FirstMagnitude);
						SecondPositionPercent = (Distance / 2f) / SecondMagnitude;
						
						
						CurrentPoint = Path[i];
					}
				
				
					PathPoint FirstPoint = new PathPoint();
					// The entry ring here keeps the corner's own rotation instead of facing along
					// the incoming segment.
					FirstPoint.Rotation = CurrentPoint.Rotation;
					FirstPoint.Scale = Vector3.Lerp(Path[i-1].Scale, Path[i].Scale, FirstPositionPercent); 
					Vector3 MatrixPosition = TempMatrix.MultiplyVector(Vector3.forward);
					MatrixPosition.Normalize();
				
					FirstPoint.Position += CurrentPoint.Position - MatrixPosition * ((Distance/2f));
				
				
				
					Vector3 Vector2Normalized = ( Path[i+1].Position - Path[i].Position);
					Vector2Normalized.Normalize();
				
				
				
					PathPoint SecondPoint = new PathPoint();
					SecondPoint.Position = Path[i].Position + (Vector2Normalized * (Distance/2f));
					SecondPoint.Rotation = Quaternion.LookRotation(Vector2Normalized, Path[i].Rotation * Vector3.up);
					SecondPoint.Scale = Vector3.Lerp (Path[i].Scale, Path[i+1].Scale, SecondPositionPercent);

					FirstPoint.SmoothedPath = true;
					SecondPoint.SmoothedPath = true;
					
					Vector3 PlaneNormal1 = FirstPoint.Rotation * Vector3.forward;
					Vector3 PlanePoint1 = FirstPoint.Position;
				
					Vector3 PlaneNormal2 = SecondPoint.Rotation * Vector3.forward;
					Vector3 PlanePoint2 = SecondPoint.Position;
				
					Vector3 IntersectionPoint, IntersectionVector;
					IntersectionPoint = new Vector3();
					IntersectionVector = new Vector3();
					if (PlanePlaneIntersection(out IntersectionPoint, out IntersectionVector, PlaneNormal1, PlanePoint1, PlaneNormal2, PlanePoint2))
					{
						Vector3 FinalPoint;
						FinalPoint = new Vector3();
					
						if(LinePlaneIntersection(out FinalPoint, IntersectionPoint, IntersectionVector, IntersectionVector, FirstPoint.Position))
						{
						
							Debug.Log ("Center Of Rotation: " + FinalPoint + " For Angle " + AngleDifference);
							
							FinalPath.Add(Matrix4x4.TRS(FirstPoint.Position, FirstPoint.Rotation, FirstPoint.Scale));
							
							Vector3 ScaleMatrixPosition = new Vector3(1,1,1);
							
							// One step per 8 degrees, and the loop emits only the interior steps
							// between the entry and exit rings: 90 degrees gives 11, so 9 interior
							// rings, and angles under 24 degrees give none.
							float NumberPoints = Mathf.Floor (AngleDifference / 8f);
							
							for (int j=1; j < NumberPoints -1; j++)
							{
								float RotationPosition = j / (NumberPoints - 1f);
								Matrix4x4 RotationMatrix = Matrix4x4.TRS(FinalPoint, Quaternion.Slerp(FirstPoint.Rotation, SecondPoint.Rotation, RotationPosition), ScaleMatrixPosition );
								RotationMatrix *= Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(FirstPoint.Rotation), ScaleMatrixPosition );
								RotationMatrix *=  Matrix4x4.TRS(-FinalPoint,Quaternion.identity,ScaleMatrixPosition);
							
								FinalPath.Add(RotationMatrix * Matrix4x4.TRS(FirstPoint.Position, FirstPoint.Rotation, FirstPoint.Scale));
							}
							
							
							
							FinalPath.Add(Matrix4x4.TRS(SecondPoint.Position, SecondPoint.Rotation, SecondPoint.Scale));
						
						}
						else
						{	
							Debug.LogError ("WTF? No intersection? That makes no sense!");
						
							FinalPath.Add(Matrix4x4.TRS(FirstPoint.Position, FirstPoint.Rotation, FirstPoint.Scale));
							FinalPath.Add(Matrix4x4.TRS(SecondPoint.Position, SecondPoint.Rotation, SecondPoint.Scale));						
						}
						
					}
					else
					{	
						Debug.LogError ("WTF? No plane intersection? These must be unrelated.");

						
						FinalPath.Add(Matrix4x4.TRS(FirstPoint.Position, FirstPoint.Rotation, FirstPoint.Scale));
						FinalPath.Add(Matrix4x4.TRS(SecondPoint.Position, SecondPoint.Rotation, SecondPoint.Scale));				
					}
					
					
				}	
				else
				{
					FinalPath.Add(Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));
				}
			}
		}
	
		// The loop never emits the last index, so it is added here.
		FinalPath.Add(Matrix4x4.TRS(Path[Path.Count-1].Position, Path[Path.Count-1].Rotation, Path[Path.Count-1].Scale));
		
		for (int i=0; i < Path.Count; i++)
		{
			Debug.Log ("Path Element #" + i + " = " + Path[i].Position + " / " + Path[i].Rotation.eulerAngles);
		}
			
	}
	
	public static bool PlanePlaneIntersection(out Vector3 linePoint, out Vector3 lineVec, Vector3 plane1Normal, Vector3 plane1Position, Vector3 plane2Normal, Vector3 plane2Position)
	{

		// Both outputs are zero whenever the method returns false.
		linePoint = Vector3.zero;
		lineVec = Vector3.zero;
		
 
		//get the cross product of the normals , which is the vector of intersection
		lineVec = Vector3.Cross(plane1Normal, plane2Normal);
 
		//get a new vector who is in the same direction from one of the plane than the normal of the other plane. (Normalize)
		Vector3 ldir = Vector3.Cross(plane2Normal, lineVec); 
 
		//get the denominator of the interssection
		float denom = Vector3.Dot(plane1Normal, ldir);
		
		//if the denominator of the interssection is 0, than there is no intersection , exit with return false;
		if (Mathf.Abs(denom) > 0.006f)
		{
			//normaly the line have to pass to the plane (is not necessary true) 
			//To pass, we need to a pont in the line, then, we can move the line to that point. (0,0,0) is a point by default
			Vector3 plane1toPlane2 = plane1Position - plane2Position;
 
			//get the d from the interssection calculation (dot product)
			float t = Vector3.Dot(plane1Normal, plane1toPlane2) / denom;
			//add to the line, the position P, and the distance from the position P (the plane position) to the interssection 
			linePoint = plane2Position + t * ldir;
 
			return true;
			
		}			
		return false;
	}	
	

	
	
	/* A line intersects a plane at one point, and a plane contains an infinite number of lines. Because of this,
	 * you can only use a line-plane intersection function to work out where ONE plane crosses a specifc line.
	 * 
	*/
	
	public static bool LinePlaneIntersection(out Vector3 intersection, Vector3 linePoint, Vector3 lineVec, Vector3 planeNormal, Vector3 planePoint)
	{
		// itr divides the plane-side projection n by d; SetVectorLength then makes the offset itr
		// units long in lineVec's direction, and d of exactly zero (line parallel to plane or zero
		// lineVec) returns false with the output at zero.
		intersection = Vector3.zero;
		float itr;
		
		float n = Vector3.Dot(planePoint - linePoint, planeNormal);
		float d = Vector3.Dot(lineVec, planeNormal);
		
		if (d != 0)
		{
			itr = n / d;
		
			Vector3 DivergeVector = SetVectorLength(lineVec, itr);
			intersection = linePoint + DivergeVector;
			
			return true;
		}
		
		return false;
	}	
	
	

	
	public static void PlaneFrom3Points(out Vector3 planeNormal, out Vector3 planePoint, Vector3 pointA, Vector3 pointB, Vector3 pointC)
	{
		planeNormal = Vector3.zero;
		planePoint = Vector3.zero;
		
		Vector3 AB =  (pointB - pointA);
		Vector3 AC = (pointC - pointA);
		// Worked case: A(0,0,0), B(3,0,0), C(0,3,0) give normal (0,0,1), and the two medians meet
		// at the centroid (1,1,0), which becomes planePoint.
		planeNormal = Vector3.Normalize(Vector3.Cross(AB, AC));
 
		//get the middle point of the AB and AC
		Vector3 midpointAB = pointA + (AB / 2);
		Vector3 midpointAC = pointA + (AC / 2);
 
		//then we create the line whitch pass by the point C and B , and the line who pass by the point A and C
		//then, we have two line on the same plane, we have to get the interssection
		Vector3 ABintersect = pointC - midpointAB;
		Vector3 ACintersect = pointB - midpointAC;
 
		Vector3 ip;//will not be used after, but closestpointlineTOlinepoint is better with that.
		// Collinear points make the medians parallel, so planePoint stays at zero and the normal
		// is zero as well.
		ClosestPointsOnTwoLines(out planePoint, out ip, midpointAB, ABintersect, midpointAC, ACintersect);
	}
	 
	public static Vector3 SetVectorLength(Vector3 vector, float size)
	{
		//normalize the vector
		Vector3 vectorNormalized = Vector3.Normalize(vector);
		//scale the vector
		vectorNormalized = vectorNormalized * size;

		return vectorNormalized;
	}
	 
	// closestPointLine1 and closestPointLine2 are the resulte,
	/*
	 closestPointLine1 is the point from the FIRST POINT for the FIRST VECTOR.
	 closestPointLine2 is the point form the SECOND POINT for the SECOND VECTOR
	*/
		public static bool ClosestPointsOnTwoLines(out Vector3 closestPointLine1, out Vector3 closestPointLine2, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
	{
		closestPointLine1 = Vector3.zero;
		closestPointLine2 = Vector3.zero;
 
		float a = Vector3.Dot(lineVec1, lineVec1);
		float b = Vector3.Dot(lineVec1, lineVec2);
		float e = Vector3.Dot(lineVec2, lineVec2);
 
		// d is zero only for parallel directions or a zero vector; the exact comparison lets
		// nearly parallel lines through with very large s and t.
		float d = a * e - b * b;
 
		//lines are not parallel
		if(d != 0.0f)
		{
			Vector3 r = linePoint1 - linePoint2;
			float c = Vector3.Dot(lineVec1, r);
			float f = Vector3.Dot(lineVec2, r);
 
			float s = (b*f - c*e) / d;
			float t = (a*f - c*b) / d;
 
			closestPointLine1 = linePoint1 + lineVec1 * s;
			closestPointLine2 = linePoint2 + lineVec2 * t;
 
			return true;
		}
 
		else
		{
			return false;
		}
		}
		void SmoothPathOld()
		{
		for (int i=0; i < Path.Count; i++)
		{
			Debug.Log ("Path Element #" + i + " = " + Path[i].Position);
		}
		FinalPath.Add(Matrix4x4.TRS (Path[0].Position, Path[0].Rotation, Path[0].Scale));
		
		// This variant splits corners inside Path itself and emits one ring per resulting point,
		// without a swept arc.
		for (int i=1; i < Path.Count; i++)
		{

			// This rotation difference is only logged; the split decision below uses the movement
			// directions.
			float AngleDifference = Quaternion.Angle (Path[i].Rotation, Path[i-1].Rotation );
			
			if (Mathf.Abs (AngleDifference) >= 0.01f)
			{
				Debug.Log ("Smoothing Required At Point " + (i) + " - " + AngleDifference + " Degrees");
			}
			
			if ( i< Path.Count-1)
			{
				Vector3 Vector1 = (Path[i].Position - Path[i-1].Position );
				Vector3 Vector2 = ( Path[i+1].Position - Path[i].Position);
				
				Vector1.Normalize();
				Vector2.Normalize();
				
				AngleDifference = Vector3.Angle(Vector1, Vector2);
				
				if (Mathf.Abs (AngleDifference) >= 0.01f)
				{
					Debug.Log ("Smoothing Required For Movement Between " + (i) + " and " + (i+1));
				
					// Divides by 90, so bends here take twice the length that SmoothPath gives the
					// same angle.
					float Distance = (MinBendLength * AngleDifference) / 90f;
					
					
					// The exit point inserted at i+1 is visited next and carries the flag, so it
					// is emitted but not split again.
					if (!Path[i].SmoothedPath)
					{
					PathPoint CurrentPoint = Path[i];
					
					
					Matrix4x4 TempMatrix = Matrix4x4.TRS(Vector3.zero, CurrentPoint.Rotation, new Vector3(1,1,1));
				
					float FirstMagnitude;
					
					Vector3 Q = Path[i].Position - Path[i-1].Position;
					
					FirstMagnitude = Q.magnitude;
					
					float SecondMagnitude;
					Vector3 R = Path[i+1].Position - Path[i].Position;
					
					SecondMagnitude = R.magnitude;
					
					
				
					
					float FirstPositionPercent = 1f - ((Distance / 2f) / FirstMagnitude);
					float SecondPositionPercent = (Distance / 2f) / SecondMagnitude;
				
				
					PathPoint FirstPoint = new PathPoint();
					FirstPoint.Rotation = CurrentPoint.Rotation;
					FirstPoint.Scale = Vector3.Lerp(Path[i-1].Scale, Path[i].Scale, FirstPositionPercent); 
					Vector3 MatrixPosition = TempMatrix.MultiplyVector(Vector3.forward);
					MatrixPosition.Normalize();
				
					FirstPoint.Position += CurrentPoint.Position - MatrixPosition * ((Distance/2f));
				
				
				
					Vector3 Vector2Normalized = ( Path[i+1].Position - Path[i].Position);
					Vector2Normalized.Normalize();
				
				
				
					PathPoint SecondPoint = new PathPoint();
					SecondPoint.Position = Path[i].Position + (Vector2Normalized * (Distance/2f));
					SecondPoint.Rotation = Quaternion.LookRotation(Vector2Normalized, Path[i].Rotation * Vector3.up);
					SecondPoint.Scale = Vector3.Lerp (Path[i].Scale, Path[i+1].Scale, SecondPositionPercent);
				
					FirstPoint.SmoothedPath = true;
					SecondPoint.SmoothedPath = true;
				
					Debug.Log ("Removing Item " + i + " At " + Path[i].Position);
					// The corner is replaced by the entry and exit points, growing Path by one;
					// the loop re-reads Path.Count, so the extra point is still visited.
					Path.RemoveAt(i);
					Path.Insert(i, FirstPoint);
					Path.Insert(i+1, SecondPoint);
				
					Debug.Log ("Adding Corners @ " + Path[i].Position + " and " + Path[i+1].Position);
					
					
					}
					
					// After a split, Path[i] is the new entry point, so its ring is the one
					// emitted here.
					FinalPath.Add(Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));
					
				}	
				else
				{
					FinalPath.Add(Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));
				}
			}
			else
			{	
				FinalPath.Add(Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));
			}
		}
		}
		void GenMesh()
		{
			// The generators append, so all three lists must be emptied first or old rings would
			// remain.
			Path.Clear();
			if (FinalPath != null)
			{
				FinalPath.Clear();
			}
			if (Profile != null)
			{
				Profile.Clear();
			}
			GenerateProfile();
			GeneratePath();
			Vertices = new List<Vector3>();
			Triangles = new List<int>();
			for (int i=0; i < FinalPath.Count; i++)
			{
				Matrix4x4 TempMatrix = FinalPath[i];
				
				for (int j=0; j < Profile.Count; j++)
				{
					// FinalPath is in world space while the mesh is drawn in this object's local
					// space, hence the inverse transform.
					Vertices.Add (transform.InverseTransformPoint(TempMatrix.MultiplyPoint(Profile[j])));
				}
				if (!SmoothShaded)
				{
					for (int j=0; j < Profile.Count; j++)
					{
						Vertices.Add (transform.InverseTransformPoint(TempMatrix.MultiplyPoint(Profile[j])));
					}
				}
				
				if (i > 0)
				{
					// Points at the previous ring and the current one; with flat shading each ring
					// holds 8 vertices, so at the second ring Vertices.Count is 16, FirstStart is
					// 0 and SecondStart is 8.
					int FirstStart = Vertices.Count - Profile.Count * 2;
					int SecondStart = FirstStart + Profile.Count;
					if (!SmoothShaded)
					{
						FirstStart = Vertices.Count - Profile.Count * 4;
						SecondStart = FirstStart + Profile.Count * 2;
					}
					for (int j=0; j < Profile.Count; j++)
					{
						bool BackHalf = false;
						// Even sides use the first copy of a ring and odd sides the second, so
						// each vertex feeds exactly one face and RecalculateNormals produces hard
						// edges; side 3 wraps Forward1 to index 0 and then shifts it into the
						// second copy.
						if (j == 0 || j % 2 == 0)
						{
							BackHalf = true;
						}
						int Current1 = FirstStart + j;
						int Current2 = SecondStart + j;
						int Forward1 = FirstStart + j + 1;
						if (j == Profile.Count-1)
						{
							Forward1 = FirstStart;
						}
						int Forward2 = SecondStart + j + 1;
						if (j == Profile.Count-1)
						{
							Forward2 = SecondStart;
						}
						
						
						if (!SmoothShaded)
						{
							if (!BackHalf)
							{
								Forward1 = Forward1 + Profile.Count;
								Forward2 = Forward2 + Profile.Count;
								Current1 = Current1 + Profile.Count;
								Current2 = Current2 + Profile.Count;
							}
						}
						
						// Two triangles per side quad, both wound the same way.
						Triangles.Add(Current2);
						Triangles.Add (Current1);
						Triangles.Add (Forward2);
						
						Triangles.Add(Forward2);
						Triangles.Add (Current1);
						Triangles.Add (Forward1);
						
					}
					
				}
			}
			
			// An existing mesh is cleared and refilled in place rather than replaced.
			if (MF.sharedMesh != null)
			{
				Msh = MF.sharedMesh;
				Msh.Clear();
			}
			else
			{
				Msh = new Mesh();
			}
			
			Msh.vertices = Vertices.ToArray();
			Msh.SetTriangles(Triangles.ToArray(), 0);
			Msh.RecalculateBounds();
			// Normals are computed after the triangles are set, because they depend on them.
			Msh.RecalculateNormals();
			MF.sharedMesh = Msh;
		}

/// <summary>
/// Rebuilt by every GenMesh call; Msh is the mesh placed on MF and is reused across rebuilds.
/// </summary>
List<int> Triangles;
	List<Vector3> Vertices;
	Mesh Msh;
	MeshFilter MF;
	MeshRenderer MR;
}
