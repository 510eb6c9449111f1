/*
 * Subscribes to one shared property in Start. On each PropertyUpdated it tints the renderer's
 * materials with OnColor when the value is exactly "1" and with OffColor for any other value.
 */
using UnityEngine;

// Sets the material colour depending on whether the property is on
public class ChangeColourResponse : MonoBehaviour, ISharedPropertyUser {
	public string Property;
	public Color OffColor = new Color(1,0,0,1);
	public Color OnColor = new Color(0,1,0,1);
	public string ShaderColorName = "_Tint";
	private SharedProperty Prop;

	void Start () {
		Prop = InteractionSystem.Depend(gameObject, this, Property);
	}

	private void SetColour(Color C){
		for(int i=0; i<GetComponent<Renderer>().materials.Length; i++){
			// Materials whose shader lacks ShaderColorName are skipped instead of set.
			if(GetComponent<Renderer>().materials[i].HasProperty(ShaderColorName)){
				GetComponent<Renderer>().materials[i].SetColor(ShaderColorName, C);
			}
		}
	}

	public void PropertyUpdated(){
		if(Prop.Value == "1"){
			SetColour(OnColor);
		}else{
			SetColour(OffColor);
		}
	}
}
