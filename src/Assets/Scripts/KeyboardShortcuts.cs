/*
 * Maps function keys to viewer actions, checked every frame in Update. These toggle the
 * diagnostics, binding and script panels, hand the current mouse selection to the stretch, binding
 * and script tools, reload the first scene with the current login carried over, take a screenshot
 * and quit. The screenshot spans several frames, using FrameCounter and ScreenShotDeactivated to
 * hide chosen objects, capture, and then restore them. Start applies the stored touch-control
 * setting to the options page.
 */
using UnityEngine;
using System.IO;
using UnityEngine.SceneManagement;

public class KeyboardShortcuts : MonoBehaviour
{
    public VisionModeUI VModes;
    public OptimisedEnvBuild Builder;
    public UIToggleVision[] TVision;
    public StretchEditor Stretch;
    public GameObject ScriptUI;
    public GameObject ScriptEditorUI;
    public GameObject BindingUI;
    public GameObject Diagnostics;
    public GameObject[] RemoveForScreenShot;
    public OptionsPage Options;
    private System.Collections.Generic.List<GameObject> ScreenShotDeactivated;
    public int FrameCounter = 0;

    // Use this for initialization
    void Start()
    {
        // GetInt returns 0 for a missing key, so touch controls stay off unless 1 was stored; the
        // toggle is set before ToggleTouchControls so that call sees it.
        if (PlayerPrefs.GetInt("TouchControls") == 1)
        {
            Options.TouchOption.isOn = true;
        }
        else
        {
            Options.TouchOption.isOn = false;
        }

        Options.ToggleTouchControls();
    }

    // Update is called once per frame
    void Update()
    {
        #region Shortcuts
        if (Input.GetKeyDown(KeyCode.F1))
        {
            Application.OpenURL("http://docs.vendor.example/docs");
        }

        if (Input.GetKeyDown(KeyCode.F2) && TVision != null)
        {
            foreach (UIToggleVision V in TVision)
            {
                V.Disable();
            }
        }

        if (Input.GetKeyDown(KeyCode.F4))
        {
            if (!Diagnostics.activeSelf)
                Diagnostics.SetActive(true);
            else
                Diagnostics.SetActive(false);
        }

        // The login details go into the InterScene object; LoadScene only finishes on a later
        // frame, so the two fields set after the call are written before the first scene starts.
        if (Input.GetKeyDown(KeyCode.F5))
        {
            ARDIServer logon = DataCore.GetCore().GetComponent<ARDIServer>();
            InterScene IS = InterScene.Get();
            IS.ServerURL = logon.WebServerURL;
            IS.AssetNumber = Builder.AroundAsset;
            IS.Username = logon.Username;
            SceneManager.LoadScene(0);
            IS.AuthKey = logon.AuthCode;
            IS.Password = logon.Password;
        }

        // Hands the current mouse selection to the stretch editor; with no selection nothing
        // happens.
        if (Input.GetKeyDown(KeyCode.F6))
        {
            VEMouseUI V = Camera.main.GetComponent<VEMouseUI>();
            GameObject GG = V.GetSelection();
            if (GG != null)
            {
                Stretch.SetStretchTarget(GG);
            }
        }

        // Screenshot sequence started by F10, which is checked after this block: the frame after
        // the press hides objects at 3, the next captures at 2, the next restores at 1, leaving 0.
        if (FrameCounter != 0)
        {
            if (FrameCounter == 3)
            {
                if (ScreenShotDeactivated == null)
                    ScreenShotDeactivated = new System.Collections.Generic.List<GameObject>();

                // Only objects that were active are hidden and recorded, so the restore step does
                // not turn on objects that were already off.
                ScreenShotDeactivated.Clear();
                foreach (GameObject GO in RemoveForScreenShot)
                {
                    if (GO.activeSelf)
                    {
                        GO.SetActive(false);
                        ScreenShotDeactivated.Add(GO);
                    }
                }
            }

            if (FrameCounter == 2)
            {
                ARDIServer logon = DataCore.GetCore().GetComponent<ARDIServer>();

                // File.Exists is false for a folder, so CreateDirectory runs each time; it does
                // nothing when the folder already exists.
                string BasePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                if (!File.Exists(BasePath))
                    Directory.CreateDirectory(BasePath);

                BasePath += Path.DirectorySeparatorChar + "ARDI VE";
                if (!File.Exists(BasePath))
                    Directory.CreateDirectory(BasePath);

                System.DateTime Time = System.DateTime.Now;

                // Names the file after the server's friendly name and the local time, with
                // unpadded parts joined by hyphens.
                BasePath = BasePath + Path.DirectorySeparatorChar + FriendlyPath(logon.FriendlyName) +  " " + Time.Year +"-"+Time.Month+"-"+Time.Day +"-"+ Time.Hour +"-"+ Time.Minute +"-"+ Time.Second+".jpg";

                // A file from the same second is left alone; the factor 2 captures at twice the
                // screen resolution.
                if (!File.Exists(BasePath))
                    ScreenCapture.CaptureScreenshot(BasePath, 2);
            }

            if (FrameCounter == 1)
            {
                foreach (GameObject GO in ScreenShotDeactivated)
                    GO.SetActive(true);
            }

            FrameCounter--;
        }

        if (Input.GetKeyDown(KeyCode.F10))
        {
            FrameCounter = 3;
        }

        // Points the binding panel at the selection, or at nothing when there is none, then
        // toggles the panel.
        if (Input.GetKeyDown(KeyCode.F8))
        {
            VEMouseUI V = Camera.main.GetComponent<VEMouseUI>();
            GameObject G = V.GetSelection();
            // The true argument also finds the list while the binding panel is hidden.
            BehaviourModelList F = BindingUI.GetComponentInChildren<BehaviourModelList>(true);
            if (G != null)
            {
                F.baseObject = G;
                scriptperspective.Standalone(G, "auto");
            }
            else
            {
                F.baseObject = null;
            }

            StepParameters SP = BindingUI.GetComponentInChildren<StepParameters>(true);
            // GameObject.Find only returns active objects, so PathRoot is null if that object is
            // missing or inactive.
            SP.PathRoot = GameObject.Find("Dynamic Object Base");

            if (!BindingUI.activeSelf)
                BindingUI.SetActive(true);
            else
                BindingUI.SetActive(false);

        }

        if (Input.GetKeyDown(KeyCode.F7))
        {
            // Sends an event carrying the selection's ID; any failure, such as a selection without
            // an Identity, is swallowed.
            try
            {
                VEMouseUI V = Camera.main.GetComponent<VEMouseUI>();
                GameObject G = V.GetSelection();
                ModelList L = ScriptEditorUI.GetComponentInChildren<ModelList>();
                if (G != null)
                {
                    Identity Identity = G.GetComponent<Identity>();
                    DynamicServerSource Source = DataCore.GetCore().GetComponent<DynamicServerSource>();
                    Source.InjectEvent("achange", Identity.ARDIID.ToString());
                }
            }
            catch
            {
            }
        }

        // With a selection, opens the script editor and binds its ModelList; without one, clears
        // and hides it. ScriptUI is toggled in both cases, and also when the main camera has no
        // VEMouseUI.
        if (Input.GetKeyDown(KeyCode.F11))
        {
            VEMouseUI V = Camera.main.GetComponent<VEMouseUI>();
            if (V != null)
            {
                GameObject G = V.GetSelection();
                if (G != null)
                {
                    ScriptEditorUI.SetActive(true);
                }
                // Without includeInactive these lookups only see active children, hence the null
                // checks when the editor is hidden.
                ModelList L = ScriptEditorUI.GetComponentInChildren<ModelList>();
                if (G != null)
                {
                    if (L != null)
                        L.baseObject = G;
                    scriptperspective.Standalone(G, "auto");
                }
                else
                {
                    if (L != null)
                        L.baseObject = null;
                    ScriptEditorUI.SetActive(false);
                }

                StepParameters SP = ScriptEditorUI.GetComponentInChildren<StepParameters>();
                if (SP != null)
                    SP.PathRoot = GameObject.Find("Dynamic Object Base");
                
                if (!ScriptUI.activeSelf)
                    ScriptUI.SetActive(true);
                else
                    ScriptUI.SetActive(false);
            }
            else
            {
                if (!ScriptUI.activeSelf)
                    ScriptUI.SetActive(true);
                else
                    ScriptUI.SetActive(false);
            }
        }

        if (Input.GetKeyDown(KeyCode.F12))
        {
            Application.Quit();
        }
        #endregion
    }

    /// <summary>
    /// Same reload sequence as the F5 shortcut.
    /// </summary>
    void ReloadScene()
    {
        ARDIServer logon = DataCore.GetCore().GetComponent<ARDIServer>();
        InterScene IS = InterScene.Get();
        IS.ServerURL = logon.WebServerURL;
        IS.AssetNumber = Builder.AroundAsset;
        IS.Username = logon.Username;
        SceneManager.LoadScene(0);
        IS.AuthKey = logon.AuthCode;
        IS.Password = logon.Password;
    }

    string FriendlyPath(string S)
    {
        // Removes backslashes, question marks and forward slashes only; e.g. "Plant/A?" becomes
        // "PlantA".
        return S.Replace("\\", string.Empty).Replace("?",string.Empty).Replace("/",string.Empty);
    }
}
