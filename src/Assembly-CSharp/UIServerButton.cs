/*
 * Server list entry. Opening it reconnects to ServerURL or makes a first connection, based on the
 * server's Connected state, then closes the browser. Deleting it removes the URL and rebuilds the
 * list.
 */
using UnityEngine;

public class UIServerButton : MonoBehaviour
{
	public ServerBrowser Brw;

	public string ServerURL = string.Empty;

	public void OpenServer()
	{
		ARDIServer component = DataCore.GetCore().GetComponent<ARDIServer>();
		if (component.Connected)
		{
			component.Reconnect(ServerURL);
		}
		else
		{
			component.Connect(ServerURL);
		}
		Brw.CloseBrowser();
	}

	public void DeleteServer()
	{
		Brw.RemoveServer(ServerURL);
		Brw.RefreshList();
	}
}
