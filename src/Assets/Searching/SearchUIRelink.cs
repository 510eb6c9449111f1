/*
 * Points a SearchUI at the VRUIPanel's current item and input field.
 */
using UnityEngine;


using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SearchUIRelink : MonoBehaviour {

    public SearchUI SUI;

    void Start () {
        if(SUI == null)
        {
            SUI = GetComponent<SearchUI>();
        }
	}
	
	/// <summary>
	/// SUI must already be set, either in the Inspector or by Start.
	/// </summary>
	public void LinkToVRUIPanel () {
        SUI.ToDuplicate = VRUIPanel.GetCurrentUIItem();
        SUI.SearchIn = VRUIPanel.GetTargetInputField();
    }
}
