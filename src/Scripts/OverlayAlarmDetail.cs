/*
 * Labels each listed object on screen with its name and an OK line below it.
 */
using UnityEngine;
public class OverlayAlarmDetail : MonoBehaviour
{
	public GameObject[] Objects;
	void OnGUI()
	{
		for(int i =0;i<Objects.Length;i++)
		{
			Vector3 pos = Camera.main.WorldToScreenPoint(Objects[i].transform.position);
			// Only objects in front of the camera and inside the screen get labels; GUI y is
			// flipped from screen y, and the name sits 15 px higher.
			if(pos.z>0 && pos.x>0 && pos.x<Screen.width && pos.y>0 && pos.y<Screen.height)
			{
				GUI.color = Color.black;
				GUI.Label(new Rect(pos.x,Screen.height-(pos.y+15),Screen.width,30),Objects[i].name);
				GUI.Label(new Rect(pos.x,Screen.height-(pos.y),Screen.width,30),("OK"));
			}
		}
	}
}
