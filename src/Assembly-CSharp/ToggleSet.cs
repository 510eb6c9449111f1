/*
 * Runs a set of named screen toggle buttons, each tied to a UITransition panel and a button image.
 * A static Instance lets other code open or toggle screens by name. ToggleTo keeps at most the
 * named screen open, and SetTo opens one without closing the others. Escape and CloseAll close
 * panels. When Overlapped is set, the buttons other than the active one are hidden while a screen
 * is open and shown again afterwards. While Scenario.LockUI is set, only the image colours change
 * and no panel is opened or closed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ToggleSet : MonoBehaviour
{
	[Serializable]
	public class ToggleButton
	{
		public UITransition UIElement;

		public string Name;

		public Image Img;

		public Color ActiveColor = new Color(1f, 1f, 1f, 0.5f);

		public Color PassiveColor = new Color(0.4f, 0.4f, 0.4f, 0.5f);
	}

	public ToggleButton[] Toggles;

	private ToggleButton Active;

	public bool Overlapped = false;

	/// <summary>
	/// Set in Start, so the static ToggleScreen and SetScreen calls need that Start to have run
	/// first.
	/// </summary>
	public static ToggleSet Instance;

	private void Start()
	{
		Instance = this;
	}

	/// <summary>
	/// Closes only the first open panel in array order and reports whether it closed anything.
	/// Callers can use the result to tell whether the escape was handled.
	/// </summary>
	public bool Escape()
	{
		ToggleButton[] toggles = Toggles;
		foreach (ToggleButton toggleButton in toggles)
		{
			if (toggleButton.UIElement.IsOpen)
			{
				toggleButton.UIElement.ToggleUI();
				((Graphic)toggleButton.Img).color = toggleButton.PassiveColor;
				return true;
			}
		}
		return false;
	}

	public static void ToggleScreen(string Screen)
	{
		Instance.ToggleTo(Screen);
	}

	public static void SetScreen(string Screen)
	{
		Instance.SetTo(Screen);
	}

	/// <summary>
	/// Marks the first button whose name matches, without closing screens that are already open. An
	/// unknown name does nothing.
	/// </summary>
	public void SetTo(string S)
	{
		ToggleButton[] toggles = Toggles;
		foreach (ToggleButton toggleButton in toggles)
		{
			if (toggleButton.Name == S)
			{
				((Graphic)toggleButton.Img).color = toggleButton.ActiveColor;
				if (!Scenario.LockUI)
				{
					Active = toggleButton;
					toggleButton.UIElement.OpenUI();
					DisableButtons();
				}
				EnableButtons();
				break;
			}
		}
	}

	/// <summary>
	/// Walks every button once. The named panel flips between open and closed, and every other open
	/// panel is closed. The flag records whether any panel is still open afterwards, so the hidden
	/// buttons come back only when nothing remains open.
	/// </summary>
	public void ToggleTo(string S)
	{
		bool flag = false;
		ToggleButton[] toggles = Toggles;
		foreach (ToggleButton toggleButton in toggles)
		{
			if (S == toggleButton.Name)
			{
				if (!toggleButton.UIElement.IsOpen)
				{
					((Graphic)toggleButton.Img).color = toggleButton.ActiveColor;
					if (!Scenario.LockUI)
					{
						Active = toggleButton;
						toggleButton.UIElement.OpenUI();
						DisableButtons();
					}
				}
				else
				{
					((Graphic)toggleButton.Img).color = toggleButton.PassiveColor;
					if (!Scenario.LockUI)
					{
						toggleButton.UIElement.ToggleUI();
						EnableButtons();
					}
				}
			}
			else if (toggleButton.UIElement.IsOpen)
			{
				((Graphic)toggleButton.Img).color = toggleButton.PassiveColor;
				if (!Scenario.LockUI)
				{
					toggleButton.UIElement.ToggleUI();
					Active = toggleButton;
				}
			}
			// This reads IsOpen after the open or close above, so it sees the new state of the
			// panel.
			if (toggleButton.UIElement.IsOpen)
			{
				flag = true;
			}
		}
		if (!flag)
		{
			EnableButtons();
		}
	}

	/// <summary>
	/// Clears Active so that a later DisableButtons call starts with no kept button.
	/// </summary>
	public void CloseAll()
	{
		ToggleButton[] toggles = Toggles;
		foreach (ToggleButton toggleButton in toggles)
		{
			if (toggleButton.UIElement.IsOpen)
			{
				toggleButton.UIElement.ToggleUI();
				((Graphic)toggleButton.Img).color = toggleButton.PassiveColor;
				Active = null;
			}
		}
		EnableButtons();
	}

	private void EnableButtons()
	{
		if (Overlapped)
		{
			ToggleButton[] toggles = Toggles;
			foreach (ToggleButton toggleButton in toggles)
			{
				((Component)toggleButton.Img).gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Only the button held in Active stays visible. If Active is null, every button is hidden.
	/// </summary>
	private void DisableButtons()
	{
		if (!Overlapped)
		{
			return;
		}
		ToggleButton[] toggles = Toggles;
		foreach (ToggleButton toggleButton in toggles)
		{
			if (Active != toggleButton)
			{
				((Component)toggleButton.Img).gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Changes ActiveColor on every button with a matching name, so duplicate names are all
	/// updated. It then reapplies the colours.
	/// </summary>
	public void SetColor(string Name, Color Col)
	{
		ToggleButton[] toggles = Toggles;
		foreach (ToggleButton toggleButton in toggles)
		{
			if (toggleButton.Name == Name)
			{
				toggleButton.ActiveColor = Col;
			}
		}
		UpdateColor();
	}

	/// <summary>
	/// Sets the Button component's normal colour from the panel state. A closed panel gets
	/// ActiveColor and an open panel gets PassiveColor.
	/// </summary>
	public void UpdateColor()
	{
		ToggleButton[] toggles = Toggles;
		foreach (ToggleButton toggleButton in toggles)
		{
			Button component = ((Component)toggleButton.Img).gameObject.GetComponent<Button>();
			if (!toggleButton.UIElement.IsOpen)
			{
				ColorBlock colors = ((Selectable)component).colors;
				colors.normalColor = toggleButton.ActiveColor;
				((Selectable)component).colors = colors;
			}
			else
			{
				ColorBlock colors2 = ((Selectable)component).colors;
				colors2.normalColor = toggleButton.PassiveColor;
				((Selectable)component).colors = colors2;
			}
		}
	}
}
