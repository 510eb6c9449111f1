/*
 * Shows the shared variable named "<Source name>.<Name>" as text and spins Bar about its local Z
 * axis at a speed proportional to where the reading sits in the variable's range.
 */
using UnityEngine;

public class VariableIndicatorSpin : MonoBehaviour,ISharedPropertyUser {
	public string Name;
	public GameObject Bar;
	public TextMesh Title;
	public TextMesh Value;
	public float MaxSpeed = 360f;
	public GameObject Source;
	public string ForceFormat = string.Empty;
	
	
	
	float Perc;
	
	SharedProperty Prop;
	SharedVariable Var;
	// Use this for initialization
	void Start () {
		if (Source == null) {
			Source = transform.parent.gameObject;
		}
		Prop = InteractionSystem.Depend (gameObject, this, Source.name + "." + Name);
		Var = (SharedVariable)Prop;
		if (Bar != null) {

		}
		PropertyUpdated ();
	}
	
	// Update is called once per frame
	void Update () {
		if (Bar != null) {
			// A Perc of 0.25 with MaxSpeed 360 turns the bar 90 degrees per second, scaled by
			// frame time.
			Bar.transform.Rotate (new Vector3(0,0,MaxSpeed * Perc * Time.deltaTime));
		}
	}
	
	public void PropertyUpdated(){
		if (Title != null) {
			Title.text = Name;
		}
		if (Value != null) {
			
			if (ForceFormat != string.Empty){
				float Y = float.Parse(Var.Value);
				Value.text = string.Format(ForceFormat,string.Format("{0:0}",Y));
			}else{
				Value.text = Var.AsString();
			}
		}
		if (Bar != null) {
			try{
				float Reading = float.Parse(Var.Value);
				// Perc keeps the result of the last parseable reading; if parsing throws, the spin
				// speed stays unchanged.
				Perc = (Reading - Var.Minimum) / (Var.Maximum-Var.Minimum);
				if (Perc <0) Perc = 0;
				if (Perc > 1) Perc =1;
			}catch{
				
			}
		}
	}
	
}
