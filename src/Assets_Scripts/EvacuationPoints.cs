/*
 * Starts an evacuation by giving the exit transforms to the core's PlayerGuidance. If a
 * line-follow route is found, it plays the evacuation clip on the main camera, attaches a destroy
 * hook to the guidance line object and shows the evacuation-only objects. Complete, called when
 * that line object is destroyed, hides them again.
 */
using UnityEngine;

public class EvacuationPoints : MonoBehaviour {
		
	public Transform[] EvacPoints;
	public GameObject[] VisibleDuringEvac;		//Things to turn on when doing evac routines (eg. language sign)
	
	public AudioClip EvacSound;
	public bool EvacLoop;
	public void Trigger() {
		PlayerGuidance PG = DataCore.GetCore().GetComponent<PlayerGuidance>();
		
		PG.Destinations = EvacPoints;
		
		if (PG.Escape(PlayerGuidance.NavMethod.LineFollow)) {
			//Init sound
			AudioSource ASE = null;
			
			AudioSource[] ASS = Camera.main.GetComponents<AudioSource>();
			
			// Uses the camera's second AudioSource, adding one when there is one or none, so the
			// first source keeps playing.
			if (ASS.Length <= 1) {
				ASE = Camera.main.gameObject.AddComponent<AudioSource>();
			} else {
				ASE = ASS[1];
			}
			
			ASE.loop = EvacLoop;
			ASE.clip = EvacSound;
			ASE.Play();
			
			GameObject C = PG.LineObject;
			
			
			
			//Add the automatic cleanup component.
			
			EvacPointReached EPP = C.AddComponent<EvacPointReached>();
			EPP.CallWhenSuccessful = this;
			
			
			foreach (GameObject G in VisibleDuringEvac) {
				G.SetActiveRecursively(true);
			}
			
		} else {
			// No route found, so nothing is played or shown.
			AlarmManager.AddAlert("Unable To Find Route To Exit");
		}
	}
	
	public void Complete() {
		foreach (GameObject G in VisibleDuringEvac) {
				G.SetActiveRecursively(false);
		}
	}
}
