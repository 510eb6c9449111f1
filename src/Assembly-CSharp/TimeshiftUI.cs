/*
 * Drives a timeline slider that follows the playback engine's current view time, widening its
 * MinRange/MaxRange span whenever time moves past either end. Update runs each frame: it reads the
 * view time, moves the slider, rescales when the span changes and animates the hover tooltip.
 * While the mouse hovers, UpdatePreview shows the time under the cursor. A slider change queues a
 * target through SetTime, which Update sends to TCUI after 0.5 s or LeftPreview sends at once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TimeshiftUI : MonoBehaviour
{
	public Slider Slide;

	/// <summary>
	/// The inverted starting values make the first time seen in Update replace both ends; Reset
	/// restores this empty range.
	/// </summary>
	public DateTime MinRange = DateTime.MaxValue;

	public DateTime MaxRange = DateTime.MinValue;

	private DateTime LastMin = DateTime.MinValue;

	private DateTime LastMax = DateTime.MinValue;

	public RawImage Scale;

	public DateTime Current;

	public Text Tooltip;

	/// <summary>
	/// 1 fades in, -1 fades out, 0 is idle; a TTFadeStart of -1 means no fade is running.
	/// </summary>
	private int TTFadeDir = 0;

	private float TTFadeStart = -1f;

	private bool Tip = false;

	private string PreviousSpeed = string.Empty;

	public TimeControlUI TCUI;

	/// <summary>
	/// -1 means no move is pending; otherwise it holds the time SetTime queued HoldPoint.
	/// </summary>
	private float HoldTimer = -1f;

	private DateTime HoldPoint = DateTime.MinValue;

	private void Start()
	{
	}

	public void InPreview()
	{
		PreviousSpeed = TCUI.SpeedIndicator.text;
		UpdatePreview();
		Tip = true;
		TTFadeDir = 1;
		// A fade already under way keeps its start time, so reversing direction continues on the
		// same clock.
		if (TTFadeStart == -1f)
		{
			TTFadeStart = Time.time;
		}
		Tooltip.transform.parent.gameObject.SetActive(true);
	}

	public void UpdatePreview()
	{
		Vector2 localPoint = default(Vector2);
		RectTransform component = Slide.GetComponent<RectTransform>();
		RectTransformUtility.ScreenPointToLocalPointInRectangle(component, Input.mousePosition, null, out localPoint);
		float num = (float)(MaxRange - MinRange).TotalSeconds;
		// Local x over the rect width gives the fraction of the span: x 50 on width 200 with a
		// 3600 s span gives 900 s after MinRange.
		float num2 = localPoint.x / component.rect.width * num;
		DateTime dateTime = MinRange.AddSeconds(num2);
		Tooltip.text = dateTime.ToString();
	}

	public void LeftPreview()
	{
		Tip = false;
		TTFadeDir = -1;
		if (TTFadeStart == -1f)
		{
			TTFadeStart = Time.time;
		}
		// Leaving the slider sends a queued move at once instead of waiting out the delay.
		if (HoldTimer != -1f)
		{
			TCUI.MovePointer(HoldPoint);
			HoldTimer = -1f;
		}
	}

	private void UpdateScale()
	{
		// The slider runs from 0 to the span in seconds, and its value is the offset from
		// MinRange.
		float num2 = Slide.maxValue = (float)(MaxRange - MinRange).TotalSeconds;
		Slide.minValue = 0f;
		if (Current == MaxRange)
		{
			Slide.value = num2;
			return;
		}
		float value = Slide.value = (float)(Current - MinRange).TotalSeconds;
	}

	public void Reset()
	{
		MinRange = DateTime.MaxValue;
		MaxRange = DateTime.MinValue;
	}

	public void SetTime()
	{
		float num = (float)(Current - MinRange).TotalSeconds;
		// A value equal to Current's offset matches the playback position, so nothing is queued.
		if (!(Slide.value == num))
		{
			DateTime dateTime = MinRange.AddSeconds(Slide.value);
			if (dateTime != TCUI.CurrentDate)
			{
				// Each new value restarts the timer, so the move fires 0.5 s after the last
				// change.
				HoldTimer = Time.time;
				HoldPoint = dateTime;
			}
		}
	}

	private void Update()
	{
		Current = TCUI.ARDIPlaybackEngine.CurrentViewTime;
		Slide.value = (float)(Current - MinRange).TotalSeconds;
		if (HoldTimer != -1f && Time.time - HoldTimer > 0.5f)
		{
			TCUI.MovePointer(HoldPoint);
			HoldTimer = -1f;
		}
		if (TTFadeDir != 0)
		{
			// A fade lasts 0.5 s: 0.25 s in gives 0.5.
			float num = (Time.time - TTFadeStart) * 2f;
			if (num > 1f)
			{
				if (TTFadeDir == -1)
				{
					Tooltip.transform.parent.gameObject.SetActive(false);
				}
				else
				{
					Tooltip.transform.parent.gameObject.SetActive(true);
				}
				TTFadeDir = 0;
				TTFadeStart = -1f;
			}
			if (TTFadeDir == -1)
			{
				num = 1f - num;
			}
			// Text alpha follows the fade, and the backing image gets 30% of it.
			Tooltip.color = new Color(1f, 1f, 1f, num);
			((Graphic)Tooltip.transform.parent.GetComponent<Image>()).color = new Color(0f, 0f, 0f, num * 0.3f);
		}
		if (Current > MaxRange)
		{
			MaxRange = Current;
			UpdateScale();
			LastMin = MinRange;
			LastMax = MaxRange;
		}
		if (Current < MinRange)
		{
			MinRange = Current;
			UpdateScale();
			LastMin = MinRange;
			LastMax = MaxRange;
		}
		// Catches range changes made outside this method, such as through the public fields.
		if (MinRange != LastMin || MaxRange != LastMax)
		{
			UpdateScale();
			LastMin = MinRange;
			LastMax = MaxRange;
		}
		if (Tip)
		{
			UpdatePreview();
		}
	}
}
