/*
 * Collapses and expands a UI panel. Collapsing shrinks its height to ClosedHeight, swaps in
 * ClosedImage and deactivates its children, AlsoHide and AlsoHideAndShow. Expanding restores
 * height, sprite, children and AlsoHideAndShow, but not AlsoHide. The open state is stored in
 * PlayerPrefs under SavedState and read in Start. Update forces the panel closed and locks its
 * Button while any HideWhenActive object is active, then reopens it once none are.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIToggleDisplay : MonoBehaviour
{
	public Sprite ClosedImage;

	public int ClosedHeight;

	public GameObject[] AlsoHide;

	public GameObject[] AlsoHideAndShow;

	public List<GameObject> HideWhenActive;

	public bool OpenByDefault = true;

	/// <summary>
	/// True while expanded.
	/// </summary>
	private bool CurrentState = true;

	private Sprite OriginalImage;

	/// <summary>
	/// PlayerPrefs key: 1 means open, 0 collapsed, and a missing key reads as 1.
	/// </summary>
	public string SavedState = "DisplaySiteNameBar";

	/// <summary>
	/// 0 means height and sprite are not captured yet; Start and Toggle both capture them, so a
	/// Toggle before Start still restores the right size.
	/// </summary>
	private float OriginalHeight = 0f;

	/// <summary>
	/// Set false by Deactivate; Update uses it to call Activate only once after blockers go
	/// inactive.
	/// </summary>
	private bool IsActive = true;

	[SerializeField]
	public UnityEvent ToggledIn = new UnityEvent();

	[SerializeField]
	public UnityEvent ToggledOut = new UnityEvent();

	private void Start()
	{
		IsActive = true;
		if (OriginalHeight == 0f)
		{
			Image component = ((Component)this).gameObject.GetComponent<Image>();
			if (component != null)
			{
				OriginalImage = component.sprite;
			}
			OriginalHeight = ((Component)this).gameObject.GetComponent<RectTransform>().sizeDelta.y;
		}
		// A stored 0 forces closed, but a stored 1 leaves the inspector's OpenByDefault as it is.
		int num = PlayerPrefs.GetInt(SavedState, 1);
		if (num == 0)
		{
			OpenByDefault = false;
		}
		GameObject[] alsoHideAndShow = AlsoHideAndShow;
		foreach (GameObject gameObject in alsoHideAndShow)
		{
			gameObject.SetActive(value: true);
		}
		if (!OpenByDefault)
		{
			Toggle();
			GameObject[] alsoHide = AlsoHide;
			foreach (GameObject gameObject2 in alsoHide)
			{
				gameObject2.SetActive(value: false);
			}
		}
	}

	public void Collapse()
	{
		if (CurrentState)
		{
			Toggle();
		}
	}

	public void Expand()
	{
		if (!CurrentState)
		{
			Toggle();
		}
	}

	/// <summary>
	/// Lock also makes the Button non-interactable, so a Button component must be present.
	/// </summary>
	public void Deactivate(bool Lock = false)
	{
		IsActive = false;
		if (CurrentState)
		{
			Toggle();
		}
		if (Lock)
		{
			Button component = ((Component)this).GetComponent<Button>();
			((Selectable)component).interactable = false;
		}
	}

	public void Activate(bool Unlock = true)
	{
		IsActive = true;
		if (!CurrentState)
		{
			Toggle();
		}
		if (Unlock)
		{
			Button component = ((Component)this).GetComponent<Button>();
			((Selectable)component).interactable = true;
		}
	}

	public void Toggle()
	{
		if (OriginalHeight == 0f)
		{
			Image component = ((Component)this).gameObject.GetComponent<Image>();
			if (component != null)
			{
				OriginalImage = component.sprite;
			}
			OriginalHeight = ((Component)this).gameObject.GetComponent<RectTransform>().sizeDelta.y;
		}
		if (CurrentState)
		{
			RectTransform component2 = ((Component)this).gameObject.GetComponent<RectTransform>();
			component2.sizeDelta = new Vector2(component2.sizeDelta.x, ClosedHeight);
			// The closed sprite is used only when the panel had a sprite to restore.
			if (OriginalImage != null && ClosedImage != null)
			{
				((Component)this).gameObject.GetComponent<Image>().sprite = ClosedImage;
			}
			// Every direct child is hidden whatever its earlier state, and expanding reactivates
			// all of them.
			foreach (Transform item in ((Component)this).transform)
			{
				item.gameObject.SetActive(false);
			}
			CurrentState = false;
			// Each toggle is saved, including those from Collapse and Deactivate, so the next
			// Start restores it.
			PlayerPrefs.SetInt(SavedState, 0);
			GameObject[] alsoHide = AlsoHide;
			foreach (GameObject gameObject in alsoHide)
			{
				gameObject.SetActive(value: false);
			}
			GameObject[] alsoHideAndShow = AlsoHideAndShow;
			foreach (GameObject gameObject2 in alsoHideAndShow)
			{
				gameObject2.SetActive(value: false);
			}
			if (ToggledOut != null)
			{
				ToggledOut.Invoke();
			}
			return;
		}
		CurrentState = true;
		RectTransform component3 = ((Component)this).gameObject.GetComponent<RectTransform>();
		component3.sizeDelta = new Vector2(component3.sizeDelta.x, OriginalHeight);
		if (OriginalImage != null)
		{
			((Component)this).gameObject.GetComponent<Image>().sprite = OriginalImage;
		}
		foreach (Transform item2 in ((Component)this).transform)
		{
			item2.gameObject.SetActive(true);
		}
		PlayerPrefs.SetInt(SavedState, 1);
		GameObject[] alsoHideAndShow2 = AlsoHideAndShow;
		for (int i = 0; i < alsoHideAndShow2.Length; i++)
		{
			alsoHideAndShow2[i].SetActive(value: true);
		}
		if (ToggledIn != null)
		{
			ToggledIn.Invoke();
		}
	}

	public void Update()
	{
		// Stays true only if no HideWhenActive object is active; each active one calls Deactivate
		// again every frame.
		bool flag = true;
		foreach (GameObject item in HideWhenActive)
		{
			if (item.activeSelf)
			{
				Deactivate(Lock: true);
				flag = false;
			}
		}
		if (flag && !IsActive)
		{
			Activate();
		}
	}
}
