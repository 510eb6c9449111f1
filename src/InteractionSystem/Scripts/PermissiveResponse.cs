/*
 * Watches several shared properties and writes one. When every option's property equals its Value,
 * PropertyToSet gets TrueValue, and otherwise it gets FalseValue.
 */
using UnityEngine;

[System.Serializable]
public class PermissiveResponseOption{
	public string Property;
	public string Value;

	[HideInInspector()]
	public SharedProperty Prop;
}

public class PermissiveResponse : MonoBehaviour, ISharedPropertyUser {
	public PermissiveResponseOption[] Properties;
	public string PropertyToSet;
	public string TrueValue;
	public string FalseValue;

	private SharedProperty Prop;

	void Start () {
		for(int i=0; i<Properties.Length; i++){
			Properties[i].Prop = InteractionSystem.Depend(gameObject, this, Properties[i].Property);
		}
		Prop = InteractionSystem.Connect(gameObject, PropertyToSet);
	}

	public void PropertyUpdated(){
		// Starts true, so an empty Properties array always sets TrueValue.
		bool Enable = true;
		for(int i=0; i<Properties.Length; i++){
			if(Properties[i].Prop.Value != Properties[i].Value){
				Enable = false;
				break;
			}
		}
		if(Enable){
			Prop.Set(TrueValue, true);
		}else{
			// An empty FalseValue leaves the output as it was.
			if(FalseValue != string.Empty){
				Prop.Set(FalseValue, true);
			}
		}
	}
}
