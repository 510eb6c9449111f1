/*
 * Drives the on-screen caption, big-text and media panels while a script runs, and passes Next and
 * Cancel presses back to the running script. Show methods set an Animator bool at once and reset
 * their timer. Hide methods only record the current time, and Update clears the bool once more
 * than half a second has passed, then resets the timer to -1. NextPressed is a latch:
 * NextButtonPressed sets it and ReadyButton clears it, so a step that polls it must call
 * ReadyButton before it starts waiting. Cancel goes through a confirmation popup, and only a yes
 * answer runs CancelAction and stops ActiveScript.
 */
using UnityEngine;

public class ScriptSystemNewUI : MonoBehaviour 
{
    public UnityEngine.UI.Text Caption;
    public UnityEngine.UI.Text ViewCaption;

    public GameObject UI;
    public GameObject Cancel;
    public GameObject Next;
    public GameObject ViewNext;
    public GameObject ViewCancel;
    public UnityEngine.UI.Image FadeTo;

    public ScriptSystem2 RunningScript;

    /// <summary>
    /// A value of -1 means no hide is pending; any other value is the Time.time at which the hide
    /// was asked for.
    /// </summary>
    float BigTextTimer = -1;
    float LittleTextTimer = -1;
    float MediaTimer = -1;
    
    bool m_NextPressed;
    bool ForceActive = false;

    public UnityEngine.UI.Text BigCaption;

    public GameObject FillScreen;

    public delegate void HandleCancel();
    public HandleCancel CancelAction;
    public PopupConfirm POC;

    public GameObject ScriptImagePanel;

    public void ShowBigText(string Txt)
    {
        UI.GetComponent<Animator>().SetBool("BigText", true);

        BigCaption.text = Txt;
        // Resetting to -1 drops any pending hide, so a Show that follows a Hide within half a
        // second keeps the panel open.
        BigTextTimer = -1;
    }

    public void HideBigText()
    {
        // The hide is delayed, not done here: with a Hide at 10.0, Update does nothing at 10.4 and
        // clears the bool at the first frame after 10.5.
        BigTextTimer = Time.time;
    }

    public void ShowLittleText(string Txt)
    {
        UI.GetComponent<Animator>().SetBool("LittleText", true);

        Caption.text = Txt;
        LittleTextTimer = -1;
    }

    public void HideLittleText()
    {
        LittleTextTimer = Time.time;
    }

    public void CloseAll()
    {
        HideLittleText();
        HideBigText();
        HideMedia();
    }

    public bool NextPressed
    {
        get { return m_NextPressed; }
    }

    public void CancelButtonPressed()
    {
        if (Scenario.Instance != null)
        {
            if (Scenario.Instance.Audio.isPlaying)
            {
                Scenario.Instance.Audio.Stop();
            }
        }

        POC.PopupAt(0, 0, PopupConfirm.AppearOnSide.left, Cancel.gameObject, "Are you sure you wish to cancel?");

        // The handler is assigned after PopupAt, and HandlePopupClick acts only on a yes result.
        POC.ClickHandler = HandlePopupClick;
    }

    public void HandlePopupClick(PopupConfirm.Result Res)
    {
        if (Res == PopupConfirm.Result.yes)
        {
            if (CancelAction != null)
                CancelAction();
            // CancelAction runs before the script is stopped and ActiveScript is cleared.
            CancelActiveScript();
        }
    }

    void CancelActiveScript()
    {
        if (ActiveScript != null)
            ActiveScript.Stop();
        ActiveScript = null;
    }

    public void NextButtonPressed()
    {
        // The flag stays true until ReadyButton is next called, so every step that polls
        // NextPressed sees this press.
        m_NextPressed = true;
        ScriptSystem2.SkipAll();

        if (Scenario.Instance != null)
        {
            if (Scenario.Instance.Audio.isPlaying)
            {
                Scenario.Instance.Audio.Stop();
            }
        }
    }

    public void ReadyButton(bool state)
    {
        // Every call clears a pending press, whether the button is being shown or hidden.
        m_NextPressed = false;
        if (state == false)
        {
            Next.SetActive(false);
        }
        else
        {
            Next.SetActive(true);
        }
    }

    public void ShowMedia()
    {
       ScriptImagePanel.SetActive(true);
        ScriptImagePanel.GetComponent<Animator>().SetBool("Open", true);
        MediaTimer = -1;        
    }

    public void HideMedia()
    {
        MediaTimer = Time.time;       
    }    

    public ScriptSystem2 ActiveScript;

    void Update()
    {
        if (LittleTextTimer != -1 && Time.time-LittleTextTimer>0.5f)
        {
            UI.GetComponent<Animator>().SetBool("LittleText", false);
            LittleTextTimer = -1;
        }

        if (BigTextTimer != -1 && Time.time - BigTextTimer > 0.5f)
        {
            UI.GetComponent<Animator>().SetBool("BigText", false);
            BigTextTimer = -1;
        }

        if(MediaTimer!=-1 && Time.time-MediaTimer>0.5f)
        {
            // The media player under the panel is stopped before the panel's close animation
            // starts.
            ScriptImagePanel.GetComponentInChildren<UniversalMediaPlayer>().Stop();
            ScriptImagePanel.GetComponent<Animator>().SetBool("Open", false);
            MediaTimer = -1;
        }
    }
}
