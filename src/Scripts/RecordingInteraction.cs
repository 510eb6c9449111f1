/*
 * Lists this object's displayable SharedVariable names as sub-items. Picking one shows that
 * variable on a DisplayRecording attached to the main camera.
 */
using UnityEngine;

public class RecordingInteraction : Interaction
{
	public override void Interact(Interactor I) {
		SharedVariable[] Props = gameObject.GetComponents<SharedVariable>();
		string[] Names = new string[Props.Length];
		int Num = 0;
		for (int i = 0; i < Props.Length; i++) {
			if (Props[i].Format == "{0}") {
				continue;
			}
			if (Props[i].Format.Length > 0 && Props[i].Format[0] == '#') {
				continue;
			}

			// Kept names are packed at the front of the array. Unused trailing slots stay null and
			// are skipped when the menu is built.
			Names[Num] = Props[i].Name;
			Num++;
		}
		
		if (I.ActiveSubItem == -1) {
			foreach (string S in Names) {
				if(!string.IsNullOrEmpty(S))
				{
					I.Subs.Add(new InteractionSubItem(S));
				}
			}
		}
		else {
			DisplayRecording D = Camera.main.GetComponent<DisplayRecording>();
			if (D == null)
			{
				// The DisplayRecording is created on first use and reused after that.
				D = Camera.main.gameObject.AddComponent<DisplayRecording>();
			}
			
			Identity ID = gameObject.GetComponent<Identity>();
			
			D.Property = Names[I.ActiveSubItem];
			if (D.Property.IndexOf('.') == -1)
			{
				// A name without a dot is prefixed with the object name.
				D.Property = name + "." + D.Property;
			}
			D.Title = D.Property.Replace(".", " ");
			if (ID != null)
			{
				D.Title = D.Title.Replace(gameObject.name, ID.Name);
			}
		}
	}
}
