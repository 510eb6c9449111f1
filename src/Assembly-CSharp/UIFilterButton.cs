/*
 * Removes from the shared FilterSystem the filter that matches this button's style and key.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFilterButton : MonoBehaviour
{
	public FilterSystem.FilterDef FD;

	private void Start()
	{
	}

	public void Click()
	{
		FilterSystem component = DataCore.GetCore().GetComponent<FilterSystem>();
		component.RemoveFilter(FD.Style, FD.Key);
	}
}
