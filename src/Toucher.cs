/*
 * Turns a left click on a marker into a scene change. Update casts a ray from the main camera, and
 * a hit on a MarkerDetail becomes MD. The marker's XML properties name the object and environment
 * assets, which two coroutines request over HTTP. Transitioning then lets a later Update fade
 * Environment and TargetObject in and place the target from the marker's Location value, once both
 * exist; TransitionComplete limits that to one pass. The Doc, Chart and Pop routines play
 * Animation clips on MenuOptions and ChartObject, recording a state code in ItemID and a deadline
 * in Tmr. Escaped restores the cameras and fades the details away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;
using UnityEngine;

public class Toucher : MonoBehaviour, EscapableAction 
{			
	/// <summary>
	/// State code for the menu animations: -2 after DocIn, -3 after ChartIn, -9 after DocOut or
	/// ChartOut, -1 after PopOut, and 1 after PopIn, where it names the next option.
	/// </summary>
	private int ItemID;
	
	public GameObject[] MenuOptions;
	public GameObject ChartObject;
	private int TransitionStage;
	
	GameObject ARCamera;
	GameObject BGCamera;
	GameObject EmuCamera;
	
	public Material DrawMaterial;
	
	Quaternion OriginalRotation;
	Quaternion TargetRotation;
	
	private GameObject Environment;
	private GameObject TargetObject;
	
	/// <summary>
	/// Time.time value at which the current animation step ends; -1 until a step sets it.
	/// </summary>
	private float Tmr = -1;
	private float TransitionTiming = -1;
	
	/// <summary>
	/// Transitioning is set by a successful click; TransitionComplete stops the fade and placement
	/// from repeating every frame.
	/// </summary>
	private bool Transitioning = false;
	private bool TransitionComplete = false;
	
	private MarkerDetail MD;
		
	void Start () {
	}
	
	IEnumerator RequestEnvironmentModel(object[] para){
		// para[0] must be a boxed int, or the cast throws. Yielding the WWW waits for the download
		// before its text is handed on.
		int ID = (int)para[0];
		
		WWW www = new WWW("http://localhost/api/getenvmodel.php?id=" + ID);
		
		yield return www;
		
		LoadEnvironment(www.text);
	}
	
	IEnumerator RequestObjectModel(object[] para){
		string ID = (string)para[0];
		
		WWW www = new WWW("http://localhost/api/getobjmodel.php?id=" + ID);
		
		yield return www;
		
		LoadObject(www.text);
	}
	
	void LoadObject(string S){
		Debug.Log("Loading Object Model from OBJ Model File...");
	}
	
	void LoadEnvironment(string S){
		Debug.Log("Loading Environment from OBJ Model File...");

		Debug.Log(S);
	}
	
	/// <summary>
	/// Reads MeshFilters on Environment itself, not on its children, and returns the first one's
	/// bounds; with none it falls back to a 10-unit cube at the origin.
	/// </summary>
	Bounds GetEnvironmentBounds(){
		MeshFilter[] MF = Environment.GetComponents<MeshFilter>();
		
		foreach(MeshFilter Mf in MF){
			return Mf.mesh.bounds;
		}
		
		return new Bounds(Vector3.zero, new Vector3(10, 10, 10));
	}
	
	void Update () {
		if(Transitioning && !TransitionComplete && Environment != null && TargetObject != null){
			
			FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
			
			FS.FadeItem(Environment, 1, true, false, 250);
			
			Bounds EnvironmentBounds = GetEnvironmentBounds();
			
			Debug.Log("Environment Boundaries - " + EnvironmentBounds);
			
			float LocX = 0;
			float LocY = 0;
			float LocZ = 0;
			
			XmlNodeList XNL = MD.XmlProperties.GetElementsByTagName("Location");
			
			if(XNL != null && XNL.Count > 0){
				Debug.Log("Location Value " + XNL[0].InnerText);
				// Location holds comma-separated percentages. With a single value nothing is set,
				// and a missing third value leaves LocZ at 0.
				string[] A = XNL[0].InnerText.Split(',');
				
				if(A.Length > 1){
					LocX = float.Parse(A[0]) / 100;
					LocY = float.Parse(A[1]) / 100;
					if(A.Length > 2){
						LocZ = float.Parse(A[2]) / 100;
					}
				}
			}
			
			// Maps 0–100 percent onto -10..10 and mirrors X and Z, taking height from the third
			// value: Location "25,50,10" gives 0.25, 0.5 and 0.1, and a position of (5, 2, 0).
			TargetObject.transform.position = new Vector3(-(LocX * 20 - 10), LocZ * 20, -(LocY * 20 - 10));
			
			FS.FadeItem(TargetObject, 1, true, false, 250);
			
			TransitionComplete = true;
		}
		
		if(Input.GetMouseButtonDown(0)){
			Ray R = Camera.main.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
			
			RaycastHit Hit;
			
			// Only colliders within 50000 units count, and a hit without a MarkerDetail ends the
			// click with MD unchanged.
			if(Physics.Raycast(R, out Hit, 50000)){
				MarkerDetail HitMD = Hit.collider.gameObject.GetComponent<MarkerDetail>();
				
				if(HitMD == null){
					return;
				}
				
				MD = HitMD;
				
				string ModelID = string.Empty;
				int AssetNumber = -1;
				
				XmlNodeList XNL = MD.XmlProperties.GetElementsByTagName("modelid");
				
				if(XNL != null && XNL.Count > 0){
					ModelID = XNL[0].InnerText;
					
					XNL = MD.XmlProperties.GetElementsByTagName("Location");
					
					object[] ObjRay = new object[]{ModelID, XNL[0].InnerText};
					
					StartCoroutine(RequestObjectModel(ObjRay));
				}
				
				XNL = MD.XmlProperties.GetElementsByTagName("environment");
				
				AssetNumber = -1;
				
				if(XNL != null && XNL.Count > 0){
					// If several assetid children exist, the last one wins.
					for(int i = 0; i < XNL[0].ChildNodes.Count; i++){
						if(XNL[0].ChildNodes[i].Name == "assetid"){
							AssetNumber = int.Parse(XNL[0].ChildNodes[i].InnerText);
						}
					}
				}
				
				// -1 means no environment asset was found; the click ends before Transitioning is
				// set, though an object request may already be running.
				if(AssetNumber == -1){
					Debug.Log("Failed To Find Asset Number for Search");
					return;
				}
				
				Debug.Log("Getting Details for Asset #" + AssetNumber);
				
				object[] EnvRay = new object[]{AssetNumber};
				
				StartCoroutine(RequestEnvironmentModel(EnvRay));
				
				Transitioning = true;
			}
		}
	}
	
	void OnGUI(){
	}
	
	/// <summary>
	/// Plays Transition on every option and sets ItemID to -2, which PopOut checks so that it calls
	/// DocOut instead.
	/// </summary>
	void DocIn(){
		#region Document Window
		for(int i = 0; i < MenuOptions.Length; i++){
			MenuOptions[i].GetComponent<Animation>().Play("Transition");
		}
		#endregion
		
		ItemID = -2;
		
		Tmr = Time.time + 0.45f;
		
	}

	void DocOut(){
		#region Document Window
		for(int i = 0; i < MenuOptions.Length; i++){
			MenuOptions[i].GetComponent<Animation>().Play("Transition");
		}
		#endregion
		
		ItemID = -9;
		
		Tmr = Time.time + 0.45f;
		
	}
	
	void ChartIn(){
		#region Document Window
		EnableObjects(ChartObject);
		
		// Starts at 1 so MenuOptions[0] keeps its own Transition clip; speed -1 from
		// normalizedTime 1 runs Popin backwards from its last frame, popping each item out.
		for(int i = 1; i < MenuOptions.Length; i++){
			#region Items Fade Out
			
			MenuOptions[i].GetComponent<Animation>()["Popin"].speed = -1f;
			MenuOptions[i].GetComponent<Animation>()["Popin"].normalizedTime = 1;
			MenuOptions[i].GetComponent<Animation>().Play("Popin");
			
			MenuOptions[i].GetComponent<Animation>()["Popin"].speed = -1f;
			MenuOptions[i].GetComponent<Animation>()["Popin"].normalizedTime = 1;
			#endregion
		}
		#endregion
		
		#region SharePrice Fade Out
		MenuOptions[0].GetComponent<Animation>().Play("Transition");
		#endregion
		
		#region Chart Fade In
		ChartObject.GetComponent<Animation>()["Appear"].speed = 1;
		ChartObject.GetComponent<Animation>()["Appear"].normalizedTime = 0;
		ChartObject.GetComponent<Animation>().Play("Appear");
		#endregion
		
		ItemID = -3;
		
		Tmr = Time.time + 0.45f;
		
	}

	void ChartOut(){
		#region Document Window
		for(int i = 1; i < MenuOptions.Length; i++){
			#region Items Fade In
			
			MenuOptions[i].GetComponent<Animation>()["Popin"].speed = 1f;
			MenuOptions[i].GetComponent<Animation>()["Popin"].normalizedTime = 0;
			MenuOptions[i].GetComponent<Animation>().Play("Popin");
			#endregion
		}
		#endregion
		
		#region SharePrice Fade In
		MenuOptions[0].GetComponent<Animation>().Play("Transition");
		#endregion
		
		#region Chart Fade Out
		ChartObject.GetComponent<Animation>()["Appear"].speed = -1;
		ChartObject.GetComponent<Animation>()["Appear"].normalizedTime = 1;
		ChartObject.GetComponent<Animation>().Play("Appear");
		#endregion
		
		ItemID = -9;
		
		Tmr = Time.time + 0.45f;
		
	}
	
	/// <summary>
	/// ItemID is 0 while it indexes the first option, then rises to 1; the next step is due 0.25
	/// seconds later.
	/// </summary>
	void PopIn(){
		ItemID = 0;
		
		EnableObjects(MenuOptions[ItemID]);
		
		MenuOptions[ItemID].GetComponent<Animation>()["Popin"].speed = 1f;
		MenuOptions[ItemID].GetComponent<Animation>()["Popin"].normalizedTime = 0;
		MenuOptions[ItemID].GetComponent<Animation>().Play("Popin");
		
		ItemID++;
		
		Tmr = Time.time + 0.25f;
		
	}

	void PopOut(){
		
		if(ItemID == -2){
			DocOut();
			return;
		}
		
		for(int i = 0; i < MenuOptions.Length; i++){
			MenuOptions[i].GetComponent<Animation>()["Popin"].speed = -1f;
			MenuOptions[i].GetComponent<Animation>()["Popin"].normalizedTime = 1;
			MenuOptions[i].GetComponent<Animation>().Play("Popin");
			
			MenuOptions[i].GetComponent<Animation>()["Popin"].speed = -1f;
			MenuOptions[i].GetComponent<Animation>()["Popin"].normalizedTime = 1;
		}
		
		Tmr = Time.time + 1.1f;
		
		ItemID = -1;
		
	}
	
	/// <summary>
	/// Activates the parent before recursing into its children; DisableObjects below works children
	/// first.
	/// </summary>
	void EnableObjects(GameObject G){
		G.active = true;
		
		for(int i = 0; i < G.transform.childCount; i++){
			EnableObjects(G.transform.GetChild(i).gameObject);
		}
	}
	
	void DisableObjects(GameObject G){
		for(int i = 0; i < G.transform.childCount; i++){
			DisableObjects(G.transform.GetChild(i).gameObject);
		}
		
		G.active = false;
	}

	public void Escaped()
	{
		Escapable.RemoveEscapable(this);
		
		if(ARCamera != null){
			ARCamera.SetActiveRecursively(true);
		}
		if(BGCamera != null){
			BGCamera.SetActiveRecursively(true);
		}
		if(EmuCamera != null){
			EmuCamera.SetActiveRecursively(true);
		}
		
		UnifiedMarkerTracking.UMT.SecondaryCamera.SetActiveRecursively(false);
		
		FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
		
		GameObject T3 = GameObject.Find("T3");
		
		Debug.Log("Escaping From Details");
		
		// Each step is wrapped, so a failure in RelationshipDetails or in fading T3 is logged, and
		// FS.Commit and the camera reset still run.
		try{
			RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
			RD.Escaped();
		}
		catch(Exception ex1){
			Debug.LogError(ex1.Message + " - " + ex1.StackTrace);
		}
		
		Debug.Log("Relationship Info Removed");
		try{
			Debug.Log("Fading T3");
			FS.FadeItem(T3, 0, true, false, 250);
		}
		catch(Exception ex){
			Debug.LogError(ex.Message + " - " + ex.StackTrace);
		}
		
		FS.Commit();
		
		UnifiedMarkerTracking.UMT.SecondaryCamera.GetComponent<Camera>().clearFlags = CameraClearFlags.Depth;
		
	}
}
