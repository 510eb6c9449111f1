/*
 * Draws a corner button that toggles between scene 1 and scene 2; in scene 1 it deactivates the
 * main camera's object before loading scene 2.
 */
using UnityEngine;

public class SwitchModes : MonoBehaviour 
{
	void OnGUI()
	{
		if (Application.loadedLevel==1)
		{
			if (GUI.Button(new Rect(Screen.width-110,10,100,100),"Camera Off"))
			{
				Camera.main.gameObject.SetActive(false);
				Application.LoadLevel(2);
			}
		}
		else
		{
			if (GUI.Button(new Rect(Screen.width-110,10,100,100),"Camera On"))
			{
				Application.LoadLevel(1);
			}
		}
	}
}
