/*
 * Builds a two-step menu on the Interactor from this object's SharedVariable components, skipping
 * any whose Format is "{0}" or starts with '#'. A call with ActiveSubItem -1 lists the variable
 * names. The next call stores the chosen name in PickedAttribute and swaps the menu for "Show
 * Chart" and "Pin". A later "Show Chart" choice points a DisplayRecording on the main camera at
 * that variable.
 */
using UnityEngine;
using System.Collections.Generic;

public class PropertyInteraction : Interaction {
	private string PickedAttribute = string.Empty;

	public override void Interact(Interactor I) {
		SharedVariable[] Props = gameObject.GetComponents<SharedVariable>();
		List<string> Names = new List<string>();
		int Num = 0;
		for (int i = 0; i < Props.Length; i++) {
			if (Props[i].Format == "{0}") {
				continue;
			}
			if (Props[i].Format.Length > 0 && Props[i].Format[0] == '#') {
				continue;
			}

			Names.Add(Props[i].Name);
			Num++;
		}

		// A value of -1 means no sub-item is chosen yet, so the menu is rebuilt.
		if (I.ActiveSubItem == -1) {
			I.Subs.Clear();
			PickedAttribute = string.Empty;

			foreach (string S in Names) {
				if (S != string.Empty) {
					I.Subs.Add(new InteractionSubItem(S));
				}
			}
		}
		else {
			if (PickedAttribute == string.Empty) {
				// ActiveSubItem is read as an index into the filtered Names list.
				PickedAttribute = Names[I.ActiveSubItem];
				
				I.Subs.Clear();
				I.Subs.Add(new InteractionSubItem("Show Chart"));
				I.Subs.Add(new InteractionSubItem("Pin"));
			}
			else {
				if (I.ActiveSubItem == 0)
				{
					DisplayRecording D = Camera.main.GetComponent<DisplayRecording>();
					if (D == null)
					{
						D = Camera.main.gameObject.AddComponent<DisplayRecording>();
					}

					Identity ID = gameObject.GetComponent<Identity>();
 
					D.Property = PickedAttribute;
					// A bare name is qualified with the object name, so "Speed" on "Pump" becomes
					// "Pump.Speed" and the title becomes "Pump Speed".
					if (D.Property.IndexOf('.') == -1)
					{
						D.Property = name + "." + D.Property;
					}
					D.Title = D.Property.Replace(".", " ");
					if (ID != null)
					{
						// If the object has an Identity named "Main", the title "Pump Speed"
						// becomes "Main Speed".
						D.Title = D.Title.Replace(gameObject.name, ID.Name);
					}
					
					// Clearing PickedAttribute makes the next chosen index pick an attribute
					// again.
					PickedAttribute = string.Empty;
				}
				if (I.ActiveSubItem == 1)
				{
					string P = PickedAttribute;
					if (P.IndexOf('.') == -1)
					{
						P = name + "." + P;
					}

					PickedAttribute = string.Empty;
				}
			}
		}
	}
}
