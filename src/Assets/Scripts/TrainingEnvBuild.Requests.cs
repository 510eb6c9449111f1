/*
 * Fetches environment layers, models, details, gradients and configuration from ServerName over
 * HTTP with WWW coroutines, and turns the replies into Unity objects. Map and photo layers become
 * flat planes registered with LevelUI and grouped by image URL in PhotoMapTextures. When the count
 * of built layers reaches EnvironmentsToLoad, LoadMapTexture downloads each image once and puts it
 * on every plane that shares it. Object models go through GetObjectModel, which either handles
 * model-less objects at once, clones an entry in CachedModels, or starts RequestObjectModel. That
 * coroutine loads text, binary or bundle content, sizes it against a unit box, caches it and
 * clones it for other waiting objects with the same ModelID. The shared Loading flag is raised
 * while model work is under way, and every finished object is added to Created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using UnityEngine.Networking;

public partial class TrainingEnvBuild : MonoBehaviour
{
    /// <summary>
    /// Builds a plane for raster map layer lyr of environment env at height Z, sized to
    /// EnvBoundSize times Scaling. Unity's built-in plane is 10 by 10 units, which is why each size
    /// is divided by 10 for the scale.
    /// </summary>
    GameObject PrepareMap(int env, int lyr, float Z, string Name, float Scaling = 1.0f)
    {
        GameObject LayerGO = GameObject.CreatePrimitive(PrimitiveType.Plane);
        // The collider is switched off, so the flat layer takes no part in collisions or raycasts.
        LayerGO.GetComponent<Collider>().enabled = false;

        Vector3 Bounds = new Vector3(EnvBoundSize.x, EnvBoundSize.y, EnvBoundSize.z);

        // A zero Y bound would give a zero Y scale, so 1 is used in its place.
        if (Bounds.y == 0) Bounds.y = 1;

        // With YAxis "down", the Z extent is negated so the plane lies on the negative Z side. For
        // example, bounds (100, 0, 40) become (100, 1, -40), which gives position (50, Z, -20) and
        // scale (10, 0.1, 4); Mathf.Abs keeps the scale positive.
        if (YAxis == "down")
            Bounds.z = -Bounds.z;

        Bounds =  Bounds * Scaling;

        // The plane's pivot is at its centre, so moving it by half the bounds puts one corner at
        // the origin.
        LayerGO.transform.position = new Vector3(Bounds.x / 2, Z, Bounds.z / 2);
        LayerGO.transform.localScale = new Vector3(Bounds.x / 10, Bounds.y / 10, Mathf.Abs(Bounds.z) / 10);
        // A half turn about Y maps local +X to world -X and local +Z to world -Z, which flips the
        // texture on both axes.
        LayerGO.transform.localRotation = Quaternion.Euler(0, 180, 0);
        LayerGO.name = Name;
        LayerGO.layer = UnfadedLayer;
        Debug.Log("Layer " + lyr + " is a MAP rather than a 3D model");
        LayerGO.tag = "Environment";
        // FinishedLoadingEnvironmentPart compares this list's count with EnvironmentsToLoad, so
        // the plane has to be added before that call.
        EnvironmentObjects.Add(LayerGO);

        LevelUI LUI = LevelControl.GetComponent<LevelUI>();

        LUI.AddLevel(LayerGO, LayerGO.name, LevelUI.LevelDetail.LayerType.image);

        Material[] Mlist = new Material[1];

        Mlist[0] = RasterMapMaterial;

        MeshRenderer MR = LayerGO.GetComponent<MeshRenderer>();
        MR.materials = Mlist;

        Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);

        if (PhotoMapTextures == null)
            PhotoMapTextures = new Dictionary<string, List<GameObject>>();

        // The image URL is the dictionary key, so planes for the same env and lyr share one
        // download and one texture.
        string iurl = "http://" + ServerName + "/media/layouts/" + env + "/" + lyr + ".png";

        if (PhotoMapTextures.ContainsKey(iurl))
            PhotoMapTextures[iurl].Add(LayerGO);
        else
        {
            List<GameObject> newlist = new List<GameObject>();
            newlist.Add(LayerGO);
            PhotoMapTextures.Add(iurl, newlist);
        }

        // This call comes after the dictionary entry, so if it triggers the texture pass, this
        // plane is included.
        FinishedLoadingEnvironmentPart();
        return LayerGO;
    }

    /// <summary>
    /// The test is for equality, so the completion step runs only on the call that brings the count
    /// up to EnvironmentsToLoad. Calls made once the count has passed that number do nothing.
    /// </summary>
    void FinishedLoadingEnvironmentPart()
    {
        if (EnvironmentsToLoad == EnvironmentObjects.Count)
        {
            Debug.Log("All Environments Done");
            EnvironmentsLoaded = true;

            AllEnvironmentsComplete();

            // Textures are requested only after every layer exists, so each plane is already
            // listed in PhotoMapTextures.
            StartCoroutine(LoadMapTexture());
        }
    }

    /// <summary>
    /// Works like PrepareMap but uses PhotoMapMaterial and the photo layer type. Here the position
    /// is set before Scaling is applied, so only the size changes. For example, x bound 100 with
    /// Scaling 2 gives position x 50 and scale x 20.
    /// </summary>
    GameObject PreparePhoto(int env, int lyr, float Z, string Name, float Scaling = 1.0f)
    {
        GameObject LayerGO = GameObject.CreatePrimitive(PrimitiveType.Plane);
        LayerGO.GetComponent<Collider>().enabled = false;
        Vector3 Bounds = new Vector3(EnvBoundSize.x, EnvBoundSize.y, EnvBoundSize.z);

        if (Bounds.y == 0) Bounds.y = 1;
        if (YAxis == "down") Bounds.z = -Bounds.z;

        LayerGO.transform.position = new Vector3(Bounds.x / 2, Z, Bounds.z / 2);
        Bounds = Bounds * Scaling;
        LayerGO.transform.localScale = new Vector3(Bounds.x / 10, Bounds.y / 10, Mathf.Abs(Bounds.z) / 10);
        LayerGO.transform.localRotation = Quaternion.Euler(0, 180, 0);
        LayerGO.name = Name;
        LayerGO.layer = UnfadedLayer;
        Debug.Log("Layer " + lyr + " is a MAP rather than a 3D model");
        LayerGO.tag = "Environment";
        EnvironmentObjects.Add(LayerGO);

        LevelUI LUI = LevelControl.GetComponent<LevelUI>();
     

        LUI.AddLevel(LayerGO, Name, LevelUI.LevelDetail.LayerType.photo);


        Material[] Mlist = new Material[1];
        Mlist[0] = PhotoMapMaterial;

        MeshRenderer MR = LayerGO.GetComponent<MeshRenderer>();
        MR.materials = Mlist;
        Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);

        if (PhotoMapTextures == null)
            PhotoMapTextures = new Dictionary<string, List<GameObject>>();

        string iurl = "http://" + ServerName + "/media/layouts/" + env + "/" + lyr + ".png";

        if (PhotoMapTextures.ContainsKey(iurl))
            PhotoMapTextures[iurl].Add(LayerGO);
        else
        {
            List<GameObject> newlist = new List<GameObject>();
            newlist.Add(LayerGO);
            PhotoMapTextures.Add(iurl, newlist);
        }

        FinishedLoadingEnvironmentPart();
        return LayerGO;
    }

    /// <summary>
    /// Downloads one URL at a time, because each yield waits for its request before the next one
    /// starts.
    /// </summary>
    IEnumerator LoadMapTexture()
    {
        if (PhotoMapTextures != null)
        {
            foreach (KeyValuePair<string, List<GameObject>> Keys in PhotoMapTextures)
            {
                string URL = Keys.Key;
                Debug.Log("Getting Environment Texture: " + URL);
                WWW www = new WWW(URL);

                yield return www;

                Texture2D tex = www.texture;
                // The texture is compressed and given anisotropic filtering once, before every
                // plane in the group shares it.
                tex.Compress(true);
                tex.anisoLevel = 4;
                foreach (GameObject G in Keys.Value)
                {
                    Renderer MR = G.GetComponent<Renderer>();
                    // Reading Renderer.material gives each plane its own material instance, but
                    // all of them point at the same texture object.
                    MR.material.SetTexture("_MainTex", tex);
                }
            }
        }
    }

    /// <summary>
    /// para[0] is the asset ID and para[1] an optional level. When para[1] is null, level 1 is
    /// assumed and no level parameter is sent. para[2] and para[3] are passed to the loader
    /// unchanged. For example, {7, 3, a, b} requests id=7&amp;level=3 and loads with Target 3.
    /// </summary>
    IEnumerator RequestEnvironmentModel(object[] para)
    {
        int ID = (int)para[0];
        int Target = 1;

        string url = String.Empty;

        if (para[1] == null)
            url = "http://" + ServerName + "/api/getenvmodel?id=" + ID;
        else
        {
            Target = (int)para[1];
            url = "http://" + ServerName + "/api/getenvmodel?id=" + ID + "&level=" + Target;
        }
        
        Debug.Log("Requesting Environment Model From " + url);
        WWW www = new WWW(url);

        yield return www;

        // Target is still 1 here when no level was sent in the URL.
        LoadEnvironment(www.text, Target, ((string)para[2]), ((string)para[3]));

    }

    

    /// <summary>
    /// Sends the same request as RequestEnvironmentModel and passes the reply text to
    /// LoadPLYEnvironment.
    /// </summary>
    IEnumerator RequestPLYModel(object[] para)
    {
        int ID = (int)para[0];
        int Target = 1;

        string url = String.Empty;

        if (para[1] == null)
            url = "http://" + ServerName + "/api/getenvmodel?id=" + ID;
        else
        {
            Target = (int)para[1];
            url = "http://" + ServerName + "/api/getenvmodel?id=" + ID + "&level=" + Target;
        }




        Debug.Log("Requesting Environment Model From " + url);
        WWW www = new WWW(url);

        yield return www;

        LoadPLYEnvironment(www.text, Target, ((string)para[2]), ((string)para[3]));

    }

    /// <summary>
    /// Sends the same request, but hands over the raw bytes, because this loader takes binary
    /// content.
    /// </summary>
    IEnumerator RequestFBXModel(object[] para)
    {
        int ID = (int)para[0];
        int Target = 1;

        string url = String.Empty;

        if (para[1] == null)
            url = "http://" + ServerName + "/api/getenvmodel?id=" + ID;
        else
        {
            Target = (int)para[1];
            url = "http://" + ServerName + "/api/getenvmodel?id=" + ID + "&level=" + Target;
        }

        Debug.Log("Requesting Environment Model From " + url);
        WWW www = new WWW(url);

        yield return www;

        LoadFBXEnvironment(www.bytes, Target, ((string)para[2]), ((string)para[3]));

    }

    /// <summary>
    /// Sends the same request and passes the reply text to LoadOBJEnvironment.
    /// </summary>
    IEnumerator RequestOBJModel(object[] para)
    {
        int ID = (int)para[0];
        int Target = 1;

        string url = String.Empty;

        if (para[1] == null)
            url = "http://" + ServerName + "/api/getenvmodel?id=" + ID;
        else
        {
            Target = (int)para[1];
            url = "http://" + ServerName + "/api/getenvmodel?id=" + ID + "&level=" + Target;
        }




        Debug.Log("Requesting Environment Model From " + url);
        WWW www = new WWW(url);

        yield return www;

        LoadOBJEnvironment(www.text, Target, ((string)para[2]), ((string)para[3]));

    }

    /// <summary>
    /// Uses the same para layout, plus para[4] as a Vector3 for the SVG loader.
    /// </summary>
    IEnumerator RequestSVGModel(object[] para)
    {
        int ID = (int)para[0];
        int Target = 1;

        string url = String.Empty;

        if (para[1] == null)
            url = "http://" + ServerName + "/api/getenvmodel?id=" + ID;
        else
        {
            Target = (int)para[1];
            url = "http://" + ServerName + "/api/getenvmodel?id=" + ID + "&level=" + Target;
        }




        Debug.Log("Requesting Environment Model From " + url);
        WWW www = new WWW(url);

        yield return www;

        string MIME = www.responseHeaders["Content-Type"];


        // The check is an exact string match, so any other Content-Type value, including one with
        // parameters after it, loads nothing.
        if (MIME == "image/svg+xml")
            LoadSVGEnvironment(www.text, Target, ((string)para[2]), (Vector3)para[4], ((string)para[3]));
    }
        /// <summary>
        /// para is not read. The asset ID comes from EnvironmentAsset, which
        /// RequestEnvironmentDetails sets.
        /// </summary>
        IEnumerator RequestDetails(object[] para)
    {
        Debug.Log("Requesting Details from http://" + ServerName + "/api/getdetails?id=" + EnvironmentAsset);
        WWW www = new WWW("http://" + ServerName + "/api/getdetails?id=" + EnvironmentAsset);

        yield return www;
        LoadDetails(www.text);
    }

    /// <summary>
    /// para[0] is a display mode name and para[1] a gradient name. The downloaded gradient becomes
    /// the scale image and material texture of every DisplayModeInfo whose Name matches.
    /// </summary>
    IEnumerator RequestScaleTexture(object[] para)
    {
        string ModeName = (string)para[0];
        string TextureName = (string)para[1];

        string URL = "http://" + ServerName + "/tools/gradient/getgradient?sp=" + TextureName;

        WWW www = new WWW(URL);

        yield return www;

        Texture2D tx = www.texture;
        www.texture.wrapMode = TextureWrapMode.Repeat;

        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

        foreach (DisplayModeInfo DMI in DMB.DisplayModes)
        {
            if (DMI.Name == ModeName)
            {
                DMI.ScaleImage = tx;
                // Repeat wrapping makes UVs outside 0 to 1 tile the gradient instead of clamping
                // it.
                DMI.ScaleImage.wrapMode = TextureWrapMode.Repeat;
                DMI.VariableMaterial.mainTexture = DMI.ScaleImage;
                DMI.ScaleImage.name = ModeName + " Scale";
            }
        }
    }


    /// <summary>
    /// Sets EnvironmentAsset to AroundAsset only once the reply arrives, and stores the raw text in
    /// VEDetails without parsing it. Callers have to wait for this coroutine before they read
    /// either field.
    /// </summary>
    IEnumerator RequestEnvironmentDetails()
    {

        Debug.Log("Loading Environment Objects...");

        string url = "http://" + ServerName + "/api/getvedetail?rels=no&val=yes&id=" + AroundAsset;
        Debug.Log(url);

        WWW www = new WWW(url);

        yield return www;

        EnvironmentAsset = AroundAsset;
        VEDetails = www.text;
    }

    /// <summary>
    /// Fetches the server configuration and hands the text to LoadSysConfig. para is not read.
    /// </summary>
    IEnumerator RequestSystemDetail(object[] para)
    {
        Debug.Log("Loading System Information From http://" + ServerName + "/api/getconfiguration");
        WWW www = new WWW("http://" + ServerName + "/api/getconfiguration");

        yield return www;
        LoadSysConfig(www.text);

        Debug.Log("System Configuration Successfully Loaded.");
    }

    /// <summary>
    /// Chooses among three cases by ModelID: 0 keeps the placeholder as a marker, -1 turns it into
    /// an invisible quad, and any other value clones a cached model or fetches it from the server.
    /// </summary>
    void GetObjectModel(ObjectDetail OB)
    {


        if (OB.ModelID == 0)  //  We've got an object without a model, well we'll still place a position marker (and a dashboard)
        {
            Debug.Log("This asset doesn't HAVE a model. Try again");

            Loading = false;
            // In this case the placeholder itself is recorded as the created object.
            Created.Add(new ObjectIndex(OB.ID, OB.Temporary));
            Identity IT = OB.Temporary.GetComponent<Identity>();
            if (IT == null)
                IT = OB.Temporary.AddComponent<Identity>();
            IT.ARDIID = OB.ID;
            IT.Name = OB.Name;
            IT.TagName = OB.ERN;
            FocusOn Focus = OB.Temporary.GetComponent<FocusOn>();
            // Focus and dashboard components are added only when FocusOn is missing, so calling
            // this again does not add them twice.
            if (Focus == null)
            {
                Focus = OB.Temporary.AddComponent<FocusOn>();
                Focus.Name = "Focus";


                ShowDashboard SD = OB.Temporary.AddComponent<ShowDashboard>();
                SD.ItemID = OB.ID.ToString();
                SD.Name = "Show Dashboard";
            }
            return;
        }


        if (OB.ModelID == -1)  //  We've got an object with no model, but we want an invisible box to interact with --- Global asset has been used..
        {
            MeshFilter MH = OB.Temporary.GetComponent<MeshFilter>();
            Mesh mesh = null;

                // mesh was set to null just above, so a new quad is always built here.
                if (mesh == null)
            {

                mesh = new Mesh();
                // The corners make a 1 by 1 quad in the XY plane, centred on the origin.
                Vector3[] vertices = new Vector3[4];

                vertices[0] = new Vector3(-0.5f, -0.5f, 0f);
                vertices[1] = new Vector3(0.5f, -0.5f, 0f);
                vertices[2] = new Vector3(0.5f, 0.5f, 0f);
                vertices[3] = new Vector3(-0.5f, 0.5f, 0f);

                mesh.vertices = vertices;

                Vector2[] uvs = new Vector2[4];

                uvs[0] = new Vector2(1, 0);
                uvs[1] = new Vector2(0, 0);
                uvs[2] = new Vector2(0, 1);
                uvs[3] = new Vector2(1, 1);

                mesh.uv = uvs;

                // The triangles 0-1-2 and 2-3-0 share the diagonal from vertex 0 to vertex 2 and
                // together cover the quad.
                int[] tris = new int[6];

                // lower left triangle
                tris[0] = 0;
                tris[1] = 1;
                tris[2] = 2;
                // upper right triangle
                tris[3] = 2;
                tris[4] = 3;
                tris[5] = 0;

                mesh.SetTriangles(tris, 0);
                mesh.RecalculateNormals();
            }

            MH.sharedMesh = mesh;

        Created.Add(new ObjectIndex(OB.ID, OB.Temporary));
            Identity IT = OB.Temporary.GetComponent<Identity>();
            if (IT == null)
                IT = OB.Temporary.AddComponent<Identity>();


            Bounds BD = GetRendererBoundsFor(OB.Temporary);


            // Each axis gets the reciprocal of the full bounds size, which is the factor that
            // would bring the object to one unit. For example, a size of 2 on X gives 0.5.
            Vector3 OriginalScale = new Vector3(1f / (BD.extents.x * 2f), 1f / (BD.extents.y * 2f), 1f / (BD.extents.z * 2f));


            OriginalScaling OS = OB.Temporary.AddComponent<OriginalScaling>();
            OS.OriginalScale = OriginalScale;

            IT.ARDIID = OB.ID;
            IT.Name = OB.Name;
            IT.TagName = OB.ERN;

            // ApplyObjectXML applies the object's XML data to the placeholder.
            ApplyObjectXML(OB.Temporary, OB.Data);

            MeshRenderer MR = OB.Temporary.GetComponent<MeshRenderer>();
            MR.material = Holographic;


            // The holographic material is tinted a translucent white, alpha 0.8, through both the
            // main colour and _TintColor.
            MR.material.color = new Color(1, 1, 1, 0.8f);
            MR.material.SetColor("_TintColor", new Color(1, 1, 1, 0.8f));

            Loading = false;

            return;
        }
        

        // Loading stays true until the cached clone is in place or RequestObjectModel finishes.
        Loading = true;
        Debug.Log("Getting Object Model " + OB.ModelID + " For Asset " + OB.ID);
        
        if (CachedModels.ContainsKey(OB.ModelID))
        {
            Debug.Log("Using Cached Model");
            ModelCacheDetail MCD = CachedModels[OB.ModelID];


            // The clone takes the placeholder's parent, position, rotation and scale.
            GameObject model = GameObject.Instantiate(MCD.Model);
            model.transform.parent = OB.Temporary.transform.parent;
            model.transform.position = OB.Temporary.transform.position;
            model.transform.rotation = OB.Temporary.transform.rotation;
            model.transform.localScale = OB.Temporary.transform.localScale;
            
            model.name = OB.Name;

            // The cached compensation is applied per axis. For example, a scale of (2,2,2) with
            // compensation (0.5,0.25,1) becomes (1,0.5,2).
            model.transform.localScale = new Vector3(model.transform.localScale.x * MCD.CompensatingScale.x, model.transform.localScale.y * MCD.CompensatingScale.y, model.transform.localScale.z * MCD.CompensatingScale.z);

            // The loop runs backwards because reparenting removes each child from the placeholder,
            // which shifts the indices of the rest.
            for (int t = OB.Temporary.transform.childCount - 1; t >= 0; t--)
                OB.Temporary.transform.GetChild(t).transform.parent = model.transform;


            

            // The placeholder is destroyed and OB now refers to the model. The model is left
            // inactive.
            Destroy(OB.Temporary);
            OB.Temporary = model;
            OB.Temporary.tag = "Visualisation";
            model.SetActive(false);
            Loading = false;
            CopyProperties(model, OB);
            Created.Add(new ObjectIndex(OB.ID, model));
        }
        else
        {
            Debug.Log("Fetching Remote Model");
            StartCoroutine(RequestObjectModel(new object[] { OB }));
        }
    }

    /// <summary>
    /// Gives B the same Laminator animation reference as A, adding a Laminator to B if it has none.
    /// Nothing happens when A has no Laminator.
    /// </summary>
    void CopyAnimations(GameObject A, GameObject B)
    {
        Laminator sender = A.GetComponent<Laminator>();

        if (sender != null)
        {
            Laminator destination = B.GetComponent<Laminator>();
            if (destination == null)
                destination = B.AddComponent<Laminator>();
            destination.anim = sender.anim;
        }
    }
    
    IEnumerator RequestObjectModel(object[] para)
    {
        ObjectDetail OB = (ObjectDetail)para[0];
        int IDn = OB.ModelID;
        string ID = OB.ModelID.ToString();
        XmlNode N = OB.Data;
        Loading = true;

        // The ticks value makes every request URL different, and ver sends the running Unity
        // version.
        string url = "http://" + ServerName + "/api/getobjmodel?id=" + ID + "&ver=" + Application.unityVersion + "&ts="+ DateTime.Now.Ticks;
        Debug.Log("Fetching " + url);
        WWW www = new WWW(url);

        yield return www;

        // A missing header gives an empty string, which matches none of the tests below and so
        // goes to the bundle branch.
        string CT = www.responseHeaders.ContainsKey("CONTENT-TYPE") ? www.responseHeaders["CONTENT-TYPE"].ToLower() : string.Empty;

      Debug.Log("Fetched http://" + ServerName + "/api/getobjmodel?id=" + ID + "&ts=" + DateTime.Now.Ticks + " - " + CT);

        GameObject G = null;
        // HTML is only logged. The next test is a separate if, so HTML content also ends up in the
        // final bundle branch.
        if (CT.IndexOf("text/html") != -1)
        {
            Debug.Log("Returned HTML Content: " + www.text);
        }
        if (CT.IndexOf("text/plain") != -1)
        {
            Debug.Log("Loading Object...");
            G = LoadObject(www.text, N);

            // Add throws when this model ID is already cached, and the empty catch keeps the
            // existing entry.
            try
            {
                CachedModels.Add(IDn, new ModelCacheDetail(G, false));
            }
            catch { }
        }
        else if (CT.IndexOf("octet-stream") != -1)
        {
            Debug.Log("Loading Object...");
            G = LoadObjectBinary(www.bytes, N);
            try
            {
                CachedModels.Add(IDn, new ModelCacheDetail(G, false));
            }
            catch { }
        }
        else
        {
            // If it isn't text, it MUST BE - an asset bundle.

            Debug.Log("Loading Bundle Object!");
            G = LoadBundleObject(www.assetBundle, OB);
            if (G == null)
            {
                Debug.LogError("Bundle Object Failed To Load!");
            }
            else
            {
                // All colliders in the bundle are made solid, not triggers.
                Collider[] CD = G.GetComponentsInChildren<Collider>();
                foreach (Collider C in CD)
                    C.isTrigger = false;


                Animator[] A = G.GetComponentsInChildren<Animator>();
                foreach (Animator AO in A)
                {
                    // AlwaysAnimate keeps these animators running even when they are off screen.
                    AO.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                }
                try
                {
                    CachedModels.Add(IDn, new ModelCacheDetail(G, true));
                }
                catch { }
            }
        }

        Debug.Log("Finishing Model Load");

        // When nothing loaded, a plain cube stands in so the object still has a shape.
        if (G == null)
            G = GameObject.CreatePrimitive(PrimitiveType.Cube);

        string OriginalName = string.Empty;
        if (G != null)  // You never know..
        {
            G.transform.parent = OB.Temporary.transform.parent;
            G.transform.position = OB.Temporary.transform.position;
            G.transform.rotation = OB.Temporary.transform.rotation;
            // The scale is reset to one before measuring, so the bounds reflect the model's own
            // size and not the placeholder's.
            G.transform.localScale = Vector3.one;

            Bounds B = GetRendererBoundsFor(G);
            // Reciprocal of the full size on each axis. For example, extents (2, 0.5, 1) mean a
            // size of (4, 1, 2), which gives (0.25, 1, 0.5).
            Vector3 newscale = new Vector3(1f / (B.extents.x * 2f), 1f / (B.extents.y * 2f), 1f / (B.extents.z * 2f));
            G.transform.localScale = OB.Temporary.transform.localScale;
            if (newscale != Vector3.one)
            {
                RS.Add(new RescaleInfo(G, newscale));
                try
                {
                    // With no cache entry for IDn, as with the fallback cube, the indexer throws.
                    // The outer catch then logs the message and skips both the rescale and
                    // OriginalScaling.
                    CachedModels[IDn].CompensatingScale = newscale;
                    try
                    {
                        G.transform.localScale = new Vector3(G.transform.localScale.x * newscale.x, G.transform.localScale.y * newscale.y, G.transform.localScale.z * newscale.z);
                    }
                    catch
                    {
                        Debug.LogError("WARNING: This model may be empty!");
                    }

                    OriginalScaling OS = G.AddComponent<OriginalScaling>();
                    OS.OriginalScale = newscale;
                }
                catch
                {
                    Debug.Log("Unloaded Model Detected");
                }
            }

            G.name = OB.Name;

            G.layer = LayerNumber;
            G.tag = "Visualisation";

        Identity IT = G.GetComponent<Identity>();
        if (IT == null)
            IT = G.AddComponent<Identity>();

            IT.Name = OB.Name;
            IT.ARDIID = OB.ID;
            IT.Searchable = true;
            IT.TagName = OB.ERN;
            OriginalName = OB.Name;

            // Child Identity names get the parent name as a prefix. For example, "Motor" under
            // "Pump" becomes "Pump Motor".
            Identity[] IA = G.GetComponentsInChildren<Identity>();
            foreach (Identity A in IA)
            {
                if (A == IT)
                    continue;
                A.Name = IT.Name + " " + A.Name;
            }
            G.SetActive(false);
            Created.Add(new ObjectIndex(OB.ID, G));
            Debug.Log("Model Load Complete - " + Created.Count + " Items In Queue");
        }

        

        Debug.Log("Scanning For Other Objects Using Model # " + OB.ModelID);
        // Associate it with other objects of similar types
        for (int t = 0; t < ObjectsPresent.Count; t++)
        {
            // Objects with ModelID 0 have no model to share and are skipped.
            if (ObjectsPresent[t].ModelID == 0) continue;
            if (ObjectsPresent[t].ID == OB.ID) continue;  // Don't duplicate ourselves!

            if (OB.ModelID == ObjectsPresent[t].ModelID)
            {
                try
                {
                    ObjectDetail OBX = ObjectsPresent[t];

                    GameObject newmodel = GameObject.Instantiate(G);
                    newmodel.transform.parent = OBX.Temporary.transform.parent;
                    newmodel.transform.position = OBX.Temporary.transform.position;
                    newmodel.transform.rotation = OBX.Temporary.transform.rotation;
                    newmodel.transform.localScale = OBX.Temporary.transform.localScale;
                    newmodel.layer = LayerNumber;
                    newmodel.tag = "Visualisation";
                    newmodel.name = OBX.Name;

                    // If there is no cache entry, this throws, the empty catch swallows it, and
                    // that object keeps its placeholder.
                    Vector3 CompensatingScale = CachedModels[OB.ModelID].CompensatingScale;

                    newmodel.transform.localScale = new Vector3((newmodel.transform.localScale.x * CompensatingScale.x), (newmodel.transform.localScale.y * CompensatingScale.y), (newmodel.transform.localScale.z * CompensatingScale.z));

                    for (int u = OBX.Temporary.transform.childCount - 1; u >= 0; u--)
                        OBX.Temporary.transform.GetChild(u).transform.parent = newmodel.transform;

                    Destroy(OBX.Temporary);
                    OBX.Temporary = newmodel;
                    Identity IT = newmodel.GetComponent<Identity>();
                    if (IT == null)
                        IT = newmodel.AddComponent<Identity>();

                    IT.Name = OBX.Name;
                    IT.ARDIID = OBX.ID;
                    IT.Searchable = true;
                    IT.TagName = OBX.ERN;

                    Identity[] IA = newmodel.GetComponentsInChildren<Identity>();
                    foreach (Identity A in IA)
                    {
                        if (A == IT)
                            continue;
                        // The first object's prefix is swapped for this object's name. For
                        // example, "Pump Motor" becomes "Pump2 Motor".
                        A.Name = OBX.Name + " " + A.Name.Replace(OriginalName + " ","");
                    }
                    // The clone of G may not carry the Laminator's anim reference, so it is copied
                    // across explicitly.
                    CopyAnimations(G, newmodel);

                    CopyProperties(newmodel, OBX);

                    newmodel.SetActive(false);
                    // The handled entry is removed and t steps back, so the entry that moves into
                    // its slot is not skipped.
                    ObjectsPresent.RemoveAt(t--);
                    Created.Add(new ObjectIndex(OBX.ID, newmodel));
                }
                catch { }
            }
        }
        if (CachedModels.ContainsKey(IDn) && CachedModels[IDn].Model == G)
            CachedModels[IDn].Model = GameObject.Instantiate(G);   // the cache keeps a copy without this object's child assets
        for (int t = OB.Temporary.transform.childCount - 1; t >= 0; t--)   // the child assets join the model once it is copied for the others
            OB.Temporary.transform.GetChild(t).transform.parent = G.transform;

        // The placeholder is now empty and is destroyed.
        Destroy(OB.Temporary);

        Loading = false;

    }

    /// <summary>
    /// para[0] is the asset ID. If a GameObject is given as para[1], the details are bound to it
    /// through LoadBoundDetails; otherwise LoadObjectDetails handles them. Loading is set here but
    /// is not cleared in this coroutine.
    /// </summary>
    IEnumerator RequestObjectDetails(object[] para)
    {
        Loading = true;

        int ID = (int)para[0];
        string url = "http://" + ServerName + "/api/getall?asset=" + ID;
        WWW www = new WWW(url);

        yield return www;

        ItemID = ID;
      
        if (para.Length > 1)
        {
            GameObject G = (GameObject)para[1];
            LoadBoundDetails(G, www.text);
        }
        else
            LoadObjectDetails(www.text);
    }

    /// <summary>
    /// Returns a box in G's local space that encloses the mesh bounds of G's renderers. Only the
    /// min and max corners of each mesh are transformed, so under rotation the box comes from those
    /// two points, not from all eight corners.
    /// </summary>
    public static Bounds GetRendererBoundsFor(GameObject G)
    {
        bool firstset = true;
        Bounds Composite = new Bounds();

        Renderer[] RendererArray = G.GetComponentsInChildren<Renderer>();
        foreach (Renderer R in RendererArray)
        {
            try
            {
                // activeSelf checks only the renderer's own flag, not whether its parents are
                // active. Renderers on layer 14 are left out as well.
                if (!R.gameObject.activeSelf) continue;
                if (R.gameObject.layer == 14) continue;


                MeshFilter MF = R.gameObject.GetComponent<MeshFilter>();
                Mesh M = MF.sharedMesh;
                // If there is no shared mesh, the mesh property is used instead. A renderer
                // without a MeshFilter throws, and the catch below skips it.
                if (M == null)
                {
                    M = MF.mesh;
                }

                        Transform T = R.gameObject.transform;
                        Vector3 P1 = T.TransformPoint(M.bounds.min);
                        Vector3 P2 = R.gameObject.transform.TransformPoint(M.bounds.max);

                        // Both corners are brought into G's local space, so the result does not
                        // depend on where G is in the world.
                        P1 = G.transform.InverseTransformPoint(P1);
                        P2 = G.transform.InverseTransformPoint(P2);

                        // The first point starts a zero-size box. Starting from the default Bounds
                        // would always include the local origin.
                        if (firstset)
                        {
                            firstset = false;
                            Composite = new Bounds(P1, Vector3.zero);
                        }
                        else
                        {
                            Composite.Encapsulate(P1);
                        }

                        Composite.Encapsulate(P2);
                    }
                    catch { }
            }

            // GetComponentsInChildren already includes G's own renderer, so this adds the same
            // corners again. Encapsulating points already inside leaves the box unchanged. This
            // pass does not check layer or active state.
            Renderer SingleRender = G.GetComponent<Renderer>();

            if (SingleRender != null)
            {
                MeshFilter MF = SingleRender.gameObject.GetComponent<MeshFilter>();
                Mesh M = MF.sharedMesh;
                if (M == null)
                {
                    M = MF.mesh;
                }
                Vector3 P1 = SingleRender.gameObject.transform.TransformPoint(M.bounds.min);
                Vector3 P2 = SingleRender.gameObject.transform.TransformPoint(M.bounds.max);

                P1 = G.transform.InverseTransformPoint(P1);
                P2 = G.transform.InverseTransformPoint(P2);

                if (firstset)
                {
                    Composite = new Bounds(P1, Vector3.zero);
                }
                else
                {
                    Composite.Encapsulate(P1);
                }

                Composite.Encapsulate(P2);
            }
            // When no renderer contributes, the result is a zero-size box at G's local origin.
            return Composite;
        }

    /// <summary>
    /// Recursively merges the world-space Renderer.bounds of G and all its descendants. When an
    /// object has no renderer, B stays a zero-size box at the world origin, and Encapsulate keeps
    /// that point in the result.
    /// </summary>
    private Bounds GetBoundsFor(GameObject G)
    {
        Bounds B = new Bounds();

        if (G.GetComponent<Renderer>() != null)
        {
            B = G.GetComponent<Renderer>().bounds;
        }
        int cnt = G.transform.childCount;

        for (int t = 0; t < cnt; t++)
        {
            Bounds S = GetBoundsFor( G.transform.GetChild(t).gameObject);

            B.Encapsulate(S);
        }

        return B;
    }
}
