/*
 * Forwards the button's object to its list, to highlight it or to expand its tree branch,
 * depending on Action.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModelButton : MonoBehaviour {

	public enum ActionType { highlight, treetoggle }

	public ActionType Action;
	public ModelList List;
	public GameObject G;
	public float xOffset;

	public void Toggle() {
		if (Action == ActionType.highlight) {
			List.Toggle (G, this);
		}
		if (Action == ActionType.treetoggle) {
			List.Expand (G, this);
		}
	}
}
