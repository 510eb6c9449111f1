/*
 * Turns the assigned Behave component on when selected and off when unselected, after running the
 * base hooks.
 */
using UnityEngine;

public class OnSelectedEnable : SelectedBehaviour {

    public MonoBehaviour Behave;

	// Use this for initialization
	void Start () {
		
	}
	
	public override void AssetSelected()
    {
        base.AssetSelected();
        Debug.Log("Selection! Enabling!");
        // Behave must be assigned beforehand, or this line throws.
        Behave.enabled = true;
    }

    public override void AssetUnselected()
    {
        base.AssetUnselected();
        Debug.Log("Deselected! Disabling!");
        Behave.enabled = false;
    }
}
