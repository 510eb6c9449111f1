/*
 * Asks PlayUI to play the item whose id this button holds.
 */
using UnityEngine;

public class UIPlayButton : MonoBehaviour
{
	public int ID;

	public PlayUI PUI;

	public void Activate()
	{
		PUI.PlayItem(ID);
	}

	public void DeActivate()
	{
	}
}
