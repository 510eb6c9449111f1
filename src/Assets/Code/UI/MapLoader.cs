/*
 * Shows a multi-level floor map in a UI panel. Load clears the old state and fetches an XML map
 * set for AssetID. CompleteMapSet parses its bounds, levels and asset positions, and LoadActiveMap
 * downloads the chosen level's image, fits the panel to it and places a pointer for each asset.
 * Update drives all timed behaviour from shared fields: the close delay, the fade-and-scale level
 * change started by MapUp and MapDown, the focus slide, mouse dragging, and wheel or pinch zoom.
 * Realign repositions the pointers and shows only those on the current level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Xml;
using System.Globalization;
using UnityEngine.Networking;

public class MapLoader : MonoBehaviour
{
    public int AssetID = 8;
    public GameObject LoadingPanel;
    public Image MapPanel;

    /// <summary>
    /// LoadMapSet overwrites both from the server's web URL; BaseServer keeps only the scheme and
    /// host, and each map's src path is appended to it.
    /// </summary>
    private string TmpServer = "localhost/s/exper";
    private string BaseServer = "localhost";

    private bool MainMapLoading;
    private bool MainMapLoaded;
    private bool ActiveMapLoading;
    private bool ActiveMapLoaded;

    /// <summary>
    /// True from Load until the first LoadActiveMap finishes; only that pass creates the asset
    /// pointer objects.
    /// </summary>
    private bool First = false;
    /// <summary>
    /// World-space area covered by the maps, taken from the XML bounds element; MapToLocal scales
    /// asset positions against it.
    /// </summary>
    private Bounds Bnds;
    public GameObject Pointer;

    private LoadedMap CurrentMap;
    public bool Clickable = false;
    public Button UpButton;
    public Button DownButton;
    public ScrollRect SRect;

    private Vector2 MDPos;
    private bool MDown;

    public Sprite DefaultTexture;

    /// <summary>
    /// Panel size at zoom 1; zooming multiplies it by TotalZoom, and LoadActiveMap replaces it with
    /// the size fitted to a loaded image.
    /// </summary>
    private Vector2 OriginalSize;

    /// <summary>
    /// Zero-based index into Maps of the level shown.
    /// </summary>
    private int LevelNumber;
    public Text LevelName;


    /// <summary>
    /// One level: display name, image path relative to BaseServer, and the downloaded texture,
    /// which is null until fetched.
    /// </summary>
    private class LoadedMap
    {
        public string Name;
        public string File;
        public Texture2D Texture;
    }

    /// <summary>
    /// One marker: Ob is its pointer object, and Position is in the same world space as Bnds.
    /// </summary>
    [Serializable]
    public class MapAsset
    {
        public string Name;
        public int ID;
        public GameObject Ob;
        public Vector2 Position;
        /// <summary>
        /// One-based level number; the default int.MaxValue matches no level, so Realign hides such
        /// an asset.
        /// </summary>
        public int OnLevel = int.MaxValue;
    }

    public List<MapAsset> Assets = new List<MapAsset>();

    /// <summary>
    /// Starts the panel at full screen size and records that as the unzoomed size.
    /// </summary>
    void Start()
    {
        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        RT.sizeDelta = new Vector2(Screen.width, Screen.height);
        OriginalSize = RT.sizeDelta;
    }
    
    /// <summary>
    /// With ClearEverything false, the asset entries are kept but their pointers are still
    /// destroyed, and they are rebuilt because First is set again. Resetting the pivot, position
    /// and size undoes any earlier pan and zoom.
    /// </summary>
    public void Load(bool ClearEverything = true)
    {
        Animator A = gameObject.GetComponent<Animator>();
        A.SetBool("Closed", false);

        First = true;
        for (int i = Assets.Count - 1; i >= 0; i--)
        {
            Destroy(Assets[i].Ob);
            if (ClearEverything)
            {
                Assets.RemoveAt(i);
            }
        }
        Maps.Clear();
        CurrentMap = null;

        MainMapLoading = false;
        ActiveMapLoading = false;
        MainMapLoaded = false;
        ActiveMapLoaded = false;

        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        RT.pivot = new Vector2(0.5f, 0.5f);
        RT.anchoredPosition = Vector2.zero;

        RT.sizeDelta = OriginalSize;

        StartCoroutine(LoadMapSet());
    }

    private IEnumerator LoadMapSet()
    {
        ARDIServer Svr = DataCore.GetCore().GetComponent<ARDIServer>();

        TmpServer = Svr.WebServerURL;
        BaseServer = TmpServer;

        int hs = BaseServer.IndexOf("://");
        hs = hs == -1 ? 0 : hs + 3;
        int ps = BaseServer.IndexOf(':', hs);
        if (ps != -1)
        {
            BaseServer = BaseServer.Substring(0, ps);
        }
        ps = BaseServer.IndexOf('/', hs);
        if (ps != -1)
        {
            BaseServer = BaseServer.Substring(0, ps);
        }

        int ID = 0;

        MainMapLoading = true;

        string url = TmpServer + "/api/getmaps?id=" + AssetID;
        if (ID > 0)
        {
            url += "&asset=" + ID;
        }
        
        if (url.IndexOf("http") == -1)
        {
            url = "http://" + url;
        }
        Debug.Log("Requesting Maps From " + url);
        WWW query = new WWW(url);

        yield return query;

        // On failure the loading panel stays up with the message and CompleteMapSet never runs, so
        // no map or pointer appears.
        if (!string.IsNullOrEmpty(query.error))
        {
            Debug.LogError(query.error);
            LoadingPanel.transform.GetChild(0).GetComponent<Text>().text = "Unable To Load Maps";
        }
        else
        {
            CompleteMapSet(query.text);
        }
    }

    /// <summary>
    /// Downloads the image for Maps[MapTransDest], so callers must set MapTransDest before starting
    /// it. The texture is cached on the LoadedMap, but it is shown only if that map is still
    /// CurrentMap when the download ends, because the level may have changed meanwhile.
    /// </summary>
    private IEnumerator LoadActiveMap()
    {
        ActiveMapLoading = true;
        Debug.Log("Loading Map " + Maps[MapTransDest].Name);
        LoadedMap L = Maps[MapTransDest];
        string url = BaseServer + L.File;
        Debug.LogWarning(url);
        if (url.IndexOf("http") == -1)
        {
            url = "http://" + url;
        }
        WWW query = new WWW(url);

        yield return query;

        if (!string.IsNullOrEmpty(query.error))
        {
            Debug.LogError(query.error);
            LoadingPanel.transform.GetChild(0).GetComponent<Text>().text = "Error: " + query.error;
        }
        else
        {
            L.Texture = query.texture;
            if (CurrentMap == L)
            {
                MapPanel.sprite = Sprite.Create(L.Texture, new Rect(0, 0, L.Texture.width, L.Texture.height), new Vector2(0.0f, 0.0f));
            }

            LoadingPanel.SetActive(false);
            
            MapPanel.color = new Color(1, 1, 1, 1);
            // Fits the panel to the image's aspect ratio, keeping the current width or height. A
            // 2000x1000 image gives AS 2, so a 1920-wide panel becomes 1920x960; a taller image
            // keeps the height instead.
            float AS = (float)L.Texture.width / L.Texture.height;
            RectTransform RT = MapPanel.GetComponent<RectTransform>();
            if (AS > 1)
            {
                RT.sizeDelta = new Vector3(RT.sizeDelta.x, RT.sizeDelta.x / AS);
            }
            else
            {
                RT.sizeDelta = new Vector3(RT.sizeDelta.y * AS, RT.sizeDelta.y);
            }

            // Create the asset pointers if this is the first level...
            int p = 0;
            if (First)
            {
                // Each pointer is a copy of the Pointer template placed under the same parent. It
                // is positioned with MapToLocal after the resize above, so it matches the fitted
                // panel.
                for (int s = Assets.Count - 1; s >= 0; s--)
                {
                    MapAsset A = Assets[s];
                    GameObject POB = Instantiate(Pointer);
                    POB.transform.SetParent(Pointer.transform.parent, false);
                    POB.SetActive(true);
                    RectTransform PRT = POB.GetComponent<RectTransform>();
                    Vector2 V = MapToLocal(A.Position);
                    PRT.anchoredPosition = V;
                    Assets[s].Ob = POB;
                    POB.SetActive(true);
                    POB.name = Assets[s].Name;
                    p++;
                }
            }
            // Later zooming multiplies this fitted size.
            OriginalSize = RT.sizeDelta;
        }
        // This also runs after a failed download, so the level name and pointer visibility still
        // follow CurrentMap.
        if (CurrentMap == L)
        {
            LevelName.text = CurrentMap.Name;
            Realign();
        }
        if (First)
        {
            First = false;
        }
    }


    /// <summary>
    /// Expects every asset to already have a pointer object, which LoadActiveMap creates on its
    /// first successful pass.
    /// </summary>
    public void Realign()
    {
        foreach (MapAsset A in Assets)
        {
            RectTransform PRT = A.Ob.GetComponent<RectTransform>();
            Vector2 V = MapToLocal(A.Position);
            PRT.anchoredPosition = V;
            // OnLevel is one-based and LevelNumber is zero-based, so level index 0 shows assets
            // with OnLevel 1.
            if (A.OnLevel != LevelNumber + 1)
            {
                A.Ob.SetActive(false);
                continue;
            }
            A.Ob.SetActive(true);
        }
    }

    /// <summary>
    /// Converts a world position inside Bnds to panel-local pixels with Y negated. With Bnds min
    /// (0,0), size (100,50) and a 1000x500 panel, (25,10) becomes (250,-100).
    /// </summary>
    private Vector2 MapToLocal(Vector2 V)
    {
        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        float Xs = RT.rect.width / Bnds.size.x;
        float Ys = -(RT.rect.height / Bnds.size.y);
        float X = (V.x - Bnds.min.x) * Xs;
        float Y = (V.y - Bnds.min.y) * Ys;
        return new Vector2(X, Y);
    }
    /// <summary>
    /// Parses the server XML. Any exception inside is caught and logged, and the maps and assets
    /// read before the error stay in the lists.
    /// </summary>
    private void CompleteMapSet(string S)
    {
        Debug.Log(S);
        XmlDocument Data = new XmlDocument();
        try
        {
            Data.LoadXml(S);

            XmlNodeList Nl = Data.GetElementsByTagName("bounds");
            Vector3 Pos = new Vector3(float.Parse(Nl[0].Attributes["minx"].Value, CultureInfo.InvariantCulture), float.Parse(Nl[0].Attributes["miny"].Value, CultureInfo.InvariantCulture), 0.0f);
            Vector3 Range = new Vector3(float.Parse(Nl[0].Attributes["width"].Value, CultureInfo.InvariantCulture), float.Parse(Nl[0].Attributes["height"].Value, CultureInfo.InvariantCulture), 0.0f);
            // The XML gives the minimum corner, but Bounds takes a center: minx 10 with width 100
            // gives center x 60.
            Pos = new Vector3(Pos.x + (Range.x / 2), Pos.y + (Range.y / 2), 0.0f);
            Bnds = new Bounds(Pos, Range);
            
            // First get the list of maps
            int i = 0;
            Nl = Data.GetElementsByTagName("map");
            foreach (XmlNode Map in Nl)
            {
                LoadedMap LoadMap = new LoadedMap();
                LoadMap.Name = Map.Attributes["name"].Value;
                LoadMap.File = Map.Attributes["src"].Value;
                // A map with a non-empty current attribute becomes the starting level; if several
                // have one, the last wins.
                XmlNode Current = Map.Attributes.GetNamedItem("current");
                if (Current != null)
                {
                    if (Current.Value != string.Empty)
                    {
                        CurrentMap = LoadMap;
                        LevelNumber = i;
                        // LoadActiveMap reads its map from MapTransDest, so this is kept equal to
                        // LevelNumber.
                        MapTransDest = LevelNumber;
                    }
                }
                Maps.Add(LoadMap);
                i++;
            }

            // Now get the list of assets
            Nl = Data.GetElementsByTagName("asset");
            foreach (XmlNode Asset in Nl)
            {
                MapAsset LoadedAsset = new MapAsset();
                LoadedAsset.Name = Asset.Attributes["name"].Value;
                LoadedAsset.ID = int.Parse(Asset.Attributes["id"].Value);
                float X = float.Parse(Asset.Attributes["x"].Value, CultureInfo.InvariantCulture);
                float Y = float.Parse(Asset.Attributes["y"].Value, CultureInfo.InvariantCulture);
                LoadedAsset.Position = new Vector2(X, Y);
                LoadedAsset.OnLevel = int.Parse(Asset.Attributes["onlevel"].Value);
                Assets.Add(LoadedAsset);
            }

            if (CurrentMap == null)
            {
                // Didnt specify a default map, just take the first one.
                if (Maps.Count > 0)
                {
                    CurrentMap = Maps[0];
                    MapTransDest = 0;
                    LevelNumber = 0;
                }
                else
                {
                    LoadingPanel.transform.GetChild(0).GetComponent<Text>().text = "No Maps Available";
                }
            }
        }
        catch (Exception E)
        {
            Debug.LogError(E.ToString());
        }

        // This runs after the try, so a current map found before a parse error is still loaded.
        if (CurrentMap != null)
        {
            StartCoroutine(LoadActiveMap());
        }

        MainMapLoaded = true;
        // Up is disabled at index 0. Down is enabled only when a later level exists, and a
        // single-map set has Down disabled.
        if (LevelNumber == 0)
        {
            UpButton.interactable = false;
        }
        if (Maps.Count > 1)
        {
            if (LevelNumber < Maps.Count - 1)
            {
                DownButton.interactable = true;
            }
            else
            {
                DownButton.interactable = false;
            }
            if (LevelNumber > 0)
            {
                UpButton.interactable = true;
            }
            else
            {
                UpButton.interactable = false;
            }
        }
        else
        {
            DownButton.interactable = false;
        }
    }
    /// <summary>
    /// Only starts the close animation and re-enables the Animator that level changes disable;
    /// Update deactivates the object 0.8 seconds later.
    /// </summary>
    public void Close()
    {
        ClosingTimer = Time.time;
        gameObject.GetComponent<Animator>().enabled = true;
        Animator A = gameObject.GetComponent<Animator>();
        A.SetBool("Closed", true);

    }
    /// <summary>
    /// -1 means no close is pending.
    /// </summary>
    float ClosingTimer = -1f;
    /// <summary>
    /// Records where the drag starts; Update calls MouseMove every frame while MDown is set.
    /// </summary>
    public void MouseDown()
    {
        RectTransform RT = MapPanel.GetComponent<RectTransform>();

        MDPos = Input.mousePosition;
        MDown = true;
    }

    public void MouseUp()
    {
        MDown = false;
    }

    /// <summary>
    /// Pans by the mouse movement since the last call. With two or more touches, only the reference
    /// point is updated, so a pinch does not also pan.
    /// </summary>
    public void MouseMove()
    {
        if (Input.touchCount <= 1)
        {
            MapPanel.GetComponent<RectTransform>().anchoredPosition += new Vector2(Input.mousePosition.x - MDPos.x, Input.mousePosition.y - MDPos.y);
        }
        MDPos = Input.mousePosition;
    }

    /// <summary>
    /// All levels in XML order; the index equals LevelNumber.
    /// </summary>
    List<LoadedMap> Maps = new List<LoadedMap>();

    /// <summary>
    /// Start time of a level change, or -1 when none is running.
    /// </summary>
    private float MapTransTimer = -1.0f;
    private int MapTransDest = -1;
    public float WheelSensitivity = 0.001f;
    /// <summary>
    /// Multiplier on OriginalSize, clamped to 0.25..100 when applied.
    /// </summary>
    private float TotalZoom = 1f;
    /// <summary>
    /// -1 means no pinch is in progress; only ZoomFinger1 is tested.
    /// </summary>
    private int ZoomFinger1 = -1;
    private int ZoomFinger2 = -1;
    private float InitialZoom = 1f;
    private Vector2 ZoomFinger1Pos;
    private Vector2 ZoomFinger2Pos;
    private Vector2 ZoomFingerCenter;
    private float InitialZoomDistance;
    private Vector3 MapTransScale = Vector3.one;
    /// <summary>
    /// Start time of the focus slide, or -1 when idle.
    /// </summary>
    private float SlideIntoPlace = -1f;
    void Update()
    {
        if (ClosingTimer != -1f)
        {
            float TD = Time.time - ClosingTimer;
            if (TD > 0.8f)
            {
                ClosingTimer = -1f;
                gameObject.SetActive(false);
            }
        }

        if (MapTransTimer != -1f)
        {
            // The level change lasts one second. In the first half the panel shrinks from its
            // starting scale to half size and fades out. At the midpoint the map is swapped once,
            // and in the second half the panel grows from 1.2 times the starting scale to 1 and
            // fades in. At T 0.75 the remapped T is 0.5, so alpha is 0.5.
            float T = Time.time - MapTransTimer;
            if (T > 1)
            {
                // The frame where T passes 1 still runs the second half; Vector3.Lerp clamps T, so
                // the scale ends at one.
                MapTransTimer = -1;
            }
            if (T < 0.5)
            {
                T *= 2f;
                MapPanel.transform.localScale = Vector3.Lerp(MapTransScale, MapTransScale * 0.5f, T);
                (MapPanel.transform.GetComponent<Image>()).color = new Color(1, 1, 1, 1 - T);
            }
            else
            {
                // This check makes the swap happen only on the first frame past the midpoint.
                if (CurrentMap != Maps[MapTransDest])
                {
                    LevelNumber = MapTransDest;
                    CurrentMap = Maps[MapTransDest];
                    // Without a downloaded texture, the default sprite is shown; LoadActiveMap
                    // sets the real sprite when its download ends, since CurrentMap is now that
                    // map.
                    if (CurrentMap.Texture != null)
                    {
                        MapPanel.sprite = Sprite.Create(Maps[MapTransDest].Texture, new Rect(0, 0, Maps[MapTransDest].Texture.width, Maps[MapTransDest].Texture.height), new Vector2(0.0f, 0.0f));
                    }
                    else
                    {
                        MapPanel.sprite = DefaultTexture;
                        MapPanel.color = new Color(1, 1, 1, 0);
                    }
                    
                    LoadingPanel.SetActive(false);
                    MapPanel.color = new Color(1, 1, 1, 1);
                    // The panel is sized from the screen and the image's aspect ratio, not from
                    // the zoomed size; without a texture, the screen's own aspect ratio is used.
                    float AS = CurrentMap.Texture != null ? (float)CurrentMap.Texture.width / CurrentMap.Texture.height : (float)Screen.width / Screen.height;
                    RectTransform RT = MapPanel.GetComponent<RectTransform>();
                    if (AS > 1)
                    {
                        RT.sizeDelta = new Vector3(Screen.width, Screen.width / AS);
                    }
                    else
                    {
                        RT.sizeDelta = new Vector3(Screen.height * AS, Screen.height);
                    }
                    LevelName.text = CurrentMap.Name;

                    Debug.Log("New Level Number: " + LevelNumber);
                }
                T = ((T - 0.5f) * 2f);
                MapPanel.transform.localScale = Vector3.Lerp(MapTransScale * 1.2f, Vector3.one, T);
                (MapPanel.transform.GetComponent<Image>()).color = new Color(1, 1, 1, T);

                Realign();
            }
        }

        if (SlideIntoPlace > -1)
        {
            // Eases the panel from FromPos to ToPos over one second with SmoothStep, then snaps it
            // to ToPos.
            float SND = Time.time - SlideIntoPlace;
            RectTransform RT = MapPanel.GetComponent<RectTransform>();
            if (SND >= 1)
            {
                SlideIntoPlace = -1;
                RT.anchoredPosition = ToPos;
            }
            else
            {
                float A = Mathf.SmoothStep(0f, 1f, SND);
                RT.anchoredPosition = Vector2.Lerp(FromPos, ToPos, A);
            }
        }

        if (MainMapLoading)
        {
            if (MainMapLoaded)
            {
                MainMapLoading = false;
            }
        }
        if (ActiveMapLoading)
        {
            if (!ActiveMapLoaded)
            {
                ActiveMapLoading = false;
            }
        }

        if (MDown)
        {
            MouseMove();
        }

        // PT holds the zoom from before this frame's input, so a change can be detected below.
        float PT = TotalZoom;

        Vector2 v = Vector2.zero;

        try
        {
            float Axis = Input.GetAxis("Mouse ScrollWheel");
            // Scaling by TotalZoom makes each wheel step proportional to the current zoom: at zoom
            // 2, with sensitivity 0.001 and axis 0.1, the zoom grows by 0.0002.
            Axis *= WheelSensitivity * TotalZoom;
            TotalZoom += Axis;
            // Zoom centres on the mouse unless a pinch overrides v below.
            v = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        }
        catch
        {

        }
        // The first two-finger frame records the start distance, midpoint and zoom. Later frames
        // scale that zoom by the distance ratio, so fingers 100 pixels apart spread to 200 double
        // it. Any other touch count ends the pinch.
        if (Input.touchCount == 2)
        {
            if (ZoomFinger1 > -1)
            {
                float C = (Input.touches[1].position - Input.touches[0].position).magnitude;
                TotalZoom = InitialZoom * (C / InitialZoomDistance);
                v = ZoomFingerCenter;
            }
            else
            {
                ZoomFinger1 = Input.touches[0].fingerId;
                ZoomFinger2 = Input.touches[1].fingerId;
                ZoomFinger1Pos = Input.touches[0].position;
                ZoomFinger2Pos = Input.touches[1].position;
                InitialZoomDistance = (ZoomFinger2Pos - ZoomFinger1Pos).magnitude;
                ZoomFingerCenter = new Vector2((ZoomFinger1Pos.x + ZoomFinger2Pos.x) / 2.0f, (ZoomFinger1Pos.y + ZoomFinger2Pos.y) / 2f);
                InitialZoom = TotalZoom;
            }
        }
        else
        {
            ZoomFinger1 = -1;
        }
        try
        {
            if (TotalZoom != PT)
            {
                RectTransform Rt = MapPanel.GetComponent<RectTransform>();
                Vector2 T = new Vector2();
                // Moves the pivot to the zoom point and shifts anchoredPosition by the same local
                // offset, so nothing moves on screen and the resize grows around that point. With
                // pivot 0.5, a 1000x500 rect and local point (100,50), the pivot becomes (0.6,0.6)
                // and anchoredPosition gains (100,50). The null camera suits a screen-space
                // overlay canvas.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(Rt, v, null, out T);

                Vector2 NormPos = new Vector2();
                NormPos = Rt.pivot;
                Vector2 PixPos = new Vector2(NormPos.x * Rt.rect.width, NormPos.y * Rt.rect.height);
                PixPos = PixPos + T;

                Rt.pivot = new Vector2(PixPos.x / Rt.rect.width, PixPos.y / Rt.rect.height);
                Rt.anchoredPosition += T;

                // Clamping happens after the PT comparison, so zooming past a limit still resizes,
                // just to the limit.
                if (TotalZoom < 0.25f)
                {
                    TotalZoom = 0.25f;
                }
                if (TotalZoom > 100f)
                {
                    TotalZoom = 100f;
                }
                Rt.sizeDelta = OriginalSize * TotalZoom;
                Realign();
            }
        }
        catch
        {
            // Any exception during zoom is logged, and that frame's resize is skipped.
            Debug.Log("Scroll Failed!");
        }
    }
    /// <summary>
    /// Starts the level change toward index LevelNumber-1, which Update plays out. The Animator is
    /// disabled during the transition, and Close re-enables it. A missing texture starts
    /// downloading now, so it may be ready by the midpoint swap.
    /// </summary>
    public void MapUp()
    {
        if (LevelNumber == 0)
        {
            return;
        }
        MapTransDest = LevelNumber - 1;
        MapTransTimer = Time.time;
        MapTransScale = MapPanel.transform.localScale;
        gameObject.GetComponent<Animator>().enabled = false;

        if (Maps[MapTransDest].Texture == null)
        {
            StartCoroutine(LoadActiveMap());
        }

        if (MapTransDest == 0)
        {
            UpButton.interactable = false;
        }
        DownButton.interactable = true;
    }

    /// <summary>
    /// Mirror of MapUp toward the next index; does nothing at the last level.
    /// </summary>
    public void MapDown()
    {
        if (LevelNumber == Maps.Count - 1)
        {
            return;
        }
        MapTransDest = LevelNumber + 1;
        MapTransTimer = Time.time;
        MapTransScale = MapPanel.transform.localScale;
        gameObject.GetComponent<Animator>().enabled = false;

        if (Maps[MapTransDest].Texture == null)
        {
            StartCoroutine(LoadActiveMap());
        }

        if (MapTransDest == (Maps.Count - 1))
        {
            DownButton.interactable = false;
        }
        UpButton.interactable = true;
    }

    /// <summary>
    /// Centres the map on Assets[0]. It switches to that asset's level at once if needed, moves the
    /// pivot onto its pointer while keeping the view still, then slides anchoredPosition to zero
    /// over a second so the pivot ends at the anchor point. Needs at least one asset with a
    /// pointer.
    /// </summary>
    public void FocusOnAsset()
    {
        if (Assets[0].OnLevel != LevelNumber + 1)
        {
            LevelNumber = Assets[0].OnLevel - 1;
            CurrentMap = Maps[LevelNumber];
            // Set because LoadActiveMap reads its map from MapTransDest.
            MapTransDest = LevelNumber;

            if (CurrentMap.Texture == null)
            {
                StartCoroutine(LoadActiveMap());
            }
            else
            {
                MapPanel.sprite = Sprite.Create(CurrentMap.Texture, new Rect(0, 0, CurrentMap.Texture.width, CurrentMap.Texture.height), new Vector2(0.0f, 0.0f));
            }
            LevelName.text = CurrentMap.Name;

            if (LevelNumber == 0)
            {
                UpButton.interactable = false;
            }
            DownButton.interactable = true;

            Realign();
        }

        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        RectTransform Child = Assets[0].Ob.GetComponent<RectTransform>();
        Vector2 Loc = Child.anchoredPosition;
        var S = RT.rect;
        // Turns the pointer's offset into a pivot. Pointer Y is negative, so 1 plus its fraction
        // counts from the bottom: (250,-100) on a 1000x500 rect gives pivot (0.25,0.8).
        var T = new Vector2(Loc.x / RT.rect.width, 1 + (Loc.y / RT.rect.height));
        RT.pivot = T;

        Rect NewRect = RT.rect;
        // Changing the pivot moves the rect's local corners; subtracting that shift from
        // anchoredPosition keeps the map where it was before the slide starts.
        Vector2 Shift = new Vector2(NewRect.xMin - S.xMin, NewRect.yMin - S.yMin);
        RT.anchoredPosition -= Shift;
        SlideIntoPlace = Time.time;
        FromPos = RT.anchoredPosition;
        ToPos = Vector2.zero;
    }

    Vector2 FromPos, ToPos;

    /// <summary>
    /// Same pivot change as FocusOnAsset, but with no compensation or slide, so the asset jumps
    /// straight to the anchor point.
    /// </summary>
    public void ForceFocusOnAsset()
    {
        if (Assets[0].OnLevel != LevelNumber + 1)
        {
            LevelNumber = Assets[0].OnLevel - 1;
            CurrentMap = Maps[LevelNumber];

            if (CurrentMap.Texture == null)
            {
                StartCoroutine(LoadActiveMap());
            }
            else
            {
                MapPanel.sprite = Sprite.Create(CurrentMap.Texture, new Rect(0, 0, CurrentMap.Texture.width, CurrentMap.Texture.height), new Vector2(0.0f, 0.0f));
            }
            LevelName.text = CurrentMap.Name;

            if (LevelNumber == 0)
            {
                UpButton.interactable = false;
            }
            DownButton.interactable = true;

            Realign();
        }

        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        RectTransform Child = Assets[0].Ob.GetComponent<RectTransform>();
        Vector2 Loc = Child.anchoredPosition;
        var S = RT.rect;
        var T = new Vector2(Loc.x / RT.rect.width, 1 + (Loc.y / RT.rect.height));
        RT.pivot = T;

        RT.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Same as FocusOnAsset but for Assets[1]; does nothing with fewer than two assets.
    /// </summary>
    public void FocusOnLocation()
    {

        if (Assets.Count > 1)
        {
            if (Assets[1].OnLevel != LevelNumber + 1)
            {
                LevelNumber = Assets[1].OnLevel - 1;
                CurrentMap = Maps[LevelNumber];

                if (CurrentMap.Texture == null)
                {
                    StartCoroutine(LoadActiveMap());
                }
                else
                {
                    MapPanel.sprite = Sprite.Create(CurrentMap.Texture, new Rect(0, 0, CurrentMap.Texture.width, CurrentMap.Texture.height), new Vector2(0.0f, 0.0f));
                }
                LevelName.text = CurrentMap.Name;

                if (LevelNumber == 0)
                {
                    UpButton.interactable = false;
                }
                DownButton.interactable = true;

                Realign();
            }

            RectTransform RT = MapPanel.GetComponent<RectTransform>();
            RectTransform Child = Assets[1].Ob.GetComponent<RectTransform>();
            Vector2 Loc = Child.anchoredPosition;
            var S = RT.rect;
            var T = new Vector2(Loc.x / RT.rect.width, 1 + (Loc.y / RT.rect.height));

            RT.pivot = T;

            Rect NewRect = RT.rect;
            Vector2 Shift = new Vector2(NewRect.xMin - S.xMin, NewRect.yMin - S.yMin);
            RT.anchoredPosition -= Shift;
            SlideIntoPlace = Time.time;
            FromPos = RT.anchoredPosition;
            ToPos = Vector2.zero;
        }
    }
}
