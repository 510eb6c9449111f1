/*
 * Shows or hides every GameObject tagged "Indicator", toggled by a key or by the static On and Off
 * calls, which reach the instance on the DataCore object. Start finds the indicators, records each
 * renderer's original "_MainColor" alpha through their hierarchies, and applies the starting
 * visibility. Update applies changes to Visible by scaling the recorded alphas to 0 or 1 and
 * activating or deactivating whole hierarchies. While the one-second LinearTimer is running, the
 * alphas follow its percentage.
 */
using UnityEngine;
using System.Collections.Generic;
public class IndicatorVis : MonoBehaviour {

	public bool Visible = false;
	/// <summary>
	/// Keeps each renderer's alpha as it was in Start, so fades scale that value rather than
	/// forcing full opacity.
	/// </summary>
	private struct IndicatorBackup{
		public GameObject GO;
		public float Amount;
	}
	public KeyCode IndicatorToggle = KeyCode.LeftShift;
	private GameObject[] OriginalList = null;
	private LinearTimer Tmr;
	private List<IndicatorBackup> Backups;
	private bool LastVis = true;
	/// <summary>
	/// On and Off only change Visible; Update applies the change on the next frame. IsVisible
	/// returns false when DataCore carries no IndicatorVis.
	/// </summary>
	public static void Off(){
		IndicatorVis Vis = DataCore.GetCore ().GetComponent<IndicatorVis> ();
		Vis.Visible = false;
	}
	public static void On(){
		IndicatorVis Vis = DataCore.GetCore ().GetComponent<IndicatorVis> ();
		Vis.Visible = true;
	}
	public static bool IsVisible(){
		IndicatorVis vis = DataCore.GetCore ().GetComponent<IndicatorVis> ();
		if (vis == null) {
			return false;
		}
		return vis.Visible;
	}
	// Use this for initialization
	void Start () {
		Backups = new List<IndicatorBackup> ();
		Tmr = new LinearTimer (1f);
		// FindGameObjectsWithTag throws when the tag is not defined. The catch leaves OriginalList
		// null, and Start then returns before recording any alphas.
		try {
			OriginalList = GameObject.FindGameObjectsWithTag ("Indicator");
		} catch {}
		if (OriginalList == null)
			return;
		// LastVis is synced here so that Update does not re-apply the starting state on its first
		// frame.
		LastVis = Visible;
		foreach (GameObject O in OriginalList)
			GetAlpha (O);
		foreach (GameObject O in OriginalList)
			SetActive (O, Visible);
	}
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown (IndicatorToggle)) {
			Visible = !Visible;
		}
		if (Visible != LastVis) {
			LastVis = Visible;
			if (!Visible) {
				SetAlphas (0f);
				if (OriginalList != null) {
					foreach (GameObject O in OriginalList)
						SetActive (O, false);
				}
			} else {
				SetAlphas(1f);
				if (OriginalList != null) {
					foreach (GameObject O in OriginalList)
						SetActive (O, true);
				}
			}
		}
		// Tmr is cleared once it reaches high or low, so the timed fade runs only once after
		// Start.
		if (Tmr != null) {
			Tmr.Update ();
			if (Tmr.State == Timer.TimerState.high) {
				SetAlphas (1f);
				Tmr = null;
			} else if (Tmr.State == Timer.TimerState.low) {
				SetAlphas(0f);
				foreach (GameObject O in OriginalList) {
					SetActive(O,false);
				}
				
				Tmr = null;
			} else if (Tmr.State == Timer.TimerState.rising || Tmr.State == Timer.TimerState.falling) {
				SetAlphas (Tmr.Percentage);
			}
		}
	}
	void SetAlphas(float Alph){
		foreach (IndicatorBackup Backup in Backups) {
			if (Backup.GO.GetComponent<Renderer>().material.HasProperty("_MainColor")){
				Color Source = Backup.GO.GetComponent<Renderer>().material.GetColor("_MainColor");
				// The alpha is the recorded alpha times Alph: an original 0.8 at Alph 0.5 becomes
				// 0.4.
				Backup.GO.GetComponent<Renderer>().material.SetColor("_MainColor",new Color(Source.r,Source.g,Source.b,Backup.Amount * Alph));
			}
		}
	}
	/// <summary>
	/// Recurses through all children depth-first, so renderers nested anywhere under an indicator
	/// are recorded.
	/// </summary>
	void GetAlpha(GameObject GO){
		if (GO.GetComponent<Renderer> () != null && GO.GetComponent<Renderer> ().material.HasProperty ("_MainColor")) {
			Color Source = GO.GetComponent<Renderer>().material.GetColor("_MainColor");
			IndicatorBackup Y = new IndicatorBackup();
			Y.GO = GO;
			Y.Amount = Source.a;
			Backups.Add (Y);
		}
		for(int i = 0; i < GO.transform.childCount;i++){
			GetAlpha(GO.transform.GetChild(i).gameObject);
		}
	}
	/// <summary>
	/// Unlike SetAlphas, this writes Alph directly as the alpha for the whole hierarchy, ignoring
	/// the recorded alphas.
	/// </summary>
	void SetAlpha(GameObject GO,float Alph){
		if (GO.GetComponent<Renderer> () != null) {
			Color Source = GO.GetComponent<Renderer>().material.GetColor("_MainColor");
			GO.GetComponent<Renderer>().material.SetColor("_MainColor",new Color(Source.r,Source.g,Source.b,Alph));
		}
		for(int i = 0; i < GO.transform.childCount;i++){
			SetAlpha(GO.transform.GetChild(i).gameObject,Alph);
		}
	}
	/// <summary>
	/// Children are switched before their parent, and the recursion covers the full hierarchy.
	/// </summary>
	void SetActive(GameObject GO,bool Act){
		for(int i = 0; i < GO.transform.childCount;i++) {
			SetActive(GO.transform.GetChild(i).gameObject,Act);
		}
		GO.active = Act;
	}
}
