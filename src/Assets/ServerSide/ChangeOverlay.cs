/*
 * Watches a live server source and, once it has stayed connected for SettleTime seconds, reports
 * the first changed shared property to the pointer overlay under its nearest Identity tag name.
 * Update restarts the settle timer while the source is disconnected or in error, and colours the
 * toggle button to show the state.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ChangeOverlay : MonoBehaviour, IDSSSubscriber {

	public DynamicServerSource LiveSource;
	/// <summary>
	/// A value of -1 means settled; any other value is the time the source was last seen
	/// disconnected or in error.
	/// </summary>
	private float WaitTimer = 0;
	public float SettleTime = 2.0f;

	public Image ToggleButton;

	public int RunningAvg = 5;

	public float AnalogueThreshold = 3.0f;
	private Dictionary<SharedProperty, AnalogueChangeTrack> TrackChanges = new Dictionary<SharedProperty, AnalogueChangeTrack>();

	void Start() {
		LiveSource.RegisterMonitor(this);
	}

	void OnEnable() {
		LiveSource.RegisterMonitor(this);
		TrackChanges.Clear();
		ToggleButton.color = Color.yellow;
	}

	void OnDisable() {
		LiveSource.UnregisterMonitor(this);
		ToggleButton.color = Color.red;
	}

	void OnDestroy() {
		LiveSource.UnregisterMonitor(this);
	}

	/// <summary>
	/// Walks up the parent chain to the first Identity found, returning null at the root.
	/// </summary>
	Identity GetAssetIdentity(GameObject G) {
		Identity I = G.GetComponent<Identity>();
		if(I == null) {
			if(G.transform.parent != null) {
				return GetAssetIdentity(G.transform.parent.gameObject);
			} else {
				return null;
			}
		} else {
			return I;
		}
	}

	public void DataChange(SharedProperty[] Properties,string Value) {
		if(WaitTimer!=-1) {
			// Example: an error last seen at 10s with SettleTime 2 drops changes until 12s, then
			// marks the timer settled.
			if(WaitTimer + SettleTime < Time.time) {
				WaitTimer = -1;
			} else {
				return;
			}
		}

		foreach(SharedProperty P in Properties) {
			if(Value!=P.Value) {
				string DisplayName = P.Name;
				string OldValue = P.Value;
				// Sets the new value only so AsString formats it; the finally block restores the
				// old value.
				P.Value = Value;
				Identity I = GetAssetIdentity(P.gameObject);
				if(I!=null) { if(I.TagName!=null) { DisplayName = I.TagName; } }
				try {
				PointerOverlayUI.RegisterEvent(P.gameObject, DisplayName, (P is SharedVariable ? ((SharedVariable)P).AsString() : P.Value));
				} finally {
				P.Value = OldValue;
				}
				// Reports only the first differing property per call.
				return;
			}
		}
	}


	public void DataChange(SharedProperty[] Properties,float Value) {

	}

	void Update() {
		if(LiveSource.Stat == DynamicServerSource.Status.Disconnected || LiveSource.Stat==DynamicServerSource.Status.Error) {
			WaitTimer = Time.time;
			ToggleButton.color = Color.yellow;
		} else {	
			ToggleButton.color = Color.green;
		}
	}

	class AnalogueChangeTrack {
		public float[] History;
		public byte Point;
		public bool Full;
		public float AvgDiff;
		public float Avg;
		public float LastUpdate;
		public float MinAvg = 0.1f;

		public void Update(float Value) {
			if(float.IsNaN(Value)) {
				// A NaN sample repeats the previous one, wrapping to the last slot when Point is
				// 0.
				int t = Point - 1;
				if(t < 0) { t = History.Length-1; }
				Value = History[t];
			}
			History[Point] = Value;
			Point+=1;
			if(Point >= History.Length) { Point = 0; Full = true; }
			Avg = 0;
			foreach(float F in History) {
				Avg += F;
			}
			Avg = Avg / History.Length;
			AvgDiff = 0;
			foreach(float F in History) {
				AvgDiff += Mathf.Abs(F-Avg);
			}
			AvgDiff = AvgDiff / History.Length;
			// Floors the mean absolute deviation at MinAvg.
			if(AvgDiff < MinAvg) {
				AvgDiff = MinAvg;
			}
			LastUpdate = Time.time + 1;
		}
	}
}
