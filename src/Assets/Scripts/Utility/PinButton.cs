/*
 * Lets a UI control toggle its SharedVariable's pin on PinnedUI.
 */
using UnityEngine;
using UnityEngine.UI;

public class PinButton : MonoBehaviour 
{
    public SharedVariable Var;

	public void PinToggle () 
	{
        PinnedUI.Pinnie.ToggleTag(Var);
	}
}
