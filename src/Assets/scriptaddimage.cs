/*
 * Creates a named dynamic panel with a child UI Image, then fills that image from an externally
 * loaded picture once it is available. Begin requests the resource and builds the panel and image
 * object; OnUpdate polls the resource each frame and, once the download reports success, builds a
 * sprite, sizes the panel either to the screen or to Width and Height, and finishes the step. The
 * panel and image objects are shared between the two methods, so Begin must run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class scriptaddimage : ScriptStep
{
    public string Name;
    public string Image = string.Empty;

    /// <summary>
    /// Flags are kept as strings and read through BoolActive.
    /// </summary>
    public string CanBeMoved = "true";
    public string CanBeClosed = "true";
    public string Width = "300";
    public string Height = "300";
    public string Fullscreen = "False";

    ScriptSystem2.ScriptResource TextureResource;

    GameObject Panel;
    GameObject ImageObject;

    public override void Begin()
    {
        base.Begin();

        // Only a null Image skips the request; the default empty string still reaches
        // GetExternalResource.
        if (Image != null)
        {
            TextureResource = Parent.GetExternalResource(Image);
        }
        
        Panel = DynamicPanelHandler.CreatePanel(Name);

        ImageObject = new GameObject();
        ImageObject.transform.position = Panel.transform.position;
        ImageObject.transform.rotation = Panel.transform.rotation;
        // Position and rotation are copied before parenting so the image starts at the panel's
        // world pose.
        ImageObject.transform.SetParent(Panel.transform);
        ImageObject.AddComponent<Image>();
        ImageObject.name = Name + " - Image";

        if (!BoolActive(CanBeClosed))
        {
            DynamicPanel DP = Panel.GetComponent<DynamicPanel>();
            DP.CloseButton.SetActive(false);
        }

        if (!BoolActive(CanBeMoved))
        {
            DynamicPanel DP = Panel.GetComponent<DynamicPanel>();
            DP.CanBeMoved = false;
        }        
    }
    public override void OnUpdate()
    {
        base.OnUpdate();
        // Any state other than success leaves the step running, so it waits for as many frames as
        // the download takes.
        if (TextureResource.State == ScriptSystem2.ScriptResource.DownloadState.success && Image != null)
        {
            Texture2D CurrentTex = new Texture2D(TextureResource.Content.texture.width, TextureResource.Content.texture.height);
            TextureResource.Content.LoadImageIntoTexture(CurrentTex);
            // The rectangle starts at the origin and spans the whole texture, so the sprite uses
            // every pixel; Vector2.zero puts the pivot at the bottom-left corner.
            Rect Rectangle = new Rect();

            Rectangle.width = TextureResource.Content.texture.width;
            Rectangle.height = TextureResource.Content.texture.height;

            Sprite sp = Sprite.Create(CurrentTex, Rectangle, Vector2.zero);

            Image panelTexture = ImageObject.GetComponent<Image>();
            panelTexture.sprite = sp;
            
            RectTransform ImageRect = ImageObject.GetComponent<RectTransform>();
            RectTransform PanelRect = Panel.GetComponent<RectTransform>();   
            Vector2 size = new Vector2();

            float ImageWidth;
            float ImageHeight;

            // Fullscreen stretches the panel's anchors over its whole parent and centres it;
            // otherwise Width and Height are parsed, so the defaults give a 300 by 300 panel and
            // non-numeric text makes float.Parse throw.
            if (BoolActive(Fullscreen))
            {
                ImageWidth = Screen.width;
                ImageHeight = Screen.height;

                PanelRect.anchorMin = Vector2.zero;
                PanelRect.anchorMax = Vector2.one;
                PanelRect.pivot = new Vector2(0.5f, 0.5f);
                PanelRect.anchoredPosition3D = Vector3.zero;
                
            }
            else
            {

                ImageWidth = float.Parse(Width);
                ImageHeight = float.Parse(Height);
            }

            size.x = ImageWidth;
            size.y = ImageHeight;

            PanelRect.sizeDelta = size;
            // Panel and image get the same size so the picture fills the panel exactly.
            ImageRect.sizeDelta = size;
            ImageRect.localScale = Vector3.one;


            // With raycastTarget off, pointer events pass through the picture to whatever lies
            // beneath it.
            panelTexture.raycastTarget = false;

            Finished();
        }
    }
}
