using UnityEngine;

// AR marker (ARTAG property) on an asset: the tag number, the area it belongs to and the marker's pose
// (set by FullEnvBuild from the server, shown and edited by EditorTwo).
public class HasARTag : MonoBehaviour {
	public int ID;
	public string Area;
	public Vector3 Position;
	public Vector3 Scaling = new Vector3(0.2f,0.2f,0.2f);
	public Quaternion Rotation = Quaternion.identity;
}
