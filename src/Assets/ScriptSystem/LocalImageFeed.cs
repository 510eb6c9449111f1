/*
 * Plays the .jpg files of a folder as a slideshow, reading one file's raw bytes at a time and
 * passing them to each registered LocalFeedWrapper. Start fills the sorted file list, Register and
 * Unregister manage the receivers, and Update advances the frame.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class LocalImageFeed : MonoBehaviour
{
    private List<string> FileList = new List<string>();
    public string Folder = string.Empty;
    public int FPS = 2;
    public static LocalImageFeed instance;

    private List<LocalFeedWrapper> Feeders = new List<LocalFeedWrapper>();
    private int FileIndex;
    private float LastUpdate;

    public LocalImageFeed()
    {
        Debug.Log("CREATED LOCAL IMAGE FEED");
    }

    // Use this for initialization
    void Start()
    {
        instance = this;
        // We need to get the list of jpg files in the designated folder
        string[] jpgFiles = Directory.GetFiles(Folder, "*.jpg");
        foreach (string file in jpgFiles)
        {
            FileList.Add(file);
        }
        // Sorting sets playback order by path name.
        FileList.Sort();
    }

    public void Register(LocalFeedWrapper LFW)
    {
        Feeders.Add(LFW);
    }

    public void Unregister(LocalFeedWrapper LFW)
    {
        Feeders.Remove(LFW);
    }

    // Update is called once per frame
    void Update()
    {
        // A new file is read only while a receiver is registered; with FPS 2 that is every 0.5
        // seconds.
        if ((Feeders.Count > 0) && (Time.time - LastUpdate > (1.0f / FPS)))
        {
            // The index advances before reading, so with several files the first frame sent is the
            // second sorted file.
            FileIndex++;

            if (FileIndex >= FileList.Count)
                FileIndex = 0;

            byte[] newTexture = File.ReadAllBytes(FileList[FileIndex]);

            foreach (LocalFeedWrapper fd in Feeders)
            {
                fd.Update(newTexture);
            }

            LastUpdate = Time.time;
        }
    }
}
