/*
 * Connects to a video management server at startup, downloads its camera list over HTTP and makes
 * the sorted camera names available through a static instance. MilestoneCameras.Start copies the
 * inspector settings into a new XProtectServer, adding an http prefix to the URL if needed, and
 * then calls GetDevices synchronously. GetDevices parses systeminfo.xml into XProtectCamera
 * objects. When Windows authentication is in use, it then calls GetLoginToken, which posts a SOAP
 * Login request and stores the returned token. Each camera keeps a reference back to its server.
 */
using System.Collections.Generic;
using System.Net;
using System;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;

/// <summary>
/// Code to talk with a Milestone XProtect Corporate/Enterprise Server
/// </summary>

public class MilestoneCameras : MonoBehaviour
{
    public string ServerURL = string.Empty;
    public string Username = string.Empty; // I recommend creating a specialised login or windows account
    public string Password = string.Empty;
    public List<string> Cameras = new List<string>();
    public XProtectServer Server;
    /// <summary>
    /// Assigned only as the last step of Start, so it stays null until the device list has loaded
    /// without throwing.
    /// </summary>
    public static MilestoneCameras MilestoneCore;

    // Use this for initialization
    void Start()
    {
        Server = new XProtectServer();
        Server.ServerURL = ServerURL.StartsWith("http") ? ServerURL : "http://" + ServerURL;
        Server.Username = Username;
        Server.Password = Password;

        // This blocking network call runs on the main thread. If it throws, Start stops here, so
        // Cameras stays empty and MilestoneCore is never set.
        Server.GetDevices();

        foreach (XProtectCamera i in Server.Cameras)
            Cameras.Add(i.Name);

        // Sorting uses the default string comparison, so the names end up in a different order
        // from the one the server returned.
        Cameras.Sort();

        MilestoneCore = this;
    }
}

/// <summary>
/// A XProtect enterprise-hosted URL
/// </summary>
public class XProtectServer
{
    public enum ServerType { Unknown, Corp, Ent };
    public enum XProtectAuthMethod { Basic, Windows };

    /// <summary>
    /// Stays empty until GetLoginToken finds a Token element in a login response.
    /// </summary>
    public string AuthToken { get { return m_AuthTok; } }
    public string ServerURL = "http://video-server.example";
    public string Username = "viewer";
    public string Password = "<password>";
    public ServerType Server;
    public MilestoneCameras Base;
    public List<XProtectCamera> Cameras = new List<XProtectCamera>();
    /// <summary>
    /// GetDevices switches this to Windows when the username contains a slash or backslash. Nothing
    /// switches it back to Basic.
    /// </summary>
    public XProtectAuthMethod AuthMethod = XProtectAuthMethod.Basic;

    private string m_AuthTok = string.Empty;

    public void GetLoginToken()
    {
        string URL = ServerURL;

        int idx = ServerURL.LastIndexOf('/');
        if (idx > 5)
            URL = ServerURL.Substring(0, idx);

        URL += "/ServerAPI";
        URL += "/ServerCommandService.asmx";

        HttpWebRequest sr = (HttpWebRequest)WebRequest.Create(URL);
        Console.WriteLine("Grabbing Authenticating Details From " + URL);

        string CredEncoded = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(Username + ":" + Password));
        string Domain = string.Empty;
        string AccountName = Username;
        string AccountPassword = Password;

        idx = Username.IndexOf('/');
        if (idx > -1)
        {
            AccountName = Username.Substring(idx + 1);
            Domain = Username.Substring(0, idx);
        }

        idx = Username.IndexOf('\\');
        if (idx > -1)
        {
            AccountName = Username.Substring(idx + 1);
            Domain = Username.Substring(0, idx);
        }

        // Provide authentication
        CredentialCache mycache = new CredentialCache();
        // The same credential is registered for both Negotiate and NTLM. The overload that takes a
        // domain is used only when a domain was split off.
        mycache.Add(new Uri(URL), "Negotiate", Domain == null || Domain == string.Empty ? new System.Net.NetworkCredential(AccountName, AccountPassword) :
                new System.Net.NetworkCredential(AccountName, AccountPassword, Domain));
        mycache.Add(new Uri(URL), "NTLM", Domain == null || Domain == string.Empty ? new System.Net.NetworkCredential(AccountName, AccountPassword) :
                new System.Net.NetworkCredential(AccountName, AccountPassword, Domain));

        sr.Credentials = mycache;
        sr.CookieContainer = new CookieContainer();
        sr.Headers.Add("SOAPAction", " http://videoos.net/2/XProtectCSServerCommand/Login");
        sr.ContentType = "text/xml; charset=utf-8";
        sr.Accept = "text/xml";
        sr.Method = "POST";

        string LoginTokenRequest = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">";

        // Each call sends a new random GUID as instanceId and an empty currentToken element.
        LoginTokenRequest += "<soap:Body><Login xmlns=\"http://videoos.net/2/XProtectCSServerCommand\"><instanceId>" + Guid.NewGuid() + "</instanceId><currentToken></currentToken>";
        LoginTokenRequest += "</Login></soap:Body></soap:Envelope>";

        Console.WriteLine(LoginTokenRequest);

        byte[] arrayMsg = Encoding.UTF8.GetBytes(LoginTokenRequest);
        // The body is written outside the try, so errors while opening or writing the request
        // stream propagate to the caller.
        using (var stream = sr.GetRequestStream())
        {
            stream.Write(arrayMsg, 0, arrayMsg.Length);
        }

        try
        {
            HttpWebResponse LoginTokenResponse = (HttpWebResponse)sr.GetResponse();
            String LoginTokenResponseString = new StreamReader(LoginTokenResponse.GetResponseStream()).ReadToEnd();

            idx = LoginTokenResponseString.IndexOf("<Token>");
            if (idx != -1)
            {
                int TokenEnd = LoginTokenResponseString.IndexOf("</Token>");
                // The token is cut out by plain string search rather than XML parsing, and 7 is
                // the length of "<Token>". For "<Token>abc</Token>", idx moves from 0 to 7,
                // TokenEnd is 10 and the token is "abc". With no Token element, m_AuthTok keeps
                // its previous value.
                idx += 7;

                m_AuthTok = LoginTokenResponseString.Substring(idx, TokenEnd - idx);
                Console.WriteLine("Authentication token received");
            }
        }
        catch (Exception GetLoginEx)
        {
            // Errors while getting or reading the response are only logged, and the method returns
            // normally.
            Debug.LogError(GetLoginEx.Message + " / " + GetLoginEx.StackTrace);
        }
    }

    public void GetDevices()
    {
        // Unlike GetLoginToken, this appends to the full ServerURL, keeping any path the URL
        // already contains.
        string URL = ServerURL + "/systeminfo.xml";

        HttpWebRequest sr = (HttpWebRequest)WebRequest.Create(URL);

        Debug.Log("Requesting Milestone XProtect Camera List From " + URL);

        // If the specified username is a domain, then we're windows
        if (Username.IndexOf("\\") > -1 || Username.IndexOf("/") > -1)
            AuthMethod = XProtectAuthMethod.Windows;

        // Basic sends the credentials up front in an Authorization header, while Windows relies on
        // the credential cache to answer the server's challenge.
        if (AuthMethod == XProtectAuthMethod.Basic)
        {
            string CredEncoded = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(Username + ":" + Password));
            sr.Headers.Add("Authorization", "Basic " + CredEncoded);
        }
        else
        {
            // Provide authentication
            CredentialCache mycache = new CredentialCache();
            string Domain = string.Empty;
            string AccountName = Username;
            string AccountPassword = Password;

            int idx = Username.IndexOf('/');
            if (idx > -1)
            {
                AccountName = Username.Substring(idx + 1);
                Domain = Username.Substring(0, idx);
            }

            idx = Username.IndexOf('\\');
            if (idx > -1)
            {
                AccountName = Username.Substring(idx + 1);
                Domain = Username.Substring(0, idx);
            }

            mycache.Add(new Uri(ServerURL), "Negotiate", Domain == null || Domain == string.Empty ? new System.Net.NetworkCredential(AccountName, AccountPassword) :
                    new System.Net.NetworkCredential(AccountName, AccountPassword, Domain));
            mycache.Add(new Uri(ServerURL), "NTLM", Domain == null || Domain == string.Empty ? new System.Net.NetworkCredential(AccountName, AccountPassword) :
                    new System.Net.NetworkCredential(AccountName, AccountPassword, Domain));

            sr.Credentials = mycache;
            sr.CookieContainer = new CookieContainer();
        }

        // Any HTTP or network error here propagates out of GetDevices uncaught.
        HttpWebResponse Devices = (HttpWebResponse)sr.GetResponse();
        TextReader tr = new StreamReader(Devices.GetResponseStream());
        String ResponseText = tr.ReadToEnd();

        tr.Close();

        Debug.Log("Milestone Response: " + ResponseText);

        XmlDocument SystemInfoXml = new XmlDocument();
        // With the resolver cleared, LoadXml does not fetch external DTDs or entities that the
        // response references.
        SystemInfoXml.XmlResolver = null;
        SystemInfoXml.LoadXml(ResponseText);

        XmlNodeList cams = SystemInfoXml.GetElementsByTagName("camera");
        foreach (XmlNode iDevice in cams)
        {
            System.Console.WriteLine(iDevice.InnerText);

            XProtectCamera cam = new XProtectCamera();
            // The cameraid attribute becomes the camera's Name. A camera element without that
            // attribute makes the indexer return null and this line throws.
            cam.Name = iDevice.Attributes["cameraid"].Value;

            foreach (XmlNode iChild in iDevice.ChildNodes)
            {
                if (iChild.Name == "guid")
                    cam.Guid = iChild.InnerText;
                if (iChild.Name == "hostname")
                    cam.Host = iChild.InnerText;
                if (iChild.Name == "port")
                {
                    try
                    {
                        // A port that is not numeric is ignored, leaving Port at 0.
                        cam.Port = int.Parse(iChild.InnerText);
                    }
                    catch { }
                }
            }

            cam.Parent = this;
            Cameras.Add(cam);
        }

        // The token is requested only for Windows authentication, and only after the camera list
        // has been parsed.
        if (AuthMethod == XProtectAuthMethod.Windows)
            GetLoginToken();
    }
}

/// <summary>
/// Representation of a camera stored on an Xprotect server
/// </summary>
public class XProtectCamera
{
    public string Name;
    public string Host;
    public string Guid;
    public int Port;
    public XProtectServer Parent;
}
