/*
 * Enables ToEnable while the bound variable's number lies within its own Minimum and Maximum,
 * otherwise disables it, reversed by Invert; Update retries the binding until it is found.
 */
using UnityEngine;
//Only enables or disables a behaviour
public class BehaviourEnabledInRangeResponse : MonoBehaviour, ISharedPropertyUser {
	public string Property;
	public MonoBehaviour ToEnable;
	public bool Invert;
	private SharedVariable Prop;

	void Start () {
		Prop = InteractionSystem.Depend(gameObject, this, Property);
		if(Prop != null){
			PropertyUpdated();
		}
	}

	void Update () {
		if(Prop == null){
			Prop = InteractionSystem.Depend(gameObject, this, Property);
			if(Prop != null){
				PropertyUpdated();
			}
		}
	}

	public void PropertyUpdated(){
		bool In = true;
		float Val = 0f;
		// Unparsable values leave Val at 0, so with Minimum 1 they count as out of range.
		try{
			Val = float.Parse(Prop.Value);
		}catch{

		}
		if(Val < Prop.Minimum){
			In = false;
		}
		if(Val > Prop.Maximum){
			In = false;
		}
		if(Invert){
			In = !In;
		}
		if(In){
			ToEnable.enabled = true;
		}else{
			ToEnable.enabled = false;
		}
	}
}
