using UnityEngine;

// "More" button on a property card: the live trend of the property, the dashboard of the asset it comes
// from (Dash, when that asset is not in the view) or, when ShowAsset, selecting that asset.
public class MoreButton : MonoBehaviour {
	public SharedProperty Prop;
	public bool ShowAsset = true;
	public string LinkedURL = string.Empty;
	public string ARDIID = string.Empty;
	public string Dash = string.Empty;

	public void Click()
	{
		if (!string.IsNullOrEmpty(Dash))
			ShowDashboard();
		else
			ShowTrend();
	}

	public void ShowTrend()
	{
		if (!string.IsNullOrEmpty(LinkedURL))
			Application.OpenURL(Sign(LinkedURL));
	}

	public void ShowDashboard()
	{
		if (!string.IsNullOrEmpty(Dash))
			Application.OpenURL(Sign(Dash));
	}

	public void GoToAsset()
	{
		if (!ShowAsset)
			return;
		int ID;
		GameObject G = null;
		if (int.TryParse(ARDIID, out ID))
			G = ScriptStep.GetObjectByARDIID(ID);
		if (G == null && Prop != null)
			G = Prop.gameObject;
		if (G == null)
			return;
		VEMouseUI V = Camera.main.GetComponent<VEMouseUI>();
		if (V != null)
			V.Select(G);
	}

	string Sign(string URL)
	{
		ARDIServer Server = DataCore.GetCore().GetComponent<ARDIServer>();
		if (Server == null)
			return URL;
		return Server.Sign(URL);
	}
}
