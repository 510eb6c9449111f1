// This script displays an image in the UIScript Image panel.
using UnityEngine;
using UnityEngine.UI;
using System;
using UMP;

public class scriptviewmedia : ScriptStep
    {
        public enum MediaType
        {
            Image, Movie, Null
        }
        private MediaType Type; // Type of media being viewed
        private ScriptSystem2.ScriptResource TextureResource; // Resource being downloaded.
		private bool Loaded;
        private UniversalMediaPlayer UMP; // Media player that plays back the media
        
        //Input Fields
        public string Media; // URL or path to media
        public string WaitForClick = "True"; // Flag determining whether the script waits for the Next button to be pressed
        public string LoopPlay = "True"; // Flag determining whether the media loops during playback or not.
        public string Caption = "Observe the image"; // Caption on the media screen

        // tracking variables
        private bool WaitNext = true; // true if we wait for the next button being pressed, false othewise
        private float RatioDelay = 3; // not used
        private float MaxWidth = 1000;
        private float MaxHeight = 500; // Max image size enforced. If image larger, it is scaled to fit.

        public void SetMediaType(string MediaFile)
        {
            // The extension is the text after the last dot, lowercased, so "Clip.MP4" is a Movie,
            // any other extension is an Image, and a name with no dot is Null.
            MediaFile = MediaFile.ToLower();
            string[] split = MediaFile.Split('.');
            if (split.Length > 1)
            {
                string extension = split[split.Length - 1];
                if (extension == "mp4" || extension == "avi" || extension == "mov") // video file
                    Type = MediaType.Movie;
                else
                    Type = MediaType.Image;
            }
            else
            {
                Type = MediaType.Null;
                Debug.LogError("Error: Invalid string entered for media file");
            }
        }
        // ----------------begin() gets called when the step is started ------------------------------------------
        public override void Begin()
        {
            Loaded = false;
            // Finishes before base.Begin() when no media is given. An empty string instead gets
            // type Null and ends in the error branch below.
            if (Media == null) // if no media file specified fail
            {
                Finished();
                return;
            }
            SetMediaType(Media);

            base.Begin();
            
            // ActiveScript is set whenever a UI exists, even if the media type is Null.
            if (Parent.UI != null)
                Parent.UI.ActiveScript = Parent;
            if (Parent.UI != null && Type != MediaType.Null) // if User Interface exists
            {
                Parent.UI.ShowMedia(); // show the image window
                State = StepStyle.blocking;
                Parent.UI.ViewCaption.text = Caption;
                WaitNext = ParseBool(WaitForClick); // Wait for next button unless specified otherwise

                if (WaitNext)
                    Parent.UI.ReadyButton(true);

                if (Type == MediaType.Image)
                    TextureResource = Parent.GetExternalResource(Media);
                else if (Type == MediaType.Movie)
                {
                    UMP = Parent.UI.ScriptImagePanel.GetComponentInChildren<UniversalMediaPlayer>();
                    if (UMP != null)
                    {
                        // Media is rewritten to include the script folder, e.g. Folder "C:/s" with
                        // "clip.mp4" or "/clip.mp4" both give "C:/s/clip.mp4".
                        if (Media[0] == '/')
                            Media = Parent.Folder + Media;
                        else
                            Media = Parent.Folder + "/" + Media;
                        UMP.Path = Media;
                        UMP.AutoPlay = true;
                        UMP.Loop = ParseBool(LoopPlay);
                        UMP.Play();
                        // Without waiting, a movie step finishes as soon as playback starts, and
                        // the player keeps running.
                        if (!WaitNext)
                            Finished();
                    }
                }
            }
            else
            {
                // Also reached when the media type is Null.
                Debug.LogError("Error: ScriptSystemNewUI not found");
                Finished();
            }
        }

        // ---------Update sets the image to the content of the texture and resizes it -------------------------------
        public override void OnUpdate()
        {
            // Check whether the image has finished downloading
            if (!Loaded && TextureResource != null && TextureResource.State == ScriptSystem2.ScriptResource.DownloadState.success) // If the texture aquired successfully...
            {
                // A new texture matching the downloaded size receives the image data.
                Texture2D NewTexture = new Texture2D(TextureResource.Content.texture.width, TextureResource.Content.texture.height);
                TextureResource.Content.LoadImageIntoTexture(NewTexture);
                RawImage R = Parent.UI.ScriptImagePanel.GetComponentInChildren<RawImage>();
                R.enabled = true;
                R.texture = NewTexture;
                RectTransform RT = R.gameObject.GetComponent<RectTransform>();
                Vector2 Size = new Vector2(NewTexture.width, NewTexture.height);
                // Only one axis is clamped, height first: 2000x1000 becomes 1000x500, 3000x400
                // becomes 1000x133, but 4000x1000 becomes 2000x500.
                if (Size.y > MaxHeight)
                {
                    float ratio = Size.x / Size.y;
                    if (Size.y > MaxHeight)
                        Size.y = MaxHeight;
                    Size.x = Size.y * ratio;
                }
                else if (Size.x > MaxWidth)
                {
                    float ratio = Size.y / Size.x;
                    if (Size.x > MaxWidth)
                        Size.x = MaxWidth;
                    Size.y = Size.x * ratio;
                }
                Debug.Log("Image Size resolved as: " + Size);
                RT.sizeDelta = Size;
                // Loaded is set after finishing so the texture is built and sized only once per
                // Begin.
                if (!WaitNext)
                    Finished(); // If the image is not supposed to be waited on for a next button click, simply finish early.
                Loaded = true;
            }
            // or check if the movie is ready to be rendered
            if (!Loaded && UMP != null && UMP.IsReady && Type == MediaType.Movie)
            {
                RawImage R = Parent.UI.ScriptImagePanel.GetComponentInChildren<RawImage>();
                UniversalMediaPlayer U = Parent.UI.ScriptImagePanel.GetComponentInChildren<UniversalMediaPlayer>();
                R.enabled = true;
                Vector2 Size = U.VideoSize;
                // Same one-axis clamp as for images, applied to the video size.
                if (Size.y > MaxHeight)
                {
                    float ratio = Size.x / Size.y;
                    if (Size.y > MaxHeight)
                        Size.y = MaxHeight;
                    Size.x = Size.y * ratio;
                }
                else if (Size.x > MaxWidth)
                {
                    float ratio = Size.y / Size.x;
                    if (Size.x > MaxWidth)
                        Size.x = MaxWidth;
                    Size.y = Size.x * ratio;
                }
                RectTransform RT = R.GetComponent<RectTransform>();
                RT.sizeDelta = Size;
                Loaded = true;
            }
            // Check for the next button
            if (WaitNext && Parent.UI.NextPressed) // If wait for next is set and next was pressed, continue.
            {
                Debug.Log("ViewImage Next Pressed");
                RawImage R = Parent.UI.ScriptImagePanel.GetComponentInChildren<RawImage>();
                R.enabled = true;
                // Resetting Loaded lets a later Begin size new media again.
                Loaded = false;
                Parent.UI.ReadyButton(false);
                Parent.UI.HideMedia(); // hide the image panel
                
                // The action is only reported when a Scenario instance exists.
                if (Scenario.Instance != null)
                    Scenario.ActionComplete("NextPressed");
                Finished();

            }
            base.OnUpdate();
        }
    }
