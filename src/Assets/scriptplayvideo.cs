/*
 * Script step for video playback that finishes as soon as no movie texture is playing. Skip stops
 * a movie that is still playing and clears the reference.
 */
using UnityEngine;


public class playvideo : ScriptStep
{

    public string FileName;
    bool MovieTexturePlaying = false;
    private ScriptSystemNewUI SSUI;
    MovieTexture CurrentMovie = null;


    public override void Begin()
    {
        SSUI = Camera.main.GetComponent<ScriptSystemNewUI>();
        string movieFile = FileName;
        base.Begin();

    }

    public override void Skip()
    {
        if (CurrentMovie != null)
        {
            if (CurrentMovie.isPlaying)
            {
                CurrentMovie.Stop();
                CurrentMovie = null;
                MovieTexturePlaying = false;
            }
        }
        base.Skip();
    }

    public override void OnUpdate()
    {

        // A null movie counts as complete, so the step ends on its first update when no movie is
        // set.
        if (CurrentMovie == null || CurrentMovie.isPlaying == false)
        {
            Debug.Log("Movie Complete!");
            Finished();
        }

    }

    public override void Cleanup()
    {

    }
}
