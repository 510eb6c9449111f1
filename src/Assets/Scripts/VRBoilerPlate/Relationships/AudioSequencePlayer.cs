using UnityEngine;

// Plays Clips one after the other (e.g. spoken "this item / is a / pump" pieces from RelationshipInfo).
// A new PlaySequence stops the one playing.
public class AudioSequencePlayer : MonoBehaviour
{
    public AudioClip[] Clips;

    private AudioSource Source;
    private int Next = -1;

    public void PlaySequence()
    {
        if (Source == null)
        {
            Source = GetComponent<AudioSource>();
            if (Source == null) Source = gameObject.AddComponent<AudioSource>();
        }
        Source.Stop();
        Next = 0;
        PlayNext();
    }

    void PlayNext()
    {
        while (Clips != null && Next >= 0 && Next < Clips.Length)
        {
            AudioClip C = Clips[Next++];
            if (C == null) continue;
            Source.clip = C;
            Source.Play();
            return;
        }
        Next = -1;
    }

    void Update()
    {
        if (Next >= 0 && Source != null && !Source.isPlaying)
            PlayNext();
    }
}
