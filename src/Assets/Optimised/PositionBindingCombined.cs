using UnityEngine;

// Moves an asset from one live property holding its whole ARDI position "x,y,z"
// (x, y across the site, z up). The offsets are the site minimum in Unity axes.
public class PositionBindingCombined : MonoBehaviour, ISharedPropertyUser {

	public float xoffset;
	public float yoffset;
	public float zoffset;
	public string PropertyName = "Position";

	private LatePropertyBinding Prop;

	void Start () {
		Prop = InteractionSystem.DependLate (gameObject, this, PropertyName);
		if (Prop.OK) {
			PropertyUpdated ();
		}
	}

	public void PropertyUpdated () {
		if (Prop == null || Prop.Prop == null) {
			return;
		}
		string[] Bits = Prop.Prop.Value.Split (',');
		if (Bits.Length < 3) {
			return;
		}
		float x, y, z;
		if (!float.TryParse (Bits [0], out x) || !float.TryParse (Bits [1], out y) || !float.TryParse (Bits [2], out z)) {
			return;
		}
		// ARDI y/z swap into Unity's y-up
		transform.position = new Vector3 (x - xoffset, z - yoffset, y - zoffset);
	}
}
