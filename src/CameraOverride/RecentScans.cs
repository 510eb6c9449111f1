/*
 * Keeps a strip of recently scanned assets along the top of the screen and lets the user press one
 * to pass its asset ID and photo to UnifiedMarkerTracking.FakeScan. The static RegisterScan finds
 * this component on the main camera and adds or moves an entry to the end of the list, starting a
 * coroutine that fetches its thumbnail. OnGUI fades the strip in while nothing is tracked and out
 * once tracking starts, then draws one button per entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RecentScans : MonoBehaviour
{
	private class ScanDetail
	{
		public string Name;
		public int AssetID;
		public Texture2D Photo;
		
		public IEnumerator LoadPhoto()
		{
			WWW www = new WWW("http://"+UnifiedMarkerTracking.UMT.ServerName+"/media/thumb.php?asset="+AssetID);
			yield return www;	
			Photo = www.texture;			
		}
	}
	
    public Texture BlackBox;
	
	private List<ScanDetail> Scans = new List<ScanDetail>();
	private float OffsetX = 0;

	bool Showing = true;
	float ShowTimer = -1;

	public static void RegisterScan(string Name, int AssetID)
	{
		RecentScans RS = Camera.main.GetComponent<RecentScans>();
		RS.Register(Name, AssetID);
	}
	
	/// <summary>
	/// A repeat asset ID is moved to the end of the list rather than added again, so its photo is
	/// not fetched a second time.
	/// </summary>
	void Register(string Name, int AssetID)
	{
		for (int i = 0; i < Scans.Count; i++)
		{
			if (Scans[i].AssetID==AssetID)
			{
				ScanDetail SD = Scans[i];
				Scans.RemoveAt(i);
				Scans.Add(SD);
				return;
			}
		}
		
		ScanDetail New = new ScanDetail();
		New.AssetID = AssetID;
		New.Name = Name;
		Scans.Add(New);
		
		StartCoroutine(New.LoadPhoto());
	}
	
    void  OnGUI()
	{
		ScaleDetails SD = UIScaling.Scale(0,0);
		
		
		// Handle fading
		if (UnifiedMarkerTracking.UMT.CurrentlyTracking==0)
		{
			if (!Showing)
			{
				Showing = true;
				ShowTimer = Time.time;
			}
		}
		else
		{
			if (Showing)
			{
				// Trap to stop fading out when we have no scans
				if (Scans.Count!=0)
				{
					ShowTimer = Time.time;
				}
				Showing = false;
			}
		}
		
		// ShowTimer of -1 means no fade is running, so a hidden strip with no fade draws nothing.
		if (ShowTimer==-1 && !Showing) return;
		if (ShowTimer!=-1)
		{
			// Alpha is the number of seconds since the fade began; for example, 0.25 seconds into
			// a fade-out gives an alpha of 0.75.
			float Alpha = Time.time-ShowTimer;
			if (Alpha>1) ShowTimer = -1;
			else
			{
				if (!Showing) Alpha = 1-Alpha;
				GUI.color = new Color(1,1,1,Alpha);
			}
		}
		
		for (int i = 0; i < Scans.Count; i++)
		{
			// Buttons are 80 pixels wide on an 85-pixel pitch, so with OffsetX at 0 the entry at
			// index 2 starts at x = 180.
			float ButtonX = 10+((i*85)-OffsetX);
			
			// Until the thumbnail arrives, the button shows the name, and FakeScan receives a null
			// photo.
			if (Scans[i].Photo==null)
			{
				if (GUI.Button(new Rect(ButtonX,10,80,80),Scans[i].Name))
				{
					UnifiedMarkerTracking.FakeScan(Scans[i].AssetID, Scans[i].Photo);
				}
			}
			else
			{
				if (GUI.Button(new Rect(ButtonX,10,80,80),string.Empty))
				{
					UnifiedMarkerTracking.FakeScan(Scans[i].AssetID, Scans[i].Photo);
				}
				
				if (BlackBox!=null)
				{
					GUI.DrawTexture(new Rect(ButtonX,10,80,80),BlackBox);
					GUI.DrawTexture(new Rect(ButtonX+4,14,72,72),Scans[i].Photo);
				}
				else
				{
					GUI.DrawTexture(new Rect(ButtonX,10,80,80),Scans[i].Photo);
				}
			}
		}
	}
	
}
