/*
 * Passes the text of its own Text component to TimeControl.SetDay when SaveThisDate is invoked,
 * such as from a button.
 */
using UnityEngine;
using UnityEngine.UI;

public class DateButton : MonoBehaviour
{
    public TimeControlUI TimeControl;

	public void SaveThisDate ()
    {
        Text MyText = gameObject.GetComponent<Text>();
        string MyDate = MyText.text;
        TimeControl.SetDay(MyDate);
	}
}
