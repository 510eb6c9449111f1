using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// CameraSystem is a generic MonoBehaviour that can connect to a variable of video
/// sources with a common interface. It can produce multiple CameraFeed instances
/// which can be bound to any prefab which is compatible with CameraFeed.FeedUpdate
/// to produce video sprites or textures. New sources of video or new bindings to
/// objects can easily be established, the system is built so that there is no need
/// for the video sources or the objects to know about each other.
/// </summary>
public class CameraSystem : MonoBehaviour
{
    /// <summary>
    /// The first ';'-separated field picks the service ("milestonexp" or "local"); the whole array
    /// goes to that service's Connect.
    /// </summary>
    public string ConnectString;
    public List<string> Cameras = new List<string>();

    public enum CamFeedType
    {
        texturesequence = 0, // A sequence of images, continuing to update a texture
        videostream = 1, // A video feed managed by MediaPlayer for a texture. (Sprites to be added)
        monobehaviour = 2 // A managed PrefabSystem MonoBehaviour
    }

    private CameraHost Host;
    public static CameraSystem instance;
    private bool m_Connected;
    public bool Connected { get { return m_Connected; } }

    private bool WaitingForConnection;

    public bool Connect(string ConnectionString)
    {
        // An unrecognised first field leaves Host null and Connected false.
        string[] param = ConnectionString.Split(';');
        if (param[0] == "milestonexp")
        {
            MilestoneCameraService mcs = new MilestoneCameraService();
            if (mcs.Connect(param, gameObject) == true)
            {
                m_Connected = true;
                Host = mcs;
                // Makes Update poll the host until it reports connected, then copy its camera list
                // once.
                WaitingForConnection = true;
            }
        }

        if (param[0] == "local")
        {
            LocalCameraService lcs = new LocalCameraService();
            if (lcs.Connect(param, gameObject) == true)
            {
                m_Connected = true;
                Host = lcs;
                WaitingForConnection = true;
            }
        }

        return false;
    }

    // Use this for initialization
    void Start()
    {
        // Set in Start, so CameraSystem.instance is unset for anything that reads it before this
        // object starts.
        instance = this;
        Connect(ConnectString);
    }

    // Update is called once per frame
    void Update()
    {
        if (WaitingForConnection == true)
        {
            if (Host.IsConnected() == true)
            {
                // Cleared before refilling, so the list holds only the host's current cameras.
                Cameras.Clear();

                foreach (string name in Host.GetCameraList())
                {
                    Cameras.Add(name);
                }

                WaitingForConnection = false;
            }
        }
    }

    /// <summary>
    /// Returns null until a host is set or when the host does not know the camera name.
    /// </summary>
    public CameraFeed GetFeed(string s)
    {
        if (Host == null)
            return null;

        NetworkCamera cam = Host.GetCamera(s);
        if (cam == null)
            return null;

        return cam.GetFeed();
    }

}

/// <summary>
/// Represents a live connection to a NetworkCamera, with a callback for
/// notification of feed content. The same feed can be asked for repeatedly.
/// </summary>
public abstract class CameraFeed
{
    // Delegate to call when a new frame is ready.
    public delegate void FeedUpdate(byte[] image);
    public delegate void HistoryFeedUpdate(byte[] feeddata, System.DateTime ValidFrom, System.DateTime ValidTo);

    /// <summary>
    /// Gets the FeedType, which will indicate what prefab mechanism to use.
    /// </summary>
    /// <returns>The feed type.</returns>
    abstract public CameraSystem.CamFeedType GetFeedType();

    /// <summary>
    /// Gets the feed URL. This can then be passed to a MediaPlayer for use in a texture or renderer.
    /// </summary>
    /// <returns>The feed URL.</returns>
    abstract public string GetFeedURL();

    /// <summary>
    /// Tells the feed to start connecting to the remote device and acquiring its stream. Start() should 
    /// be provided with a delegate to call when a new frame is received.
    /// </summary>
    /// <returns><c>true</c>, if start was successful, <c>false</c> otherwise.</returns>
    virtual public bool Start(FeedUpdate Upd = null)
    {
        // A RangeStart of MinValue means no history batch is held; SetCameraStreamPos checks for
        // it.
        RangeStart = System.DateTime.MinValue;
        RangeEnd = System.DateTime.MinValue;
        return false;
    }

    public void SetCallback(FeedUpdate FB)
    {
        FrameCallback = FB;
    }

    /// <summary>
    /// Stops the camera feed from updating and disconnects from the remote source. Note that on some devices
    /// it may take some time to allow re-use of the same source again.
    /// </summary>
    /// <returns><c>true</c>, if stop was successful, <c>false</c> otherwise.</returns>
    abstract public bool Stop();

    abstract public string GetStatus();

    abstract public bool FrameAt(System.DateTime DT, HistoryFeedUpdate Upd);

    abstract public bool IsPlaying();

    abstract public void Close();

    protected FeedUpdate FrameCallback;
    private FeedUpdate HistoryFeedUpdateFunction;
    private System.DateTime RangeStart = System.DateTime.MinValue;
    private System.DateTime RangeEnd;
    private System.DateTime CurrentTime;
    /// <summary>
    /// -1 means no history request is outstanding; otherwise it holds the Time.time of the request.
    /// </summary>
    private float PendingUpdate = -1;

    /// <summary>
    /// Retrieve a new batch of history. Not to be called by the implementor, but by 
    /// the user of the feed, but they will supply this function as a FeedUpdate.
    /// </summary>
    /// <param name="buffer">Buffer.</param>
    /// <param name="From">From.</param>
    /// <param name="To">To.</param>
    public void NewUpdate(byte[] buffer, System.DateTime From, System.DateTime To)
    {
        RangeStart = From;
        RangeEnd = To;

        // The requested width, e.g. From 10:00:00 and To 10:00:30 give 30. If CurrentTime is
        // 10:00:40, RangeEnd widens to 10:00:40.
        double RangeInSecs = (To - From).TotalSeconds;

        // Expand the range in case we have an update in the past or future, but don't trample on the original request
        if (RangeStart > CurrentTime)
            RangeStart = CurrentTime;
        if (RangeEnd < CurrentTime)
            RangeEnd = CurrentTime;

        // Now make sure the range is the size requested
        if ((RangeEnd - RangeStart).TotalSeconds < RangeInSecs)
            RangeEnd = RangeStart.AddSeconds(RangeInSecs);

        // Clearing this lets the next miss in SetCameraStreamPos issue a fresh request.
        PendingUpdate = -1;
        // Must have been set by StartCameraStream. Only the buffer is forwarded; From and To are
        // used up above.
        HistoryFeedUpdateFunction(buffer);
    }

    public void StartCameraStream(System.DateTime Dt, FeedUpdate Upd)
    {
        Stop();

        HistoryFeedUpdateFunction = Upd;
        // Positions are compared in UTC.
        CurrentTime = Dt.ToUniversalTime();

        if (Dt < RangeStart && Dt > RangeEnd)
        {
            RangeStart = System.DateTime.MinValue;
            RangeEnd = System.DateTime.MinValue;
        }

        // NewUpdate is passed instead of the caller's delegate, so the cached range is updated
        // before the caller sees the frame.
        FrameAt(Dt, NewUpdate);
    }

    public void SetCameraStreamPos(System.DateTime Dt)
    {
        CurrentTime = Dt.ToUniversalTime();

        // With no range held, at most one request is outstanding. One unanswered for more than 1.5
        // s is treated as lost, e.g. a request at 10.0 is reissued at 11.6.
        if (RangeStart == System.DateTime.MinValue)
        {
            if (PendingUpdate != -1 && (Time.time - PendingUpdate) > 1.5f)
            {
                PendingUpdate = -1;
            }

            if (PendingUpdate == -1)
            {
                PendingUpdate = Time.time;
                // Setting the range before the request makes later calls skip this branch and use
                // the range test below.
                RangeStart = CurrentTime;
                RangeEnd = CurrentTime;
                StartCameraStream(Dt, HistoryFeedUpdateFunction);
            }
            return;
        }

        // The end is exclusive, so reaching RangeEnd fetches another batch.
        if (CurrentTime < RangeStart || CurrentTime >= RangeEnd)
            FrameAt(Dt, NewUpdate);
    }

}

/// <summary>
/// Camera system sprite
/// </summary>
public class CameraSystemSprite : MonoBehaviour
{
    public CameraFeed Feed;
    public TextMesh NameText;

    private byte[] IncomingImage;
    private bool ImageChanged;
    private int LastID;

    private Texture2D MTex;

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Only the latest buffer is kept; frames arriving between two Updates overwrite each other,
    /// and only the last is decoded.
    /// </summary>
    void NewFrameAvailable(byte[] FD)
    {
        IncomingImage = FD;
        ImageChanged = true;
    }

    /// <summary>
    /// Stops the feed so it no longer calls back into this destroyed component.
    /// </summary>
    void OnDestroy()
    {
        if (Feed != null)
            Feed.Stop();
    }

    // Update is called once per frame
    void Update()
    {
        // 4x4 is a placeholder; LoadImage resizes the texture. The sprite is rebuilt after each
        // load because its rect is fixed to the texture size at creation.
        if ((Feed != null) && (MTex == null))
        {
            MTex = new Texture2D(4, 4);
            Image i = gameObject.GetComponent<Image>();
            i.sprite = Sprite.Create(MTex, new Rect(0, 0, MTex.width, MTex.height), new Vector3(0, 0, 0));
            Feed.Start(NewFrameAvailable);
        }

        else
        {
            if (ImageChanged == true)
            {
                MTex.LoadImage(IncomingImage);
                Image i = gameObject.GetComponent<Image>();
                i.sprite = Sprite.Create(MTex, new Rect(0, 0, MTex.width, MTex.height), new Vector3(0, 0, 0));
                ImageChanged = false;
            }
        }
    }
}

/// <summary>
/// Camera system berth code
/// </summary>
public class CameraSystemTexture : MonoBehaviour
{
    public CameraFeed Feed;
    public TextMesh NameText;
    public bool MaintainAspectRatio;

    private bool FeedRunning;
    private bool HistoricalFeed;
    private bool WasHistoricalFeed;
    private bool DataIncoming;
    private MeshRenderer MR;
    private RawImage RI;

    private ARDIHistoryPlayback Pbk;

    public RectTransform Rect;
    private Vector2 InitialAR = Vector2.zero;
    private Rect TestRect;

    private byte[] IncomingImage;
    private bool ImageChanged;
    private int LastID;
    private float FadingIn = -1;

    private Texture2D MTex;
    private int FrameCount;

    // Use this for initialization
    void Start()
    {
        try
        {
            // Requires a parent Canvas. If none is found the error is logged and Rect stays unset,
            // and the aspect-ratio block below depends on it.
            Rect = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
            TestRect = RectTransformUtility.PixelAdjustRect(GetComponent<RectTransform>(), Rect.GetComponent<Canvas>());
        }
        catch
        {
            Debug.LogError("CameraTextureSystem failed to adjust Canvas or RectTransform");
        }
    }

    public bool Playing { get { return DataIncoming; } }

    void NewFrameAvailable(byte[] FD)
    {
        IncomingImage = FD;
        ImageChanged = true;
    }

    void OnDestroy()
    {
        if (Feed != null)
        {
            Feed.Stop();
            Feed.Close();
        }

    }

    // Update is called once per frame
    void Update()
    {
        if (Pbk == null)
        {
            Pbk = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
        }

        // WasHistoricalFeed holds the last state, so each live/history transition acts once.
        // Staying historical moves the stream position every frame.
        if (FeedRunning == true)
        {
            if (Pbk.Status != ARDIHistoryPlayback.HistorianStatus.live)
                HistoricalFeed = true;
            else
                HistoricalFeed = false;

            // Changes in live/play states
            if ((WasHistoricalFeed == false) && (HistoricalFeed == true))
            {
                Feed.Stop();
                Feed.StartCameraStream(Pbk.CurrentViewTime, NewFrameAvailable);
            }

            if ((WasHistoricalFeed == true) && (HistoricalFeed == false))
            {
                Feed.Start(NewFrameAvailable);
            }

            // Update for historical feeds
            if ((WasHistoricalFeed == true) && (HistoricalFeed == true))
            {
                Feed.SetCameraStreamPos(Pbk.CurrentViewTime);
            }

            WasHistoricalFeed = HistoricalFeed;
        }

        // FadingIn is -1 before the first frame, the start time while fading, and -2 when done.
        // Brightness ramps over one second, e.g. 0.4 s in gives (0.4, 0.4, 0.4, 1).
        if (FadingIn > 0)
        {
            float UpAmount = Time.time - FadingIn;

            if (UpAmount > 1.0f)
            {
                UpAmount = 1.0f;
                FadingIn = -2;
            }

            if (MR != null)
                MR.material.color = new Color(UpAmount, UpAmount, UpAmount, 1);
            else
                RI.material.color = new Color(UpAmount, UpAmount, UpAmount, 1);
        }


        // Needs a MeshRenderer or a RawImage. The RawImage path picks live or history at once and
        // returns; the MeshRenderer path starts live, and the transition block switches later.
        if (FeedRunning == false)
        {
            MTex = new Texture2D(4, 4);
            MR = gameObject.GetComponent<MeshRenderer>();

            if (MR == null)
            {
                RI = gameObject.GetComponent<RawImage>();
                if (RI != null)
                {
                    RI.texture = MTex;
                    FeedRunning = true;

                    Debug.Log("Raw Image Size = " + RI.mainTexture.width + " x " + RI.mainTexture.height);

                    if (Pbk.Status != ARDIHistoryPlayback.HistorianStatus.live)
                    {
                        Feed.StartCameraStream(Pbk.CurrentViewTime, NewFrameAvailable);
                        HistoricalFeed = true;
                    }
                    else
                    {
                        HistoricalFeed = false;
                        Feed.Start(NewFrameAvailable);
                    }
                    return;
                }
            }
            else
                MR.material.SetTexture("_MainTex", MTex);

            // Starts black so the fade-in brightens it from the first frame.
            if (MR != null)
                MR.material.color = new UnityEngine.Color(0,0,0,1);
            else
                RI.material.color = new UnityEngine.Color(0, 0, 0, 1);

            if (Feed != null)
            {
                Feed.Start(NewFrameAvailable);
                FeedRunning = true;
            }
        }
        else
        {
            if (ImageChanged == true)
            {
                DataIncoming = true;
                MTex.LoadImage(IncomingImage);

                // Every 31st decoded frame, assets no longer referenced are unloaded.
                if (++FrameCount > 30)
                {
                    Resources.UnloadUnusedAssets();
                    FrameCount = 0;
                }

                if (FadingIn == -1)
                    FadingIn = Time.time;

                ImageChanged = false;
            }
        }

        // Example: a 1920x1080 Rect with a 640x480 texture gives AR 0.75 and WorstSquare 1440.
        // 1080 is not above that, so NewX = 1440 - 1920 = -480, and the image is inset 240 on each
        // side to 1440 wide.
        if ((MaintainAspectRatio == true) && (MTex != null) && (RI != null))
        {
            // Alter the RectTransform to maintain the aspect ratio of the texture
            float ARTexture = (float)MTex.height/(float)MTex.width;
            float ARscreen = (float)Screen.height / (float)Screen.width;

            float UseAR = ARTexture;

            float WorstSquare = UseAR * Rect.sizeDelta.x;
            RectTransform RT = GetComponent<RectTransform>();

            if (Rect.sizeDelta.y > WorstSquare)
            {
                float NewY = WorstSquare - Rect.sizeDelta.y;
                RT.offsetMin = new Vector2(0, -(NewY / 2.0f));
                RT.offsetMax = new Vector2(0, (NewY / 2.0f));
            }
            else
            {
                float NewX = (Rect.sizeDelta.y / UseAR) - Rect.sizeDelta.x;
                RT.offsetMin = new Vector2(-(NewX / 2.0f), 0);
                RT.offsetMax = new Vector2((NewX / 2.0f), 0);
            }
        }
    }
}

/// <summary>
/// Local camera service is used for testing, it loads JPG files from a nominated folder.
/// </summary>
public class LocalCameraService : CameraHost
{
    private LocalImageFeed MC;

    /// <summary>
    /// Parameters[1] is the folder and Parameters[2] an integer frame rate. Missing fields or a
    /// non-integer rate throw here.
    /// </summary>
    public bool Connect(string[] Parameters, GameObject Host)
    {
        MC = Host.AddComponent<LocalImageFeed>();
        MC.Folder = Parameters[1];
        MC.FPS = int.Parse(Parameters[2]);
        return true;
    }

    bool CameraHost.IsConnected()
    {
        return true;
    }

    /// <summary>
    /// The name is ignored; every call returns a new wrapper and feed.
    /// </summary>
    public NetworkCamera GetCamera(string S)
    {
        return new LocalCameraWrapper();
    }

    public string[] GetCameraList()
    {
        string[] r = new string[1];
        r[0] = "Couldn't Help It";
        return r;
    }

}

/// <summary>
/// Platform independent helper thing
/// </summary>
internal class LocalCameraWrapper : NetworkCamera
{
    public CameraFeed GetFeed()
    {
        return new LocalFeedWrapper();
    }
}

/// <summary>
/// A camera feed being provided by the image drawer folder
/// </summary>
public class LocalFeedWrapper : CameraFeed
{
    private bool Playback;

    public LocalFeedWrapper()
    {
    }

    public void Update(byte[] NextTexture)
    {
        FrameCallback(NextTexture);
    }

    public override void Close()
    {
    }

    public override string GetStatus()
    {
        return string.Empty;
    }

    public override bool IsPlaying()
    {
        return Playback;
    }

    public override CameraSystem.CamFeedType GetFeedType()
    {
        return CameraSystem.CamFeedType.texturesequence;
    }

    public override string GetFeedURL()
    {
        throw new System.NotSupportedException();
    }

    public override bool Start(FeedUpdate Upd = null)
    {
        // Starting without a callback keeps the one set earlier.
        if (Upd != null)
            FrameCallback = Upd;

        LocalImageFeed.instance.Register(this);
        Playback = true;
        return true; // We're local, always works!
    }

    public override bool Stop()
    {
        LocalImageFeed.instance.Unregister(this);
        Playback = false;
        return true; // We're local, will always stop
    }

    /// <summary>
    /// Has no history, so StartCameraStream on this feed never receives a batch.
    /// </summary>
    public override bool FrameAt(System.DateTime DT, HistoryFeedUpdate Upd)
    {
        return false;
    }
}
