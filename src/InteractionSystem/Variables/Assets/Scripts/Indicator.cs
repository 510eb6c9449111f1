/*
 * Displays a shared property on a TextMesh, retrying InteractionSystem.Depend each frame until it
 * returns the property; PropertyUpdated then refreshes the text.
 */
using UnityEngine;

public class Indicator : MonoBehaviour,ISharedPropertyUser {
	public string Property;
	public TextMesh Value;
	private SharedVariable Var;
	private SharedProperty Prop;
	// Use this for initialization
	void Start () {
		Connect ();
	}
	// Update is called once per frame
	void Update () {
		if (Prop == null) {
			Connect();
			if (Prop == null) return;
		}

	}
	void Connect(){
		Prop = InteractionSystem.Depend (gameObject, this, Property);
		try {
			// If the cast throws, Var stays null and the text falls back to the raw Prop.Value.
			Var = (SharedVariable)Prop;
		} catch {
		}
		PropertyUpdated ();
	}
	public void PropertyUpdated(){
		if (Value != null) {
			if (Var!= null) {
				Value.text = Var.AsString();
			}else if (Prop != null) {
				Value.text =Prop.Value;
			}
		}
	}
}
