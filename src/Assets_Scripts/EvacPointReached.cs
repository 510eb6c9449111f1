/*
 * When destroyed, tells the linked evacuation points to hide their evacuation-only objects.
 */
using UnityEngine;

public class EvacPointReached : MonoBehaviour {
	
	public EvacuationPoints CallWhenSuccessful;
	
	void OnDestroy() {
		if (CallWhenSuccessful != null) {
			CallWhenSuccessful.Complete();
		}
	}
}
