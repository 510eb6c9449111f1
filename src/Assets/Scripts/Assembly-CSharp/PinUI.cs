/*
 * Draws each pin in the core PinSet as a semi-transparent button showing the object name, the
 * variable name and its value, and unpins it when clicked. All the buttons share one size, found
 * in a first pass, and they stack upward from near the bottom-left. The stack shifts when
 * DisplayModeBase is active.
 */
using UnityEngine;

public class PinUI : MonoBehaviour {

	private PinSet PS;
	private DisplayModeBase DMB;

	// Use this for initialization
	void Start () {
		PS = DataCore.GetCore().GetComponent<PinSet>();
	}
	
	void OnGUI () {
		if(PS == null) {
			PS = DataCore.GetCore().GetComponent<PinSet>();
		}
		if(PS == null) {
			return;
		}
		ScaleDetails SD = UIScaling.Scale(10,Screen.height-10);
		Vector2 BoxSize = new Vector2(100,10);
		if(DMB == null) {
			DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
		}

		int i = 0;
		for(i = 0; i < PS.Pins.Count; i++) {
			string PinText = PS.Pins[i].gameObject.name + " " +PS.Pins[i].Name + " - " + PS.Pins[i].AsString();
			Vector2 PinSize = GUI.skin.box.CalcSize(new GUIContent(PinText));
			if(PinSize.y > BoxSize.y) {
				BoxSize = new Vector2(BoxSize.x,PinSize.y);
			}
			if(PinSize.x > BoxSize.x) {
				BoxSize = new Vector2(PinSize.x,BoxSize.y);
			}
		}
		// For example, a screen height of 600 and a box height of 22 give BoxY 548; each later
		// button climbs 37 pixels, to 511 and so on.
		float BoxY = (Screen.height-30)-BoxSize.y;
		if(DMB != null) {
			if(DMB.Active) {
				BoxY -= 25f;
			}
		}

		GUI.color = new Color(1f,1f,1f,0.75f);
		for(i = 0; i < PS.Pins.Count; i++) {
			string PinText = PS.Pins[i].gameObject.name + " " +PS.Pins[i].Name + " - " + PS.Pins[i].AsString();
			if(DMB != null) {
				if(DMB.Active) {
					if(GUI.Button(new Rect(10,BoxY,BoxSize.x+10,BoxSize.y+10),PinText)) {
						PS.Pins.RemoveAt(i);
						// Stepping back and continuing keeps BoxY unchanged, so the pin that moves
						// into the freed index takes the removed button's slot.
						i--;
						continue;
					}
				}
				else {
					if(GUI.Button(new Rect(20,BoxY,BoxSize.x+10,BoxSize.y+10),PinText)) {
						PS.Pins.RemoveAt(i);
						i--;
						continue;
					}
				}
			}
			else {
				if(GUI.Button(new Rect(20,BoxY,BoxSize.x+10,BoxSize.y+10),PinText)) {
					PS.Pins.RemoveAt(i);
					i--;
					continue;
				}
			}
			BoxY -= (BoxSize.y + 15f);
		}
		GUI.color = Color.white;
	}
}
