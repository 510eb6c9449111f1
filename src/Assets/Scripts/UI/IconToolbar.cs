/*
 * A toolbar of display toggles. It opens and closes an icon group, and each icon click flips one
 * view setting: voxels, bar charts, change notices, picture-in-picture or alarms. The icon turns
 * green when on and red when off. When the collaboration connection is broadcasting, each click
 * sends a setoption script naming the same option keys that the static SetOption accepts.
 * SetOption applies those keys directly with no broadcast. It goes through Instance, which Start
 * assigns, so it can only work once Start has run.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI; 

public class IconToolbar : MonoBehaviour {

    /// <summary>
    /// ToggleVoxel's parent object serves as the icon group. Toggle, ShowHelpText and
    /// ReleaseHelpText all resize or show and hide that parent.
    /// </summary>
    public Image ToggleVoxel;
    public Image ToggleBarChart;
    public Image ToggleChanceNotice;
    public Image TogglePictureInPicture;
    public Image ToggleAlarms;
    public Text HelpText;
    public PerspectiveUI Perspective;
    public DisplayModeBase DMB;
    public PointerOverlayUI Pointers;
    public ChangeOverlay Changes;
    /// <summary>
    /// Counts outstanding ShowHelpText calls, so the text only clears after a matching number of
    /// releases.
    /// </summary>
    private int Shown = 0;

    /// <summary>
    /// Set in Start. Until then it is null, and SetOption cannot use it.
    /// </summary>
    public static IconToolbar Instance;


    // Use this for initialization
    void Start () {
        Instance = this;
	}
	
    /// <summary>
    /// Does nothing while Scenario.LockUI is set. Otherwise it reports the click, broadcasts
    /// TOGGLETOOLBAR, and flips the icon group's visibility.
    /// </summary>
    public void Toggle()
    {
        if (!Scenario.LockUI)
        {
            if (Scenario.Instance != null) { Scenario.ActionComplete("VisualOptionsClicked"); }
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) { CollabConnection.Instance.BroadcastToGroup("TOGGLETOOLBAR^0"); }
            GameObject Group = ToggleVoxel.transform.parent.gameObject;
            if (Group.activeSelf == false)
            {
                Group.SetActive(true);
                // Turns this button 180 degrees while the group is open and back to 0 when it
                // closes, so its rotation shows the group's state.
                this.gameObject.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0, 0, 180);
            }
            else
            {
                Group.SetActive(false);
                this.gameObject.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0, 0, 0);
            }
        }
    }

    /// <summary>
    /// Each call adds one to Shown and replaces the text. With two overlapping calls, Shown goes to
    /// 2, and the later string is the one shown.
    /// </summary>
    public void ShowHelpText(string S)
    {
        Shown++;
        HelpText.text = S;
        HelpText.gameObject.SetActive(true);
        RectTransform RT = ToggleVoxel.transform.parent.gameObject.GetComponent<RectTransform>();
        RT.sizeDelta= new Vector2(RT.sizeDelta.x, 50);
    }

    /// <summary>
    /// Mirrors ShowHelpText. For example, after two shows, the first release leaves Shown at 1 and
    /// the text stays; the second brings it to 0 and clears it.
    /// </summary>
    public void ReleaseHelpText()
    {
        Shown--;
        if (Shown <= 0)
        {
            // Clamps back to zero, so an extra release can't leave a negative count that would
            // swallow the next show.
            Shown = 0;
            HelpText.text = string.Empty;
            RectTransform RT = ToggleVoxel.transform.parent.gameObject.GetComponent<RectTransform>();
            RT.sizeDelta = new Vector2(RT.sizeDelta.x, 50);
        }
    }

    public void ChangeMonitor()
    {
        if (Changes.enabled==false)
        {
            Changes.enabled = true;
            ToggleChanceNotice.color = Color.green;
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) { CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"change\" Mode=\"True\" />"); }
        }
        else
        {
            Changes.enabled = false;
            ToggleChanceNotice.color = Color.red;
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) { CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"change\" Mode=\"False\" />"); }
        }
    }

    /// <summary>
    /// Both always and normalonly count as on and switch to never. Turning alarms back on always
    /// selects always, so a previous normalonly mode is not restored.
    /// </summary>
    public void Alarms()
    {
        if ((Pointers.Alarms == PointerOverlayUI.AlarmMode.always) || (Pointers.Alarms == PointerOverlayUI.AlarmMode.normalonly))
        {
            Pointers.Alarms = PointerOverlayUI.AlarmMode.never;
            ToggleAlarms.color = Color.red;
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) { CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"alarm\" Mode=\"False\" />"); }
        }
        else
        {
            Pointers.Alarms = PointerOverlayUI.AlarmMode.always;
            ToggleAlarms.color = Color.green;
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) { CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"alarm\" Mode=\"True\" />"); }
        }
    }

    public void PictureInPicture()
    {
        if (Perspective.PIP.activeSelf == false)
        {
            Perspective.PIP.SetActive(true);
            TogglePictureInPicture.color = Color.green;
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) { CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"pip\" Mode=\"True\" />"); }
        }
        else
        {
            Perspective.PIP.SetActive(false);
            TogglePictureInPicture.color = Color.red;
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) { CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"pip\" Mode=\"False\" />"); }
        }
    }

    /// <summary>
    /// Forces the picture-in-picture view to t by first setting the opposite state and then
    /// toggling. For example, with t = true, PIP is deactivated, the toggle sees it inactive and
    /// activates it, turns the icon green and broadcasts Mode True.
    /// </summary>
    public void PictureInPicture(bool t)
    {
        Perspective.PIP.SetActive(!t);
        PictureInPicture();
    }

    public void BarChart()
    {
        if (DMB.BarchartMode == true)
        {
            DMB.BarchartMode = false;
            ToggleBarChart.color = Color.red;
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) { CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"chart\" Mode=\"False\" />"); }
        }
        else
        {
            DMB.BarchartMode = true;
            ToggleBarChart.color = Color.green;
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) { CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"chart\" Mode=\"True\" />"); }
        }
    }

    /// <summary>
    /// Same trick as PictureInPicture(bool): BarchartMode is preset to !t, so the toggle lands on t
    /// and updates the icon and the broadcast.
    /// </summary>
    public void BarChart(bool t)
    {
        DMB.BarchartMode = !t;
        BarChart();
    }

    public void Voxel()
    {
        if (DMB.Voxelise == true)
        {
            DMB.Voxelise = false;
            ToggleVoxel.color = Color.red;
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) { CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"voxel\" Mode=\"False\" />"); }
        }
        else
        {
            DMB.Voxelise = true;
            ToggleVoxel.color = Color.green;
            if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) { CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^<setoption Option=\"voxel\" Mode=\"True\" />"); }
        }
    }

    /// <summary>
    /// Sets an option to an explicit state instead of flipping it, updating both the setting and
    /// its icon colour. Unlike the click handlers, it never broadcasts and never reports a scenario
    /// action.
    /// </summary>
    public static void SetOption(string Option, bool Mode)
    {
        // Matching is case-insensitive. Names outside the listed cases fall through the switch and
        // change nothing.
        switch (Option.ToLower())
        {
            case "voxel":
                if (Mode == true)
                {
                    Instance.DMB.Voxelise = true;
                    Instance.ToggleVoxel.color = Color.green;
                }
                else
                {
                    Instance.DMB.Voxelise = false;
                    Instance.ToggleVoxel.color = Color.red;
                }
                break;
            case "pip":
                if (Mode == true)
                {
                    Instance.Perspective.PIP.SetActive(true);
                    Instance.TogglePictureInPicture.color = Color.green;
                }
                else
                {
                    Instance.Perspective.PIP.SetActive(false);
                    Instance.TogglePictureInPicture.color = Color.red;
                }
                break;
            // alert is accepted as another name for alarm.
            case "alert":
            case "alarm":
                if (Mode == true)
                {
                    // On maps to always and off to never, the same values the Alarms toggle uses.
                    Instance.Pointers.Alarms = PointerOverlayUI.AlarmMode.always;
                    Instance.ToggleAlarms.color = Color.green;
                }
                else
                {
                    Instance.Pointers.Alarms = PointerOverlayUI.AlarmMode.never;
                    Instance.ToggleAlarms.color = Color.red;
                }
                break;
            case "change":
                if (Mode == true)
                {
                    Instance.Changes.enabled = true;
                    Instance.ToggleChanceNotice.color = Color.green;
                }
                else
                {
                    Instance.Changes.enabled = false;
                    Instance.ToggleChanceNotice.color = Color.red;
                }
                break;

            case "chart":
                if (Mode == true)
                {
                    Instance.DMB.BarchartMode = true;
                    Instance.ToggleBarChart.color = Color.green;
                }
                else
                {
                    Instance.DMB.BarchartMode = false;
                    Instance.ToggleBarChart.color = Color.red;
                }
                break;


        }

    }



}
