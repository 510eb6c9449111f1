using UnityEngine;
using UnityEngine.EventSystems;

// Clickable link in the asset panel / pinned values: "#Name" runs the interaction Name on Origin,
// "+ARDIID" selects that asset, anything else opens the web page (signed with the login when UseSSO).
public class URLButton : MonoBehaviour, IPointerClickHandler {
	public string URL = string.Empty;
	public GameObject Origin;
	public bool UseSSO = false;

	public void OnPointerClick(PointerEventData eventData)
	{
		Click();
	}

	public void Click()
	{
		if (string.IsNullOrEmpty(URL))
			return;

		if (URL[0] == '#')
		{
			if (Origin == null)
				return;
			Interactor I = new Interactor(Origin);
			I.Interact(URL.Substring(1));
			return;
		}

		if (URL[0] == '+')
		{
			int ID;
			if (!int.TryParse(URL.Substring(1), out ID))
				return;
			GameObject G = ScriptStep.GetObjectByARDIID(ID);
			if (G == null)
			{
				Debug.Log("Asset " + ID + " is not in this view");
				return;
			}
			VEMouseUI V = Camera.main.GetComponent<VEMouseUI>();
			if (V != null)
				V.Select(G);
			return;
		}

		string Link = URL;
		if (UseSSO)
		{
			ARDIServer Server = DataCore.GetCore().GetComponent<ARDIServer>();
			if (Server != null)
				Link = Server.Sign(Link);
		}
		Application.OpenURL(Link);
	}
}
