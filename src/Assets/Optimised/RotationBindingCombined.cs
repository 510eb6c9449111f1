using UnityEngine;

// Turns an asset from one live property holding its whole rotation:
// "x,y,z" euler angles or "x,y,z,w" quaternion.
public class RotationBindingCombined : MonoBehaviour, ISharedPropertyUser {

	public string PropertyName = "Rotation";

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
		float[] F = new float[Bits.Length];
		for (int i = 0; i < Bits.Length; i++) {
			if (!float.TryParse (Bits [i], out F [i])) {
				return;
			}
		}
		if (F.Length == 3) {
			transform.rotation = Quaternion.Euler (F [0], F [1], F [2]);
		} else if (F.Length == 4) {
			transform.rotation = new Quaternion (F [0], F [1], F [2], F [3]);
		}
	}
}
