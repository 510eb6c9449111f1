using UnityEngine;
using System.Collections.Generic;

// Gathers the ready Interactions of an object for a menu and runs one by name.
// An interaction may fill Subs with a submenu; the menu then sets ActiveSubItem to the
// picked entry and calls Interact again with the same name. -1 = top menu.
public class Interactor
{
	public List<Interaction> IList = new List<Interaction>();
	public List<string> Interactions = new List<string>();
	public List<InteractionSubItem> Subs = new List<InteractionSubItem>();
	public int ActiveSubItem = -1;

	public Interactor(GameObject G)
	{
		GetInteractions(G);
	}

	public void GetInteractions(GameObject G)
	{
		IList.Clear();
		Interactions.Clear();
		foreach (Interaction I in G.GetComponents<Interaction>())
		{
			if (I.isReady())
			{
				IList.Add(I);
				Interactions.Add(I.Name);
			}
		}
	}

	public void Interact(string Name)
	{
		Subs.Clear();
		foreach (Interaction I in IList)
		{
			if (I.Name == Name)
			{
				if (I.isReady())
				{
					I.Interact(this);
				}
				break;
			}
		}
		if (Subs.Count == 0)
		{
			ActiveSubItem = -1;
		}
	}
}
