using UnityEngine;
using UnityEngine.UI;

// Editor tool panel: shows the tooltip of the EditorButton under the pointer (empty text hides it).
public class EditPanel : MonoBehaviour {
	public Text TooltipText;
	public GameObject TooltipBox;

	public void Tooltip(string S)
	{
		if (TooltipText != null)
			TooltipText.text = S;
		// A null or empty string hides the box, but the text is still assigned.
		if (TooltipBox != null)
			TooltipBox.SetActive(!string.IsNullOrEmpty(S));
	}
}
