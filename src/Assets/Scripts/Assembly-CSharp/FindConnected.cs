/*
 * Briefly shows floating labels for the isolation points connected to this object. Interact
 * gathers the ConnectedTo components of type isolationpoint. If any are found, it locks the UI and
 * starts a one-second timer. OnGUI fades in with that timer and, once the timer reaches its low
 * state, clears Active and unlocks the UI. While Active, isReady reports false and each point in
 * view gets a label above it.
 */
using System.Collections.Generic;
using UnityEngine;

public class FindConnected : Interaction
{
	private class IsolationPointInfo
	{
		public string Name;

		public GameObject Target;

		public IsolationPointInfo(string N, GameObject T)
		{
			this.Name = N;
			this.Target = T;
		}
	}

	public GUISkin Skin;

	private bool Active;

	private LinearTimer Tmr;

	private List<IsolationPointInfo> IPO = new List<IsolationPointInfo>();

	public override void Interact(Interactor I)
	{
		ConnectedTo[] components = base.gameObject.GetComponents<ConnectedTo>();
		foreach (ConnectedTo connectedTo in components)
		{
			if (connectedTo.CType == ConnectedTo.ConnectionType.isolationpoint)
			{
				this.IPO.Add(new IsolationPointInfo(connectedTo.Name, connectedTo.To));
			}
		}
		// With no isolation points the UI is not locked and nothing is shown.
		if (this.IPO.Count > 0)
		{
			this.Active = true;
			ControlSystem.LockUI(base.gameObject);
			this.Tmr = new LinearTimer(1f);
			this.Tmr.Start();
		}
	}

	public override bool isReady()
	{
		if (this.Active)
		{
			return false;
		}
		return true;
	}

	private void Update()
	{
	}

	private void OnGUI()
	{
		if (this.Tmr != null)
		{
			GUIEffects.FadeIn(this.Tmr);
			if (this.Tmr.State == Timer.TimerState.low)
			{
				this.Active = false;
				this.Tmr = null;
				ControlSystem.UnlockUI(base.gameObject);
			}
		}
		if (this.Active)
		{
			if (this.Skin != null)
			{
				GUI.skin = this.Skin;
			}
			for (int i = 0; i < this.IPO.Count; i++)
			{
				Vector3 vector = Camera.main.WorldToScreenPoint(this.IPO[i].Target.transform.position);
				// Only points whose projected position lies inside the screen rectangle are drawn.
				if (vector.x > 0f && vector.x < (float)Screen.width && vector.y > 0f && vector.y < (float)Screen.height)
				{
					GUI.color = Color.black;
					Vector2 vector2 = GUI.skin.GetStyle("IsolationPoint").CalcSize(new GUIContent(this.IPO[i].Name));
					// GUI y runs downward while screen points run upward. The label is therefore
					// placed at Screen.height minus the point's y, raised 20 pixels plus its own
					// height, and centred horizontally.
					GUI.Label(new Rect(vector.x - vector2.x / 2f, (float)Screen.height - (vector.y + 20f + vector2.y), vector2.x, vector2.y), this.IPO[i].Name, GUI.skin.GetStyle("IsolationPoint"));
				}
			}
		}
	}
}
