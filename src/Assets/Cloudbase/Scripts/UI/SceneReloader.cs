/*
 * Reloads the active scene when the local clock reaches a saved hour and minute. Start restores
 * the PlayerPrefs setting through SetReloadInterval, and Update checks the clock once a countdown
 * runs out.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class SceneReloader : MonoBehaviour
{
    public int ReloadHrs;
    public int ReloadMins;
    public bool Never = true;
    private float Delay = 3600;
    public float ResetBufferMax = 3600;

    void Start ()
    {
        string StoredReload = PlayerPrefs.GetString("IntervalMode", "never");
        SetReloadInterval(StoredReload);
        // This must come after SetReloadInterval, which sets Delay to zero. A freshly reloaded
        // scene then waits ResetBufferMax seconds, so it does not reload again within the same
        // matching minute.
        Delay = ResetBufferMax;
    }

    void Update()
    {
        if (Delay > 0)
        {
            Delay -= Time.deltaTime;
            return;
        }

        if (Never)
            return;

        System.DateTime DT = System.DateTime.Now;

        if (DT.Hour == ReloadHrs && DT.Minute == ReloadMins)
            SceneManager.LoadScene(SceneManager.GetActiveScene().name, LoadSceneMode.Single);
    }

    public void SetReloadInterval(string ReloadMode)
    {
        Delay = 0;
        if (ReloadMode.ToLower() == "never")
        {
            Never = true;
            PlayerPrefs.SetString("IntervalMode", ReloadMode);
            return;
        }

        Never = false;

        // Expects "HH:MM", so "03:30" gives 3 and 30. Input with no colon or with non-numeric
        // parts throws before anything is saved.
        string[] Data = ReloadMode.Split(':');
        ReloadHrs = int.Parse(Data[0]);
        ReloadMins = int.Parse(Data[1]);
        PlayerPrefs.SetString("IntervalMode", ReloadMode);

    }

    public string GetReloadInterval()
    {
        return ReloadHrs.ToString("00") + ":" + ReloadMins.ToString("00");
    }
}
