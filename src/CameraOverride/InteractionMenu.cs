/*
 * Shows a centred option list and hands the clicked option back to the IMenuRaiser given to Show.
 * Callers add options with AddOption, then Show registers the menu with Escapable; escape or the
 * Cancel button clears the options, hides the menu and unregisters it.
 */
using UnityEngine;
using System.Collections.Generic;

public class InteractionMenu : MonoBehaviour, EscapableAction
{
	bool Visible = false;
	IMenuRaiser Raiser;
	List<string> MenuOptions = new List<string>();

	public void Escaped()
	{
		Escapable.RemoveEscapable(this);		
		Clear();
		Cancel();
	}
		
	public void Show(IMenuRaiser MR)
	{
		Raiser = MR;
		Visible = true;
		Escapable.AddEscapable(this,true);
	}
	
	public void AddOption(string MenuText)
	{
		MenuOptions.Add(MenuText);
	}
	
	public void Clear()
	{
		MenuOptions.Clear();
	}
	
	public void Cancel()
	{
		Visible = false;
		Escapable.RemoveEscapable(this);
	}
	
	void OnGUI()
	{
		ScaleDetails SD = UIScaling.Scale(0,0);
		
		if (Visible)
		{
			// The box height allows one 30-pixel row per option, plus the Cancel row, plus 40, so
			// three options give 160; the width is half the scaled screen, offset by a quarter to
			// centre it.
			float Base = (MenuOptions.Count+1) * 30;
			float Top = 70;
			float Width = SD.ScreenWidth/2;
			float Left = Width/2;
						
			GUI.Box(new Rect(Left,30,Width,Base+40),string.Empty);
			GUI.Label(new Rect(Left,30,Width,30),"Select An Option");
			
			foreach (string S in MenuOptions)
			{
				if (GUI.Button(new Rect(Left+10,Top,Width-20,25),S))
				{
					// Picking an option does not hide or clear the menu.
					Raiser.SelectedMenuItem(S);
				}
				Top+=30;
			}
			
			if (GUI.Button(new Rect(Left+10,Top,Width-20,25),"Cancel"))
			{
				Clear();
				Cancel();
			}
		}
	}
}
