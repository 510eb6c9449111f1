using UnityEngine;
using UnityEngine.UI;

// Keeps a UI Text showing the live value of a property (Prefix + value).
public class TextUIUpdateResponse : MonoBehaviour, ISharedPropertyUser {
	public string Prefix = string.Empty;
	public Text ToUpdate;
	private SharedVariable Prop;

	public void SetProperty(SharedVariable SV)
	{
		if (Prop != null)
			Prop.Unsubscribe(this);
		Prop = SV;
		if (Prop != null)
		{
			Prop.DependAlways(gameObject, this);
			PropertyUpdated();
		}
	}

	public void PropertyUpdated()
	{
		if (Prop == null || ToUpdate == null)
			return;
		ToUpdate.text = Prefix + Prop.AsString();
	}

	void OnDestroy()
	{
		if (Prop != null)
			Prop.Unsubscribe(this);
	}
}
