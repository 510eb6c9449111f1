using UnityEngine;

// On the main camera: the object whose UI (PerspectiveUI) controls it.
public class ControlledBy : MonoBehaviour
{
	public GameObject Obj;
}
