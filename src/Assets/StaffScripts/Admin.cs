using UnityEngine;

// Administration object
public class Administration : MonoBehaviour {
	public static Administration	Instance;			// Singleton
	public PopupLogin				PopupText;
	public GameObject				SpawnPoint;
    public ARDIServer               AuthServer;

    // For handling the editors
    public int LoginSuccess = 0;
    public EditorMode EMode;
    public static bool EditLogin = false;
	
	// Offset for the editor interface
	public float OffsetX = 150.0f;
	public float OffsetY = 150.0f;
	
	// A hold for standard initialisations
	void Start ()
	{
		Instance = this;

        if (AuthServer == null)
        {
            AuthServer = GetComponent<ARDIServer>();
        }
        if (EMode == null)
        {
            EMode = Camera.main.gameObject.GetComponent<EditorMode>();
        }
    }
	
	// A hold for standard logics
	void Update ()
    {
        //Tab for the inputs of Text
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (PopupText.EntryField.isFocused)
            {
                PopupText.EntryField.DeactivateInputField();
                PopupText.EntryField2.ActivateInputField();
            }
            else if (PopupText.EntryField2.isFocused)
            {
                PopupText.EntryField2.DeactivateInputField();
                PopupText.EntryField.ActivateInputField();
            }
        }
	}
	
	// Prime the Login dialog and bring it to fore
	public static void Login()
	{
		if (Instance != null)
		{
			Instance.PopupText.gameObject.SetActive(false);
			Instance.PopupText.gameObject.SetActive(true);
            Instance.PopupText.PopupAt(PopupLogin.AppearOnSide.left, Instance.SpawnPoint, "Username:", "Enter a username", "Password:");
            Instance.PopupText.TextHandler = new PopupLogin.HandleTextEntry(Instance.CheckUser);
        }
	}

    // Check if username and password sent via
    public void CheckUser(string Username, string PW)
    {
        AuthServer.AuthenticateUser(Username, PW, new ARDIServer.AuthResponse(CheckAuthResponse));
    }

    // Callback for server Check
    public void CheckAuthResponse(int ResponseCode)
    {
        // Response failed
        if (ResponseCode == 0)
        {
            Debug.Log("Error Authenticating Username/Password combination");
            return;
        }

        // Login success, else bad
        Debug.Log("Successfully Logged in");
        if (EditLogin && EMode != null)
        {
            EMode.Activate();
            EditLogin = false;
        }
    }
}
