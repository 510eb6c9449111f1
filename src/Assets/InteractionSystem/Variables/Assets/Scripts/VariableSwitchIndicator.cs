/*
 * Shows a shared property's state on Target by displaying one half of its "_MainTex" texture.
 * Start defaults Source to the parent and registers under "source name.Name".
 */
using UnityEngine;

public class VariableSwitchIndicator : MonoBehaviour,ISharedPropertyUser {
	public string Name;
	public GameObject Source;
	public GameObject Target;
	
	SharedProperty Prop;
	// Use this for initialization
	void Start () {
		if (Source == null) {
			Source = transform.parent.gameObject;
		}
		Prop = InteractionSystem.Depend (gameObject, this, Source.name + "." + Name);
		PropertyUpdated ();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	public void PropertyUpdated(){
		// A value of "1" uses offset 0, the lower half of the texture at scale 0.5; any other
		// value uses the upper half.
		float Offset = 0.5f;
		if (Prop.Value == "1")
			Offset = 0.0f;
		Target.GetComponent<Renderer> ().material.SetTextureScale ("_MainTex", new Vector2 (1, 0.5f));
		Target.GetComponent<Renderer> ().material.SetTextureOffset ("_MainTex", new Vector2 (0, Offset));
		
		
	}
	
}
