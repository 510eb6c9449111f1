/*
 * Subscribes to one shared property in Start. Each PropertyUpdated activates this object if the
 * value is in ActiveValues, with the result flipped when Invert is set.
 */
using UnityEngine;
using System.Collections.Generic;
//Enables or disables based on several possible values
public class EnabledResponse : MonoBehaviour, ISharedPropertyUser {
	public string Property;
	public List<string> ActiveValues = new List<string>();
	public bool IncludeChildren = true;
	public bool Invert;
	private SharedProperty Prop;

	void Start () {
		Prop = InteractionSystem.Depend(gameObject, this, Property);
	}

	private void Able(GameObject G, bool Dir){
		G.SetActive(Dir);
		if(IncludeChildren){
			// Recursing also sets each child's own active flag, so children disabled earlier are
			// re-enabled with the parent.
			for(int i=0; i<G.transform.childCount; i++){
				Able(G.transform.GetChild(i).gameObject, Dir);
			}
		}
	}

	public void PropertyUpdated(){
		bool Active = false;
		if(ActiveValues.Contains(Prop.Value)){
			Active = true;
		}
		if(Invert){
			Active = !Active;
		}
		if(Active){
			Able(gameObject, true);
		}else{
			Able(gameObject, false);
		}
	}
}
