/*
 * Passes the stored Command string to the CameraUI's ActivateCamera when Activate runs.
 */
using UnityEngine;

public class CameraUIButton : MonoBehaviour
{
	public CameraUI UI;
	public string Command;

	public void Activate()
	{
		UI.ActivateCamera(Command);
	}
}
