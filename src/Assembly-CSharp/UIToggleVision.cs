/*
 * Drives a button for one PropertyDisplay vision option. Toggle and Disable ask
 * PropertyDisplay.Instance to change the option, then pass the returned state to SetState.
 * SetState greys the button for state 0 and sets its label from TranslateState.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIToggleVision : MonoBehaviour
{
	public PropertyDisplay.VisionOption VO;

	private bool WasEnabled = true;

	/// <summary>
	/// For alarms, 1, 2 and -1 are named modes and any other value is off; for the other options
	/// only 1 is on, and an unknown option gives an empty string.
	/// </summary>
	public string TranslateState(PropertyDisplay.VisionOption V, int S)
	{
		switch (V)
		{
		case PropertyDisplay.VisionOption.alarms:
			if (S == 1)
			{
				return "Always Display Alarms";
			}
			if (S == 2)
			{
				return "Normal Vision Alarms Only";
			}
			if (S == -1)
			{
				return "Related Alarms Only";
			}
			return "Don't Display Alarms";
		case PropertyDisplay.VisionOption.rings:
			if (S == 1)
			{
				return "Status Rings On";
			}
			return "Status Rings Off";
		case PropertyDisplay.VisionOption.indicators:
			if (S == 1)
			{
				return "Indicators On";
			}
			return "Indicators Off";
		case PropertyDisplay.VisionOption.decorations:
			if (S == 1)
			{
				return "Decorations On";
			}
			return "Decorations Off";
		default:
			return string.Empty;
		}
	}

	public void SetState(int dd)
	{
		Color normalColor = Color.white;
		if (dd == 0)
		{
			normalColor = Color.grey;
		}
		// The alarms button keeps its colours, and only its label changes.
		if (VO != PropertyDisplay.VisionOption.alarms)
		{
			Button component = ((Component)this).gameObject.GetComponent<Button>();
			// A fresh block copies the pressed and disabled colours and sets normal and
			// highlighted to the state colour; other fields keep default values.
			ColorBlock colors = default(ColorBlock);
			ColorBlock colors2 = ((Selectable)component).colors;
			colors.pressedColor = colors2.pressedColor;
			colors.highlightedColor = normalColor;
			colors.disabledColor = ((Selectable)component).colors.disabledColor;
			colors.normalColor = normalColor;
			colors.colorMultiplier = 1f;
			((Selectable)component).colors = colors;
		}
		Text componentInChildren = ((Component)this).gameObject.GetComponentInChildren<Text>();
		componentInChildren.text = TranslateState(VO, dd);
	}

	public void Toggle()
	{
		SetState(PropertyDisplay.Instance.ToggleVisionOption(VO));
	}

	public void Disable()
	{
		SetState(PropertyDisplay.Instance.DisableVisionOption(VO));
	}
}
