/*
 * Describes an object aloud by queuing audio clips loaded from Resources under AudioPath: a clip
 * for its name, then a clip per matching tag wrapped in that tag description's leading and
 * trailing clips, all played by an AudioSequencePlayer on the main camera.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class RelationshipDetail
{
    public string Name;
    public string Forward;
    public string Reverse;
}

[System.Serializable]
public class TagDescription
{
    public string Name;
    public AudioClip Leading;
    public AudioClip Trailing;
    public int Priority;
    public string[] Tags;
}

public class RelationshipInfo : MonoBehaviour
{
    public RelationshipDetail[] Details;
    public TagDescription[] TagDescriptions;
    public GameObject ObjectToDescribe;

    public string AudioPath;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.U))
        {
            Describe(ObjectToDescribe);
        }
    }

    public void Describe(GameObject G)
    {
        List<AudioClip> Sequence = new List<AudioClip>();

        AudioClip ObjectName = null;
        Identity I = G.GetComponent<Identity>();
            
        // The Identity name is tried first; failing that, the object's own name, then a clip named
        // This Item.
        ObjectName = GetAudioClip(I.Name);
        if (ObjectName == null) ObjectName = GetAudioClip(G.name, "This Item");
        if (ObjectName != null) Sequence.Add(ObjectName);

        Tagged T = G.GetComponent<Tagged>();
        if (T != null)
        {
            // Output order follows TagDescriptions and their Tags arrays, not the object's tag
            // order: with keys {a, b} and object tags {b, a}, a is spoken before b. A tag listed
            // twice on the object is spoken twice.
            foreach(TagDescription Desc in TagDescriptions)
            {
                foreach(string TagKey in Desc.Tags)
                {
                    foreach(string T2 in T.Tags)
                    {
                        if (TagKey == T2)
                        {
                            AudioClip TagType = GetAudioClip(TagKey);
                            if (TagType != null)
                            {
                                if (Desc.Leading != null) Sequence.Add(Desc.Leading);
                                Sequence.Add(TagType);
                                if (Desc.Trailing != null) Sequence.Add(Desc.Trailing);
                            }
                        }
                    }
                    
                }
            }
        }

        // The player is created on the main camera on first use; each call replaces its clip list
        // before playing.
        AudioSequencePlayer ASP = Camera.main.GetComponent<AudioSequencePlayer>();
        if (ASP == null) ASP = Camera.main.gameObject.AddComponent<AudioSequencePlayer>();

        ASP.Clips = Sequence.ToArray();
        ASP.PlaySequence();
    }

    private AudioClip GetAudioClip(string Preferred, string Fallback = "")
    {
        AudioClip AC = null;
        try
        {
            AC = (AudioClip)Resources.Load(AudioPath + "/" + Preferred, typeof(AudioClip));
        }
        catch { }

        // Load failures are swallowed; a second load with Fallback is tried unless the first
        // succeeded or Fallback is null.
        if (Fallback == null || AC != null) return AC;

        try
        {
            AC = (AudioClip)Resources.Load(AudioPath + "/" + Fallback, typeof(AudioClip));
        }
        catch { return null; }

        return AC;
    }
}
