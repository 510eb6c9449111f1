/*
 * Sends the stored id to SearchUI. An asset hit calls FindAsset, and a tag hit calls
 * HighlightAsset.
 */
using UnityEngine;

public class UISearchButton : MonoBehaviour
{
	public enum HitType
	{
		asset,
		tag
	}

	public HitType Style;

	public string ID = string.Empty;

	public SearchUI Parent;

	public void Activate()
	{
		if (Style == HitType.asset)
		{
			Parent.FindAsset(ID);
		}
		else
		{
			Parent.HighlightAsset(ID);
		}
	}

	public void DeActivate()
	{
	}
}
