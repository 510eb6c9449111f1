/*
 * Plays an audio clip loaded from Resources through an AudioSource added to the main camera, and
 * finishes when playback stops. Created records that this step added the source, so Skip, OnUpdate
 * and Cleanup destroy only a source it created.
 */
using UnityEngine;

public class playaudio : ScriptStep
{
    public string FileName;

    AudioSource Src;

    bool Created;

    public override void Begin()
    {
        if (Src == null && Src == null)
        {
            Src = Camera.main.gameObject.AddComponent<AudioSource>();
            Src.loop = false;
            Src.bypassEffects = true;
            Created = true;
        }

        try
        {
            string s = FileName;
            // A leading slash loads from the Resources root with the slash removed; otherwise the
            // script's folder is prefixed, so folder "intro" and file "voice" give "intro/voice".
            // An empty name throws here and the catch finishes the step.
            if (s[0] != '/')
            {
                if (Parent.Folder != string.Empty)
                {
                    s = Parent.Folder + "/" + s;
                }
            }
            else
            {
                s = s.Substring(1);
            }

            Src.clip = Resources.Load(s, typeof(AudioClip)) as AudioClip;
            if (Src.clip == null)
            {
                Debug.LogError("Unable To Play " + s);
            }
            Src.Play();
        }
        catch
        {
            Finished();
        }
        base.Begin();
    }
    public override void Skip()
    {
        Src.Stop();
        if (Created)
            GameObject.Destroy(Src);
        Created = false;
        base.Skip();
    }
    public override void OnUpdate()
    {
        // Playback stopping for any reason, including a clip that failed to load, ends the step.
        if (Src.isPlaying == false)
        {
            if (Created)
                GameObject.Destroy(Src);
            Created = false;
            Finished();
        }
    }
    public override void Cleanup()
    {
        if (Created)
            GameObject.Destroy(Src);
        Created = false;
    }
}
