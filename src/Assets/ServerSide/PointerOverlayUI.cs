/*
 * Keeps a list of screen pointers, one per object and style, and draws each as a box with its name
 * and value beside its object's screen position. The static Register calls find or add this
 * component on the main camera, then update the matching entry or append a new one, restamping it.
 * UnRegister calls only look for the component and never add it. Update drops pointers whose
 * object was destroyed and event pointers older than EventLife. OnGUI skips inactive objects and
 * objects behind the camera, and skips alerts whenever ShowAlerts says no.
 */
using UnityEngine;
using System.Collections.Generic;

//screen-space pointers drawn over the view: events (recent value changes), alerts and values
//put this script on the main camera; the static calls add it there if it is missing
public class PointerOverlayUI : MonoBehaviour
{
	public enum AlarmMode
	{
		always,
		normalonly,	//only when no display mode is up
		never
	}

	public AlarmMode Alarms = AlarmMode.always;
	public GUISkin Skin;
	//how long an event pointer stays up
	public float EventLife = 10f;
	public float Width = 160f;

	public class PointerDetail
	{
		public enum PointerStyle
		{
			alert,
			value,
			evt
		}

		public GameObject Obj;
		public PointerStyle Style;
		public string Name;
		public string Value;
		public float Stamp;
	}

	public List<PointerDetail> Pointers = new List<PointerDetail>();

	static PointerOverlayUI Get()
	{
		// With no main camera this returns null and the Register calls do nothing.
		if (Camera.main == null)
			return null;
		PointerOverlayUI PO = Camera.main.gameObject.GetComponent<PointerOverlayUI>();
		if (PO == null)
			PO = Camera.main.gameObject.AddComponent<PointerOverlayUI>();
		return PO;
	}

	static void Set(GameObject G, PointerDetail.PointerStyle Style, string Name, string Value)
	{
		PointerOverlayUI PO = Get();
		if (PO == null)
			return;
		// An existing entry for the same object and style is updated in place, and the new stamp
		// restarts an event's fade.
		foreach (PointerDetail P in PO.Pointers)
		{
			if (P.Obj == G && P.Style == Style)
			{
				P.Name = Name;
				P.Value = Value;
				P.Stamp = Time.time;
				return;
			}
		}
		PointerDetail N = new PointerDetail();
		N.Obj = G;
		N.Style = Style;
		N.Name = Name;
		N.Value = Value;
		N.Stamp = Time.time;
		PO.Pointers.Add(N);
	}

	public static void RegisterEvent(GameObject G, string Name, string Value)
	{
		Set(G, PointerDetail.PointerStyle.evt, Name, Value);
	}

	public static void RegisterAlert(GameObject G)
	{
		string Name = G.name;
		Identity I = G.GetComponent<Identity>();
		// The Identity name is preferred over the object name when it is set.
		if (I != null && !string.IsNullOrEmpty(I.Name))
			Name = I.Name;
		Set(G, PointerDetail.PointerStyle.alert, Name, "Alert");
	}

	public static void RegisterData(GameObject G, string Name, string Value)
	{
		Set(G, PointerDetail.PointerStyle.value, Name, Value);
	}

	public static void UnRegister(GameObject G, PointerDetail.PointerStyle Style)
	{
		if (Camera.main == null)
			return;
		PointerOverlayUI PO = Camera.main.gameObject.GetComponent<PointerOverlayUI>();
		if (PO == null)
			return;
		PO.Pointers.RemoveAll(P => P.Obj == G && P.Style == Style);
	}

	public static void UnregisterAllData()
	{
		if (Camera.main == null)
			return;
		PointerOverlayUI PO = Camera.main.gameObject.GetComponent<PointerOverlayUI>();
		if (PO == null)
			return;
		PO.Pointers.RemoveAll(P => P.Style == PointerDetail.PointerStyle.value);
	}

	void Update()
	{
		//events fade out, destroyed objects drop out
		Pointers.RemoveAll(P => P.Obj == null || (P.Style == PointerDetail.PointerStyle.evt && Time.time - P.Stamp > EventLife));
	}

	bool ShowAlerts()
	{
		if (Alarms == AlarmMode.never)
			return false;
		if (Alarms == AlarmMode.normalonly)
		{
			// In normalonly mode, alerts are hidden while the display mode on DataCore is active.
			DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
			if (DMB != null && DMB.Active)
				return false;
		}
		return true;
	}

	void OnGUI()
	{
		Camera Cam = GetComponent<Camera>();
		if (Cam == null)
			Cam = Camera.main;
		if (Cam == null)
			return;
		if (Skin != null)
			GUI.skin = Skin;

		bool Alerts = ShowAlerts();
		foreach (PointerDetail P in Pointers)
		{
			if (P.Obj == null || !P.Obj.activeInHierarchy)
				continue;
			if (P.Style == PointerDetail.PointerStyle.alert && !Alerts)
				continue;

			Vector3 Pos = Cam.WorldToScreenPoint(P.Obj.transform.position);
			// A z of zero or less means the point is behind the camera.
			if (Pos.z <= 0)
				continue;

			// GUI coordinates count y from the top, and the box is drawn 40 px above the point
			// with its left edge at it.
			float Y = Screen.height - Pos.y;
			Color Old = GUI.color;
			if (P.Style == PointerDetail.PointerStyle.alert)
				GUI.color = Color.red;
			else if (P.Style == PointerDetail.PointerStyle.evt)
				GUI.color = new Color(1, 1, 0, 1 - Mathf.Clamp01((Time.time - P.Stamp) / EventLife));
			GUI.Box(new Rect(Pos.x, Y - 40, Width, 40), P.Name + "\n" + P.Value);
			GUI.color = Old;
		}
	}
}
