/*
 * Shows or hides the server status panel through its first child. Each frame, while the shared
 * ARDIServer is not connected and this panel is in the foreground, it opens the connection details
 * panel over itself.
 */
using UnityEngine;

public class ServerStatus : UITransition
{
    public UITransition ServerList;
    public UITransition ConDetails;
    ARDIServer Srv;
    public GameObject Button;

    /// <summary>
    /// Opens the server list and hands the foreground to it, hiding this panel through UIOverride.
    /// </summary>
    public void OpenServerList()
    {
        ServerList.OpenUI();
        OverrideUI(ServerList);
    }
    // Use this for initialization
    void Start()
    {
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
    }

    // Update is called once per frame
    void Update()
    {
        // The IsOpen check stops the details panel from being reopened every frame.
        if (Srv.Connection != ARDIServer.ConnectionStatus.connected)
            if (IsForeground)
                if (!ConDetails.IsOpen)
                {
                    ConDetails.OpenUI();
                    OverrideUI(ConDetails);
                }
        // Runs the base transition update each frame.
        UIUpdate();
    }

    protected override void UIIn()
    {
        transform.GetChild(0).gameObject.SetActive(true);
    }

    protected override void UIClose()
    {
        transform.GetChild(0).gameObject.SetActive(false);
    }

    protected override void UIOverride()
    {
        transform.GetChild(0).gameObject.SetActive(false);
    }

    protected override void UIRestore()
    {
        transform.GetChild(0).gameObject.SetActive(true);
    }
}
