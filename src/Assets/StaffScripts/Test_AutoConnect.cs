/*
 * Waits TimeToConnect seconds, then connects to ServerURL, or reconnects if already connected.
 * Once connected, it waits TimeToLoadSite more seconds and opens the assigned 360 scene a single
 * time.
 */
using UnityEngine;

public class TestAutoConnect : MonoBehaviour {
    public View360.Open360Scene Scene;

    public float TimeToConnect = 1.0f;
    public string ServerURL = "10.10.2.48";

    public float TimeToLoadSite = 2.0f;
    private void Update()
    {
        ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
        if (TimeToConnect > 0.0f)
        {
            TimeToConnect -= Time.deltaTime;
            if (TimeToConnect <= 0.0f)
            {
                if (ARDI.Connected)
                    ARDI.Reconnect(ServerURL);
                else
                    ARDI.Connect(ServerURL);
            }
        }
        else if (TimeToLoadSite > 0.0f && ARDI.Connected)
        {
            // This only counts down while connected, so a dropped connection pauses the load timer
            // until the link is back.
            TimeToLoadSite -= Time.deltaTime;
            if (TimeToLoadSite <= 0.0f)
                Scene.OpenScene();
        }
    }
}
