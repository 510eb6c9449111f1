/*
 * Connects the shared ARDIServer to a typed address, prefixing "user:password@" when a username is
 * given, then closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServerCreator : UITransition
{
    public Text URL;
    public Text Username;
    public InputField Password;

    public void CloseCreator()
    {
        CloseUI();
    }

    public void Connect()
    {
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        string OutVal = URL.text;
        if (Username.text != string.Empty)
        {
            OutVal = Username.text + ":" + Password.text + "@" + OutVal;
        }
        Debug.Log("Connecting To " + URL.text);
        Srv.Connect(OutVal);

        CloseUI();
    }
}
