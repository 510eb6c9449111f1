/*
 * Loads a per-language translation text file and turns it into named items, each with a title, a
 * description and an audio clip download. Start picks the language from the current culture and
 * runs a coroutine that fetches base/code/translation.txt; if that fails, it retries once with the
 * default code. Parsing each entry starts its own audio coroutine, which tries ogg, then mp3, then
 * wav in the same language folder. Callers poll a ClipLoad's State instead of waiting on it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
public class Translation : MonoBehaviour
{
    public class TranslatedItem
    {
        public Translation Parent;
        public string Name;
        public string Title;
        public string Description;

        /// <summary>
        /// Each call makes a new ClipLoad and starts a new download. The object comes back before
        /// loading ends, with State still downloading, because that is the enum's first value.
        /// </summary>
        public ClipLoad GetAudioClip()
        {
            ClipLoad CL = new ClipLoad();
            CL.Name = Name;
            Parent.FetchAudioClip(CL);
            return CL;
        }
    }

    /// <summary>
    /// Shared between the caller and DownloadAudio. The coroutine fills in Clip and State later.
    /// </summary>
    public class ClipLoad
    {
        public enum ClipState {downloading, failed, complete };

        public ClipState State;
        public AudioClip Clip;
        public string Name;
    }


    public bool LoadingComplete = false;
    public string CountryCode = "en";
    public string DefaultCountryCode = "en";
    public string URLBase = string.Empty;
    [HideInInspector]
    public Dictionary<string, TranslatedItem> Translations = new Dictionary<string, TranslatedItem>();
    List<ClipLoad> AwaitingAudio = new List<ClipLoad>();

    IEnumerator DownloadAudio(ClipLoad CL)
    {
        if (URLBase == string.Empty) URLBase = "file:///" + Application.streamingAssetsPath + "/ARDI";
        if (URLBase[URLBase.Length - 1] == '/') URLBase = URLBase.Substring(0, URLBase.Length - 1);
        string FileLocation = URLBase + "/" + CountryCode + "/" + CL.Name + ".ogg";
        
        WWW Request = new WWW(FileLocation);
        yield return Request;

        if (string.IsNullOrEmpty(Request.error))
        {
            CL.State = ClipLoad.ClipState.complete;
            CL.Clip = Request.GetAudioClip();
            CL.Clip.name = CL.Name + ".ogg";
        }
        else
        {
            //Try MP3
            FileLocation = URLBase + "/" + CountryCode + "/" + CL.Name + ".mp3";

            // Reached only when the ogg request reported an error.
            Request = new WWW(FileLocation);
            yield return Request;

            if (string.IsNullOrEmpty(Request.error))
            {
                CL.State = ClipLoad.ClipState.complete;
                CL.Clip = Request.GetAudioClip();
                CL.Clip.name = CL.Name + ".mp3";
            }
            else
            {
                //Ok try WAV
                FileLocation = URLBase + "/" + CountryCode + "/" + CL.Name + ".wav";

                // This is the last format tried. If it also fails, State becomes failed and Clip
                // stays null.
                Request = new WWW(FileLocation);
                yield return Request;

                if (string.IsNullOrEmpty(Request.error))
                {
                    CL.Clip = Request.GetAudioClip();
                    CL.State = ClipLoad.ClipState.complete;
                    CL.Clip.name = CL.Name + ".wav";
                }
                else
                {
                    //Ok, we failed, give up.
                    CL.State = ClipLoad.ClipState.failed;
                }
            }
        }
    }

    /// <summary>
    /// Always returns true. The coroutine runs over later frames, so CL is not filled in yet.
    /// </summary>
    public bool FetchAudioClip(ClipLoad CL)
    {
        AwaitingAudio.Add(CL);
        StartCoroutine(DownloadAudio(CL));

        return true;
    }

	public void Start ()
    {
        // Replaces any inspector value with the culture's two-letter code, for example "de".
        CountryCode = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        LoadTranslation();
    }

    public void LoadTranslation()
    {
        StartCoroutine(LoadTranslationCoRoutine());
    }

    public IEnumerator LoadTranslationCoRoutine()
    {
        if (URLBase == string.Empty) URLBase = "file:///" + Application.streamingAssetsPath + "/ARDI";
        if (URLBase[URLBase.Length - 1] == '/') {
            URLBase = URLBase.Substring(0, URLBase.Length - 1);
            Debug.Log("Loading: " + URLBase);
        }
        
        string FileLocation = URLBase + "/" + CountryCode + "/translation.txt";

        WWW Request = new WWW(FileLocation);
        yield return Request;

        if (string.IsNullOrEmpty(Request.error))
        {
            LoadText(Request.text);
        }
        else
        {
            Debug.Log("Error loading file or couldnt find file: " + FileLocation + " Error: " + Request.error);
            // The change stays, so audio requested later also comes from the default language
            // folder.
            CountryCode = DefaultCountryCode;
            FileLocation = URLBase + "/" + CountryCode + "/translation.txt";

            Request = new WWW(FileLocation);
            yield return Request;

            if (string.IsNullOrEmpty(Request.error))
            {
                LoadText(Request.text);
            }
            else
            {
                Debug.Log("Error loading file or couldnt find file: " + FileLocation + " Error: " + Request.error);
            }
        }
    }

    /// <summary>
    /// Returns null for an unknown key instead of throwing.
    /// </summary>
    public TranslatedItem Get(string S)
    {
        if (Translations.ContainsKey(S))
        {
            return Translations[S];
        } else {
            return null;
        }
    }

    public void LoadText(string text)
    {
        // Each entry takes three lines: ":key", then the title, then the description. For example,
        // ":door", "Door", "Opens" gives Name "door". Empty lines and lines that do not start with
        // ':' are skipped.
        string[] Lines = text.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);

        for (int i = 0; i < Lines.Length; i++)
        {
            if (i < Lines.Length && Lines[i].Length > 0)
            {
                if (Lines[i][0] == ':')
                {
                    TranslatedItem I = new TranslatedItem();
                    I.Parent = this;
                    string Key = Lines[i].Substring(1);
                    I.Name = Key;
                    // Starts this key's audio download as soon as its header line is parsed.
                    I.GetAudioClip();
                    i++;
                    I.Title = Lines[i];
                    i++;
                    I.Description = Lines[i];
                    i++;

                    // A repeated key makes Dictionary.Add throw, which ends the parse before
                    // LoadingComplete is set.
                    Translations.Add(I.Name, I);
                }
            }
        }

        // Marks only that the text is parsed; audio coroutines may still be running.
        LoadingComplete = true;
    }
}
