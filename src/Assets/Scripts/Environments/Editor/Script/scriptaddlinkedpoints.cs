/*
 * Builds a tube-shaped path mesh through a list of points, each given either as "x,y,z"
 * coordinates (converted with ARDIToUnity) or as the name of an asset whose world position is
 * used. Begin chains the points into LinkagePoint nodes through Parent and Children, so each node
 * has at most one child. It hands the head node to a ShowLinkageSmooth component on a new sphere
 * object, which generates the geometry, then applies the line material and the PathColor tint. The
 * step finishes inside Begin, and Cleanup destroys the path object.
 */
using UnityEngine;
using System.Collections.Generic;

public class scriptaddlinkedpoints : ScriptStep 
{
	/// <summary>
	/// Space-separated tokens; a token with exactly three comma parts is read as coordinates, and
	/// any other token is looked up as an asset name, so "1,2,3 Door" yields two points.
	/// </summary>
	public string Points;
	public string Reverse = "True";
	private GameObject BaseObject;
	public string Name = "LinkedPath";

	/// <summary>
	/// Three comma-separated floats for red, green and blue; fewer than three parts makes the
	/// colour parsing in Begin index out of range.
	/// </summary>
	public string PathColor = "0,1,0";

	List<GameObject> PointObjects = new List<GameObject>();

	/// <summary>
	/// Head of the chain, passed to ShowLinkageSmooth as BaseElement.
	/// </summary>
	ShowLinkageSmooth.LinkagePoint First = null;

	public override void Begin() 
	{
		// A sphere primitive supplies the MeshRenderer that Begin later fetches to set the line
		// material.
		BaseObject = GameObject.CreatePrimitive (PrimitiveType.Sphere);

		GameObject Base = GameObject.Find ("Dynamic Object Base");
		if (Base != null) {
			BaseObject.transform.SetParent(Base.transform);
			BaseObject.AddComponent<ScriptedObject> (); 
		}

		BaseObject.name = Name;
		First = null;

		ShowLinkageSmooth.LinkagePoint Previous = null;

		string[] WorldPoints = Points.Split (' ');
		foreach (string P in WorldPoints) 
		{
				string[] args = P.Split (',');
				Vector3 pos;
				if (args.Length != 3) {
						GameObject G = VEAssetHierarchy.Find (P);
						// On an unresolvable token, Begin logs an error, raises a minor alarm and
						// finishes without attaching a ShowLinkageSmooth, so no path is generated.
						if (G == null) {
								Debug.LogError ("Error: point is not proper x,y,z format");
								AlarmManager.AddError ("Error: point is not proper x,y,z format", Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
								foreach (GameObject K in PointObjects) {
										Object.Destroy(K);
								}
								PointObjects.Clear ();
								Finished ();
								return;
						}
						pos = G.transform.position;
				} else {
						pos = new Vector3 (float.Parse(args[0]), float.Parse(args[1]), float.Parse(args[2]));
						pos = EnvironmentConstraints.ARDIToUnity(pos);
				}

				ShowLinkageSmooth.LinkagePoint RN = new ShowLinkageSmooth.LinkagePoint ();
				RN.position = pos;

				// Every node takes the base object's rotation, which is the primitive's initial
				// rotation.
				RN.rotation = BaseObject.transform.rotation;

				if (P == WorldPoints [0]) {
						First = RN;
				}

				// Linking each node as the single child of the previous one makes a linear chain
				// from the first token to the last.
				if (Previous != null) {
						RN.Parent = Previous;
						Previous.Children = new ShowLinkageSmooth.LinkagePoint[1]{ RN };
				}

				Previous = RN;
		}

		ShowLinkageSmooth RL = BaseObject.AddComponent<ShowLinkageSmooth> ();
		RL.BaseElement = First;
		RL.UpdateNeeded = true;
		RL.Faces = 6;
		RL.Radius = 0.075f;
		RL.Capped = false;
		// TerminationMesh, OriginMesh and PointMaterial all come from the RelationshipVis
		// component on the DataCore object.
		RL.TerminationPoint = DataCore.GetCore().GetComponent<RelationshipVis>().TerminationMesh;
		RL.OriginPoint = DataCore.GetCore().GetComponent<RelationshipVis>().OriginMesh;
		RL.PointMaterial = DataCore.GetCore().GetComponent<RelationshipVis>().PointMaterial;
		RL.Label = false;
		RL.TexOffset = PointObjects.Count * 0.1f;
		RL.Generate ();

		// ReverseDirection is parsed from Reverse and set after Generate has already run.
		RL.ReverseDirection = ParseBool (Reverse);

		MeshRenderer M = BaseObject.GetComponent<MeshRenderer> ();
		M.material = DataCore.GetCore ().GetComponent<RelationshipVis> ().LineMaterial;


		string[] PathRGB = PathColor.Split (',');

		Colourise C2 = BaseObject.AddComponent<Colourise> ();
		C2.ShaderProperty = "_Color";
		C2.Colour = new Color (float.Parse (PathRGB [0]), float.Parse (PathRGB [1]), float.Parse (PathRGB [2]));

		// Finishing at the end of Begin means the step does not hold the script; the path object
		// remains until Cleanup.
		Finished ();
	}

	public override void Cleanup() {
		Object.Destroy(BaseObject);
		base.Cleanup ();
	}
}



public class ScriptFollowLinkedPoints : MonoBehaviour {
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

	}
}
