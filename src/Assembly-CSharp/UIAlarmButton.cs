/*
 * Drives an alarm list button. Activate either views the source object or removes the button by
 * its label text. When TimeOut is set, Update counts LiveTime down each frame and can fade the
 * image and text alpha as LiveTime / MaxTime. At zero it removes the linked alarm and refreshes
 * the list.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAlarmButton : MonoBehaviour
{
	public AlarmUI Alms;

	public GameObject Origin;

	public AlarmDetail AlarmRef;

	public bool TimeOut = false;

	/// <summary>
	/// Captured from LiveTime in Start, so it sets the full scale of the fade.
	/// </summary>
	private float MaxTime;

	public float LiveTime = 100f;

	public bool FadeOut = true;

	private void Start()
	{
		MaxTime = LiveTime;
	}

	public void Activate()
	{
		if (Origin != null)
		{
			Alms.View(Origin);
			return;
		}
		string text = string.Empty;
		text = ((Component)this).GetComponentInChildren<Text>().text;
		// The child Text label serves as the key for removing the button. An empty label removes
		// nothing.
		if (text != string.Empty)
		{
			Alms.RemoveButton(text);
		}
	}

	public void Update()
	{
		if (!TimeOut)
		{
			return;
		}
		LiveTime -= Time.deltaTime;
		if (FadeOut)
		{
			Image component = ((Component)this).GetComponent<Image>();
			Color color = ((Graphic)component).color;
			// For example, with MaxTime 100 and 25 seconds gone, the alpha is 75 / 100 = 0.75.
			color.a = LiveTime / MaxTime;
			((Graphic)component).color = color;
			Text componentInChildren = ((Component)this).GetComponentInChildren<Text>();
			color = ((Graphic)componentInChildren).color;
			color.a = LiveTime / MaxTime;
			((Graphic)componentInChildren).color = color;
		}
		if (LiveTime <= 0f)
		{
			if (AlarmRef != null)
			{
				AlarmManager.Remove(AlarmRef);
				Alms.RefreshList();
			}
			// Clearing TimeOut stops the countdown, so the removal happens only once.
			TimeOut = false;
		}
	}
}
