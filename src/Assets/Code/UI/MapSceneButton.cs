/*
 * Opens the map for asset ARDIID: in GPS mode, a signed web map URL in the browser; otherwise, the
 * in-app MapLoader after activating it and setting its AssetID.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class MapSceneButton : MonoBehaviour {
	public MapLoader ML;
	public int ARDIID = 8;

	public string Mode = "POSITION";

	public void ShowMap()
	{
		if (Mode == "GPS")
		{
            ARDIServer Svr = DataCore.GetCore().GetComponent<ARDIServer>();
            string SignedURL = Svr.Sign("http://" + Svr.WebURL + "/views/map?asset=" + ARDIID);
			Application.OpenURL(SignedURL);
		}
		else
		{
			ML.gameObject.SetActive(true);
			ML.AssetID = ARDIID;
			ML.Load(true);
		}
	}
}
