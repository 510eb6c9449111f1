/*
 * Forwards a button's solo and mute clicks for LevelName to the LevelUI in UI.
 */
using UnityEngine;

public class LevelUIButton : MonoBehaviour
{

    public string LevelName;

    public LevelUI UI;

    public void SoloLevel()
    {
        UI.SoloLevel(LevelName);
    }

    public void MuteLevel()
    {
        UI.MuteLevel(LevelName);
    }
	
}
