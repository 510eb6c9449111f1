/*
 * Fills a dropdown with times of day stepping by MinuteIntervals, from 00:00 up to the last step
 * before 24:00.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SceneReloadOptions : MonoBehaviour
{
    public Dropdown ReloadOptions;
    public int MinuteIntervals = 30;
	// Use this for initialization
	void Start ()
	{
	    // Without an assigned dropdown, nothing is built.
	    if (ReloadOptions != null)
	    {
	        int Minutes = 0;
	        int Hours = 0;

	        List<Dropdown.OptionData> DropData = new List<Dropdown.OptionData>();

	        while (Hours < 24)

	        {
	            Dropdown.OptionData Data = new Dropdown.OptionData();
	            Data.text = Hours.ToString("00") + ":" + Minutes.ToString("00");
                DropData.Add(Data);

	            
                // A step of 30 gives 00:00, 00:30 … 23:30, which is 48 entries. Minutes resets to
                // 0 instead of carrying over, so a step of 45 gives 00:00, 00:45, 01:00.
                Minutes += MinuteIntervals;
	            if (Minutes >= 60)
	            {
	                Minutes = 0;
	                Hours++;
	            }
            }
            // AddOptions appends to any options the dropdown already has.
            ReloadOptions.AddOptions(DropData);
	    }
	}
}
