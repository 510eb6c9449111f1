/*
 * Converts the slider value into a clock time, with six slider units per hour and ten minutes per
 * whole unit. It shows the time as zero-padded hh:mm text and passes it to TimeControl.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimeSliderControl : MonoBehaviour
{
	public TimeControlUI TimeControl;

	public Slider Slide;

	public Text Txt;

	public void SetTiming()
	{
		int num = (int)(Slide.value / 6f);
		// The remainder is cut to a whole unit before scaling. For example, 75.4 gives hours 12
		// and (int)3.4 × 10 = 30 minutes, shown as "12:30".
		int num2 = (int)(Slide.value - (float)(num * 6)) * 10;
		int num3 = 0;
		string text = string.Empty;
		if (num < 10)
		{
			text += "0";
		}
		text = text + num + ":";
		if (num2 < 10)
		{
			text += "0";
		}
		text += num2;
		if (num3 > 0)
		{
			if (num3 < 10)
			{
				text = text + ":0" + num3;
			}
			else
			{
				text = text + ":" + num3;
			}
		}
		TimeControl.SetTime(num, num2, num3);
		Txt.text = text;
	}
}
