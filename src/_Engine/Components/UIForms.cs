/*
 * Builds an accordion in which one Expandable is open at a time. ToggleElement collapses the open
 * one, closing all if the same one is toggled, then expands the new one to CollapsedSize plus its
 * content height, for example 40 + 120 = 160.
 */
using UnityEngine;
using UnityEngine.UI;
public class Expandable : MonoBehaviour {
	public RectTransform ExpandToFit;
	public float CollapsedSize = 40f;
	public ExpansionHost Host;
	public GameObject ToggleButton;
	public void Toggle () {
		Host.ToggleElement (this);
	}
}

public class ExpansionHost : MonoBehaviour {
	private Expandable Active;
	public ModelTweakClicker Clicker;
	
	public void ToggleElement (Expandable A) {
		if (Active != null)
		{
			RectTransform Rt = Active.gameObject.GetComponent<RectTransform>();
			Rt.sizeDelta = new Vector2(Rt.sizeDelta.x, Active.CollapsedSize);
			Active.ExpandToFit.gameObject.SetActive(false);
			LayoutElement L = Rt.gameObject.GetComponent<LayoutElement>();
			L.minHeight = Active.CollapsedSize;
			Active.ToggleButton.GetComponent<Image>().transform.rotation = Quaternion.Euler(new Vector3(0,0,0));
			if (A == Active) {
				Active = null;
				return;
			}
		}
		Active = A;
		
		RectTransform NewRt = Active.gameObject.GetComponent<RectTransform>();
		// The LayoutElement minimum height is set too, so a layout group does not shrink the
		// expanded panel.
		NewRt.sizeDelta = new Vector2(NewRt.sizeDelta.x, Active.CollapsedSize + Active.ExpandToFit.sizeDelta.y);
		Active.ExpandToFit.gameObject.SetActive(true);
		LayoutElement L2 = NewRt.gameObject.GetComponent<LayoutElement>();
		L2.minHeight = Active.CollapsedSize + Active.ExpandToFit.sizeDelta.y;
		A.ToggleButton.GetComponent<Image>().transform.rotation = Quaternion.Euler(new Vector3(0,0,-90));
	}
}
