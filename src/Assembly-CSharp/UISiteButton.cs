/*
 * Logs the site URL, asks ARDIServer to connect to that site, and closes the site browser.
 */
using UnityEngine;

public class UISiteButton : MonoBehaviour
{
	public SiteBrowser Brw;

	public string ServerURL = string.Empty;

	public void OpenServer()
	{
		Debug.Log((object)("Opening Site: " + ServerURL));
		DataCore.GetCore().GetComponent<ARDIServer>().ConnectSite(ServerURL);
		Brw.CloseBrowser();
	}
}
