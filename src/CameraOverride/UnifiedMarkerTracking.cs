using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

// AR marker tracking: markers in the scene (FieldARMarker) register here; a scan of an asset's marker fetches the
// asset's details from the server into a MarkerDetail on the marker (read by Toucher/ToucherTwo/EditorTwo), turns the
// secondary camera onto it and adds it to RecentScans. FakeScan does a scan without a camera detection (recent scans,
// "Lock In View"), with an optional still photo shown on the Backdrop. Tracking ends when the secondary camera is
// switched off (Toucher's escape) or on Escape.
public class UnifiedMarkerTracking : MonoBehaviour
{
	[Serializable]
	public class MarkerInfo
	{
		public int ID;				// Marker (tag) number
		public string Name;
		public string Desc;
		public GameObject Target;	// The asset the marker is on
		public GameObject Marker;	// The marker object itself
	}
	
	public static UnifiedMarkerTracking UMT;
	
	public string ServerName = string.Empty;	// ARDI web server, taken from ARDIServer when empty
	public int CurrentlyTracking = 0;			// Asset being tracked, 0 when none
	public GameObject SecondaryCamera;			// Camera looking at the tracked marker
	public Renderer Backdrop;					// Shows the still photo of a fake scan (optional)
	public float ViewDistance = 2f;				// How far the secondary camera stands from the marker
	
	static List<MarkerInfo> Markers = new List<MarkerInfo>();
	
	void Awake()
	{
		UMT = this;
	}
	
	public static void Register(MarkerInfo Info)
	{
		Markers.RemoveAll(M => M.Marker == Info.Marker || M.Marker == null);
		Markers.Add(Info);
	}
	
	public static void FakeScan(int AssetID, Texture2D Photo)
	{
		if (UMT == null)
		{
			Debug.LogError("No UnifiedMarkerTracking in the scene");
			return;
		}
		UMT.StartCoroutine(UMT.Scan(AssetID, Photo));
	}
	
	// The marker on the asset: by its Identity, else a marker numbered as the asset
	static MarkerInfo FindMarker(int AssetID)
	{
		foreach (MarkerInfo M in Markers)
		{
			if (M.Target == null) continue;
			Identity I = M.Target.GetComponent<Identity>();
			if (I != null && I.ARDIID == AssetID) return M;
		}
		return Markers.Find(M => M.ID == AssetID);
	}
	
	IEnumerator Scan(int AssetID, Texture2D Photo)
	{
		if (ServerName == string.Empty)
		{
			ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
			if (Srv != null) ServerName = Srv.WebURL;
		}
		
		MarkerInfo Info = FindMarker(AssetID);
		string Name = Info != null ? Info.Name : "Asset " + AssetID;
		
		WWW www = new WWW("http://" + ServerName + "/api/getall.php?asset=" + AssetID);
		yield return www;
		
		XmlDocument Doc = new XmlDocument();
		try
		{
			Doc.LoadXml(www.text);
			XmlNodeList N = Doc.GetElementsByTagName("name");
			if (N.Count > 0) Name = N[0].InnerText;
		}
		catch (Exception E)
		{
			Debug.LogWarning("Asset details for " + AssetID + " unreadable: " + E.Message);
			Doc.LoadXml("<asset/>");
		}
		
		if (Info != null && Info.Marker != null)
		{
			MarkerDetail MD = Info.Marker.GetComponent<MarkerDetail>();
			if (MD == null) MD = Info.Marker.AddComponent<MarkerDetail>();
			MD.Info = Info;
			MD.MarkerID = Info.ID;
			MD.AssetID = AssetID;
			MD.XmlProperties = Doc;
			MD.SecondariesAvailable = Doc.GetElementsByTagName("secondaries").Count > 0;
			Info.Marker.SetActive(true);
			
			if (SecondaryCamera != null)
			{
				Transform T = Info.Marker.transform;
				SecondaryCamera.SetActive(true);
				SecondaryCamera.transform.position = T.position + T.forward * ViewDistance;
				SecondaryCamera.transform.LookAt(T.position);
			}
		}
		else
			Debug.Log("No marker registered for asset " + AssetID);
		
		if (Backdrop != null && Photo != null)
			Backdrop.material.mainTexture = Photo;
		
		CurrentlyTracking = AssetID;
		
		if (Camera.main != null && Camera.main.GetComponent<RecentScans>() != null)
			RecentScans.RegisterScan(Name, AssetID);
	}
	
	void Update()
	{
		if (CurrentlyTracking == 0) return;
		
		if ((SecondaryCamera != null && !SecondaryCamera.activeSelf) || Input.GetKeyDown(KeyCode.Escape))
		{
			CurrentlyTracking = 0;
			if (Backdrop != null) Backdrop.material.mainTexture = null;
		}
	}
}
