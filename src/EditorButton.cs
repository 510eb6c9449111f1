/*
 * Routes both pointer hover and UI selection on a button to EditorPanel's Tooltip, showing this
 * button's text on enter or select.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EditorButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {
	public EditPanel EditorPanel;
	public string ToolTipText = string.Empty;
	

	public void OnPointerEnter(PointerEventData eventData)
    {
		StartHover();
	}
	
	public void OnSelect(BaseEventData eventData)
    {
		StartHover();
	}
	
	public void OnPointerExit(PointerEventData eventData)
    {
		StopHover();
	}
	
	public void OnDeselect(BaseEventData eventData)
    {
		StopHover();
	}
	
	void StartHover()
    {
		EditorPanel.Tooltip(ToolTipText);
	}
	
	void StopHover()
    {
		// Exit and deselect send an empty string in place of the text.
		EditorPanel.Tooltip(string.Empty);
	}
}
