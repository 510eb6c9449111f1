using UnityEngine;
using System.Collections.Generic;

//activity overlay ("Valve Alerts"): while enabled, every asset property that changes value
//raises an event pointer on the asset (PointerOverlayUI)
public class ActivityDisplay : MonoBehaviour
{
	public float ScanEvery = 1f;

	private Dictionary<SharedVariable, string> Last = new Dictionary<SharedVariable, string>();
	private float NextScan;

	void OnEnable()
	{
		//changes are counted from the moment it is turned on
		Last.Clear();
		foreach (SharedVariable SV in FindObjectsOfType<SharedVariable>())
			Last[SV] = SV.Value;
		NextScan = Time.time + ScanEvery;
	}

	void Update()
	{
		if (Time.time < NextScan)
			return;
		NextScan = Time.time + ScanEvery;

		foreach (SharedVariable SV in FindObjectsOfType<SharedVariable>())
		{
			string Old;
			if (Last.TryGetValue(SV, out Old) && Old != SV.Value && SV.Visible)
			{
				string Name = SV.Name;
				Identity I = SV.GetComponent<Identity>();
				if (I != null && !string.IsNullOrEmpty(I.Name))
					Name = I.Name + " " + SV.Name;
				PointerOverlayUI.RegisterEvent(SV.gameObject, Name, SV.AsString());
			}
			Last[SV] = SV.Value;
		}
	}
}
