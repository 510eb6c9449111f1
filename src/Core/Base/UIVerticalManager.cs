using UnityEngine;
using System.Collections.Generic;

// Stacks the cards of the asset panel (NewUIMode) from the top down: hidden cards take no space, cards of a
// collapsed section (CollapsibleSet) are hidden and shown through it, and cards raised by a
// UIVerticalPriorityResponse (active alerts) move to the top.
public class UIVerticalManager : MonoBehaviour {
	public float Spacing = 5f;
	public bool ResizeParent = true;

	private List<RectTransform> Elements = new List<RectTransform>();
	private List<RectTransform> Raised = new List<RectTransform>();
	private float Top = 0f;
	private bool Initialised = false;

	public void AddElement(GameObject G)
	{
		RectTransform RT = G.GetComponent<RectTransform>();
		if (RT != null && !Elements.Contains(RT))
			Elements.Add(RT);
	}

	// Called once all the cards are added
	public void Initialise()
	{
		Elements.RemoveAll(x => x == null);
		Raised.RemoveAll(x => x == null || !Elements.Contains(x));
		Top = 0f;
		if (Elements.Count > 0)
			Top = Elements[0].anchoredPosition.y;
		Initialised = true;
		Layout();
	}

	public void Show(RectTransform RT)
	{
		RT.gameObject.SetActive(true);
		Layout();
	}

	public void Hide(RectTransform RT)
	{
		RT.gameObject.SetActive(false);
		Layout();
	}

	// Moves a card to the top while High is set (back to its place otherwise)
	public void SetPriority(RectTransform RT, bool High)
	{
		if (High && !Raised.Contains(RT))
			Raised.Add(RT);
		else if (!High && Raised.Contains(RT))
			Raised.Remove(RT);
		else
			return;
		Layout();
	}

	public void Layout()
	{
		if (!Initialised)
			return;
		Elements.RemoveAll(x => x == null);
		Raised.RemoveAll(x => x == null);

		List<RectTransform> Order = new List<RectTransform>();
		foreach (RectTransform RT in Elements)
		{
			if (Raised.Contains(RT))
				Order.Add(RT);
		}
		foreach (RectTransform RT in Elements)
		{
			if (!Raised.Contains(RT))
				Order.Add(RT);
		}

		float y = Top;
		foreach (RectTransform RT in Order)
		{
			if (!RT.gameObject.activeSelf)
				continue;
			RT.anchoredPosition = new Vector2(RT.anchoredPosition.x, y);
			y -= RT.rect.height + Spacing;
		}

		if (ResizeParent)
		{
			RectTransform Parent = transform as RectTransform;
			if (Elements.Count > 0)
				Parent = Elements[0].parent as RectTransform;
			if (Parent != null)
				Parent.sizeDelta = new Vector2(Parent.sizeDelta.x, Mathf.Abs(y - Top));
		}
	}
}
