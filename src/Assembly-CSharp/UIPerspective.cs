/*
 * Passes this button's object name, orientation and own GameObject to PerspectiveUI.Set.
 */
using UnityEngine;

public class UIPerspective : MonoBehaviour
{
	public PerspectiveUI PUI;

	public string ObjectName = string.Empty;

	public string Orientation = "45deg";

	public void Activate()
	{
		PUI.Set(ObjectName, Orientation, ((Component)this).gameObject);
	}
}
