/*
 * Keeps a list of pinned shared variables on the core object's PinSet component. The static
 * helpers do nothing when the core has no PinSet. Pinning by name keeps only properties that are
 * SharedVariables, and the same variable can be pinned twice.
 */
using UnityEngine;
using System.Collections.Generic;

public class PinSet : MonoBehaviour {

	[HideInInspector]
	public List<SharedVariable> Pins = new List<SharedVariable>();

	public static void Pin(string PropertyName) {
		PinSet PS = DataCore.GetCore().GetComponent<PinSet>();
		if(PS != null) {
			PS.AddPin(PropertyName);
		}
	}

	public static void Pin(SharedVariable Var) {
		PinSet PS = DataCore.GetCore().GetComponent<PinSet>();
		if(PS != null) {
			PS.AddPin(Var);
		}
	}

	public static void Unpin(string PropertyName) {
		PinSet PS = DataCore.GetCore().GetComponent<PinSet>();
		if(PS != null) {
			PS.RemovePin(PropertyName);
		}
	}
	
	public static void Clear() {
		PinSet PS = DataCore.GetCore().GetComponent<PinSet>();
		if(PS != null) {
			PS.Pins.Clear();
		}
	}

	private void AddPin(string PName) {
		SharedProperty P = InteractionSystem.GetProp(PName);
		if(P != null) {
			SharedVariable Var = P as SharedVariable;
			if(Var != null) {
				Pins.Add(Var);
			}
		}
	}

	private void AddPin(SharedVariable SV) {
		Pins.Add(SV);
	}

	private void RemovePin(string PName) {
		for(int i = 0; i < Pins.Count; i++) {
			// Only the first matching entry is removed, so a variable that was pinned twice stays
			// pinned once.
			if(Pins[i] == InteractionSystem.GetProp(PName)) {
				Pins.RemoveAt(i);
				return;
			}
		}
	}
}
