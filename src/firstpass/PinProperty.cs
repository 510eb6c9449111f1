using UnityEngine;

// This isn't really related to the pinned UI anymore, it is being used to register an external gameobject that gets global property messages and can pin them to the UI.

public class PinProperty : DynamicBehaviour 
{
	public string	property = string.Empty;

	public override Created Apply()
	{
		SharedVariable Sv = null;
		
		// The format is "id:PropertyName". Only the first search hit is used.
		string[] Parts = property.Split(':');
		
		SearchIndex S = DataCore.GetCore().GetComponent<SearchIndex>();
		SearchIndex.SearchResult[] R = S.SearchForID(int.Parse(Parts[0]));

		if (R.Length > 0)
		{
			ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
			// Resolves the server's name so it matches how SharedVariable names are stored.
			ARDIServer.Prop RP = ARDI.GetPropertyFromName(Parts[1]);
			
			SharedVariable[] Vars = R[0].GO.GetComponents<SharedVariable>();
			foreach (SharedVariable V in Vars)
			{
				if (V.Name == RP.Name)
				{
					Sv = V;
					break;
				}
			}
			if (Sv != null)
			{
				PinnedUI.Pinnie.AddTag(Sv);
			}
		}
		// The pin lives in PinnedUI, so nothing is returned.
		return new Created(null, null);
	}
}
