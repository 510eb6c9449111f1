using UnityEngine;
using System.Collections.Generic;

public class CollapsibleSet : MonoBehaviour {
	public RectTransform			ToggleIcon;					// Button symbol for the universal collapse button
	public UIVerticalManager		Manager;					// Layout manager that shows and hides the children
	
	private bool					Collapsed = true;			// State
	private List<RectTransform>		Children = new List<RectTransform>();
	
	// Add a child object
	public void AddChild(GameObject GO)
	{
		Children.Add(GO.GetComponent<RectTransform>());
	}
    
	// Click marker
	public void Toggle()
	{
		Collapsed = !Collapsed;
		if (!Collapsed)
		{
            foreach (RectTransform RT in Children)
            {
                Manager.Show(RT);
            }
			ToggleIcon.transform.rotation = Quaternion.Euler(0f,0f,-90f);
		}
		else
		{
            foreach (RectTransform RT in Children)
            {
                Manager.Hide(RT);
            }
            ToggleIcon.transform.rotation = Quaternion.identity;
		}
	}
}
