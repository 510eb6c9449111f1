/*
 * Vision-mode list entry. A tree node with no mode set toggles its node, and every other case
 * selects the display mode by name, mode and compare value.
 */
using UnityEngine;

public class UIVMButton : MonoBehaviour
{
	public VisionModeUI VMUI;

	public int TreeID;

	public string VMName = string.Empty;

	public string VMMode = string.Empty;

	public string Compare = string.Empty;

	public void Activate()
	{
		// A TreeID of 0 always selects a display mode, even when VMMode is empty.
		if (TreeID != 0 && VMMode == string.Empty)
		{
			Toggle();
		}
		else
		{
			VMUI.SelectDisplayMode(VMName, VMMode, ((Component)this).gameObject, Compare, true);
		}
	}

	public void DeActivate()
	{
	}

	public void Toggle()
	{
		VMUI.ToggleItem(TreeID);
	}
}
