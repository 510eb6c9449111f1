/*
 * Unity component holding a public PlaybackStarted flag, initially false; Start and Update run no
 * logic.
 */
using UnityEngine;

public class DateRangePlayback : MonoBehaviour 
{
    public bool PlaybackStarted = false;

    void Start()
    {
    }

    void Update()
    {

    }

}
