/*
 * Loads a 3D model file, and optionally a texture, named by the script and places the model in the
 * scene. Begin only requests the resources through Parent.GetExternalResource. OnUpdate checks
 * their download states on each call. Once the model and any texture have succeeded, it builds the
 * GameObject from FBX bytes or OBJ text, gives it a material, colour, parent, position and name,
 * and calls Finished. If either download fails, an alarm is raised and the step also ends.
 */
using UnityEngine;
using System.IO;
using System;

public class scriptaddmesh : ScriptStep {

    public string File;
    public string Name;
    public string Texture;
    public string Color;
    public string Position = "0,0,0";
    public string AttachTo;
    public string Transparent = "false";
    ScriptSystem2.ScriptResource SR;
    ScriptSystem2.ScriptResource TextureResource;
    GameObject theObject;

    public scriptaddmesh()
	{}
	
	public override void Begin() {

        // Without File nothing is requested and the step finishes at once.
        if (File != null)
        {
            SR = Parent.GetExternalResource(File);
            if (Texture != null)
            {
                TextureResource = Parent.GetExternalResource(Texture);
            }
        }
        else
        {
            Debug.Log("Error no file argument in script");
            Finished();
        }
	}

    public override void Cleanup()
    {
        base.Cleanup();

    }

    public override void OnUpdate()
    {
        // Nothing is built until the model download succeeds. A named texture must also have
        // succeeded; otherwise a later call checks again.
        if (SR.State == ScriptSystem2.ScriptResource.DownloadState.success)
        {
            if (Texture == null || TextureResource.State == ScriptSystem2.ScriptResource.DownloadState.success)
            {
                // The file type is the text after the last dot, lowercased, so "a/b.FBX" gives
                // "fbx". Only fbx and obj are handled; any other extension leaves theObject null
                // and reaches the error branch below.
                string[] filetypeEx = File.ToLower().Split('.');

                string fileType = filetypeEx[filetypeEx.Length - 1];

                switch (fileType)
                {
                    case "fbx":

                        try
                        {
                            // FBX is read from the raw bytes, while OBJ below is parsed from the
                            // text. A loader exception is logged and raised as an alarm, and
                            // execution then falls through to the null check.
                            MemoryStream FBXStream = new MemoryStream(SR.Content.bytes);
                            theObject = FBXCreator.CreateFromBinary(FBXStream, false);
                        }
                        catch (Exception E)
                        {
                            Debug.LogError("Unable to load 3D model due to exception - " + E.Message + " / " + E.StackTrace);
                            AlarmManager.AddError("Unable to load 3D model due to exception - "+E.Message, UnityEngine.Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                        }
                        break;
                    case "obj":

                        try
                        {
                            theObject = OBJCreator.CreateFromText(SR.Content.text, "AssetInfo", false);
                        }
                        catch (Exception E)
                        {
                            Debug.LogError("Unable to load 3D model due to exception - " + E.Message + " / " + E.StackTrace);
                            AlarmManager.AddError("Unable to load 3D model due to exception - " + E.Message, UnityEngine.Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);

                        }
                        break;
                }
                
                if (theObject == null)
                {
                    Debug.Log("Error: Unable to create mesh from " + File);
                    Finished();
                    return;
                }

                if (theObject.GetComponent<MeshRenderer>() == null)
                {
                    theObject.AddComponent<MeshRenderer>();
                }

                // Transparent, read through BoolActive, swaps the Standard shader for
                // Particles/Alpha Blended.
                string shaderName = "Standard";
                if (BoolActive(Transparent))
                {
                    shaderName = "Particles/Alpha Blended";
                }

                Material theMaterial = new Material(Shader.Find(shaderName));

                if (Texture != null)
                {
                    // The downloaded image is copied into a new Texture2D of the same width and
                    // height, which then becomes _MainTex.
                    Texture2D tex2 = new Texture2D(TextureResource.Content.texture.width, TextureResource.Content.texture.height);
                    TextureResource.Content.LoadImageIntoTexture(tex2);

                    theMaterial.SetTexture("_MainTex",tex2);
                }

                float r, g, b, a;
                // Colour starts as opaque white. With three or more comma-separated components,
                // the first three replace r, g and b, and a fourth replaces alpha. For example,
                // "0.2,0.4,0.6" gives (0.2, 0.4, 0.6, 1), while "0.2,0.4" leaves white.
                if (Color != null)
                {
                    //If value for alpha is omitted, the default is chosen (100% opaque)
                    r = 1F;
                    a = 1F;
                    b = 1F;
                    g = 1F;

                    string[] colorComponents = Color.Split(',');

                    if (colorComponents.Length > 2)
                    {
                        r = float.Parse(colorComponents[0]);
                        g = float.Parse(colorComponents[1]);
                        b = float.Parse(colorComponents[2]);
                        if (colorComponents.Length > 3)
                        {
                            a = float.Parse(colorComponents[3]);
                        }
                        else { a = 1F; }
                    }

                    theMaterial.SetColor("_Color", new Color(r, g, b, a));
                   
                }


                theObject.GetComponent<MeshRenderer>().material = theMaterial;

                // ScriptedObject has no members; it only tags the created GameObject.
                theObject.AddComponent<ScriptedObject>();

                Vector3 vPosition = Vector3.zero;
                // With AttachTo, the model is moved onto that asset and parented to it, and
                // Position becomes a local offset. If that asset is missing, an alarm is raised
                // and the model keeps its created position. Without AttachTo, Position (default
                // "0,0,0") is a world position. Position needs at least three comma-separated
                // numbers.
                if (AttachTo != null)
                {
                    GameObject attachToObject = VEAssetHierarchy.Find(AttachTo, null);
                    if (attachToObject == null)
                    {
                        AlarmManager.AddError("10Unable to locate asset: " + AttachTo, UnityEngine.Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                    }
                    else
                    {
                        theObject.transform.position = attachToObject.transform.position;
                        theObject.transform.parent = attachToObject.transform;
                        
                        if (Position != null)
                        {
                            string[] pos = Position.Split(',');

                            theObject.transform.localPosition = new Vector3(float.Parse(pos[0]), float.Parse(pos[1]), float.Parse(pos[2]));
                        }
                    }
                }
                else if (Position != null)
                {
                    string[] pos = Position.Split(',');
                    vPosition = new Vector3(float.Parse(pos[0]), float.Parse(pos[1]), float.Parse(pos[2]));
                    theObject.transform.position = vPosition;
                }

                MeshRenderer newRenderer = theObject.AddComponent<MeshRenderer>();
                MeshFilter newFilter = theObject.AddComponent<MeshFilter>();

                if (Name != null)
                {
                    theObject.name = Name;
                }
                // When the Trix character exists, it turns to point and aim its laser at the new
                // model.
                if (TrixBehaviour.Instance != null)
                {
                    TrixBehaviour.Instance.ArmsAway();
                    TrixBehaviour.Instance.PointRightAngled(theObject, 30f, 50f);
                    TrixBehaviour.Instance.PointLaserAt(theObject);
                    TrixBehaviour.Instance.LookAtCam();
                }

                Finished();
            }

        }

        // This check also runs after the success branch, so a failed model or texture download
        // ends the step with an alarm.
        if (SR.State == ScriptSystem2.ScriptResource.DownloadState.failed ||
            (Texture != null && TextureResource.State == ScriptSystem2.ScriptResource.DownloadState.failed))
        {
            Debug.Log("Error: Problems loading mesh or texture " + File + " "+Texture);
            AlarmManager.AddError("Error: Problems loading mesh or texture " + File + " " + Texture, UnityEngine.Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);

            Finished();
        }

    }

}
