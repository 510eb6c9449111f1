/*
 * Turns a drag across this rect into a time of day snapped to five-second steps. It shows the time
 * as H:mm and sends the hour and minute, with zero seconds, to TimeControlUI. Begin, drag and end
 * each recompute the time from the pointer position.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITimeSlider : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IEventSystemHandler
{
	public TimeControlUI UI;

	private void UpdatePerc(Vector2 Position)
	{
		RectTransform component = ((Component)this).gameObject.GetComponent<RectTransform>();
		float x = Position.x;
		Vector3 position = ((Transform)component).position;
		// The pointer x, less twice the rect's world x, divided by the rect width gives the
		// fraction of the day.
		float x2 = x - position.x * 2f;
		Rect rect = component.rect;
		float value = x2 / rect.width;
		if (value < 0f)
		{
			value = 0f;
		}
		if (value > 1f)
		{
			// Values above 1 are capped at 0.995, which is just under the full day. Values below 0
			// become 0.
			value = 0.995f;
		}
		// For example, 0.5 gives 43200 s, which is 12:00. The cap of 0.995 gives 85968 s, which
		// rounds down to 85965 s, shown as 23:52 with the seconds dropped.
		int num = (int)(value * 86400f / 5f) * 5;
		DateTime now = DateTime.Now;
		DateTime dateTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
		dateTime = dateTime.AddSeconds(num);
		// The hour is not padded, so 9 o'clock shows as "9:05".
		string text = dateTime.Hour + ":" + dateTime.Minute.ToString("00");
		Text component2 = ((Component)this).gameObject.GetComponent<Text>();
		component2.text = text;
		UI.SetTime(dateTime.Hour, dateTime.Minute, 0);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		UpdatePerc(eventData.position);
	}

	public void OnDrag(PointerEventData eventData)
	{
		UpdatePerc(eventData.position);
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		UpdatePerc(eventData.position);
	}

	private void Start()
	{
	}
}
