/*
 * Opens the server's dashboard page for ItemID in the browser, then ends the interaction.
 */
using UnityEngine;

public class ShowDashboard : Interaction {
	public string ItemID = "0";
	
	public override void Interact(Interactor I)
	{
		ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
		
		Application.OpenURL("http://" + Srv.WebURL + "/dashboard/" + ItemID);
		
		Running = false;
	}
}
