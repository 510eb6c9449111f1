/*
 * Finishes a built environment once its assets have loaded. StartFade may wait briefly for live
 * data, then measures how wide the placed objects spread across x and z and uses that to set
 * camera, walk and VR navigation speeds. It then points the camera at a focus asset or at all
 * assets, sets up VR, video feeds, the scene, lighting and collaboration, and sets AllDone so
 * later calls return at once. MaskMobileBehaviours adds IgnorePosition to follow-type assets, and
 * StartFade's extent loop then skips them. OnGUI shows connection and download progress until
 * Complete is set.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;
using UnityEngine.UI;

public partial class OptimisedEnvBuild : MonoBehaviour {

    private void StartFade()
    {
        // Once AllDone is set at the end of a full run, further calls do nothing.
        if (AllDone) return;

        Faded = true;
        GameObject Closest = null;
        // AwaitingFade stays true when a call returns early to wait for live data, so this log
        // appears only once. The empty catch swallows the error when Created has no entries.
        if (!AwaitingFade)
        {
			try
			{
            	Debug.Log("Ready for display. Item #0 is at " + Created[0].G.transform.position);
			}
			catch
			{
			}
        }
        AwaitingFade = true;

        if (DSS != null && !IgnoreNoLive)
        {
            // The live-data wait lasts at most 5 seconds after LoadWaitTimeout. For example, with
            // LoadWaitTimeout 100, a call at time 103 still waits, while a call at 106 sets it to
            // -1 so later calls no longer wait.
            if (LoadWaitTimeout > 0 && Time.time-LoadWaitTimeout<5)
            {
                if (!DSS.GotData)
                {
                    ConnectionDetails.SetMessage("Waiting For Live Data");
                    VEText.text = "Waiting for Live Data";
                    WaitingForLiveData = true;
                    return;
                }
            }
            else if (LoadWaitTimeout>0)
            {
                LoadWaitTimeout = -1;
            }
        }

        // Reached when live data has arrived, or no wait applies, or the wait has timed out.
        AwaitingFade = false;

        ConnectionDetails.SetMessage("");
        FadeVEUI();

        Debug.Log("Calculating Camera Speed");

        // Starting at the extreme float values lets the first position replace both bounds. The y
        // component of these Vector2s holds world z.
        Vector2 WorldMin = new Vector2(Single.MaxValue, Single.MaxValue), WorldMax = new Vector2(Single.MinValue, Single.MinValue);
        GameObject MinLink = null, MaxLink = null;
        foreach (ObjectIndex O in Created)
        {
            // Bound objects are skipped here; their extent comes from GetAssetBounds below.
            if (O.Bound) continue;
            Vector3 Position = O.G.transform.position;

            IgnorePosition Trump = O.G.GetComponent<IgnorePosition>();
            if (Trump != null) continue;

            Identity[] Children = O.G.GetComponentsInChildren<Identity>();
            if (Children.Length <= 1)// Only one asset so it's in itself
            {
                MeshRenderer[] Renders = O.G.GetComponentsInChildren<MeshRenderer>();
                if (Renders.Length > 1)
                {
                    Bounds B = Renders[0].bounds;
                    for (int i = 1; i < Renders.Length; i++)
                    {
                        B.Encapsulate(Renders[i].bounds);
                    }
                }
            }

            // Don't calculate using anything that is a dynamic path
            MonoBehaviour PossibleDynamicPath = O.G.GetComponent<DynamicPath>();
            if (PossibleDynamicPath != null) continue;

            // Or a mobile
            PossibleDynamicPath = O.G.GetComponent<FollowPosition>();
            if (PossibleDynamicPath != null) continue;

            // Nor anything nested really deep in the hierarchy
            if (O.G.transform.parent.parent != null) continue;

            // MinLink and MaxLink record the objects at the lowest and highest x.
            if (Position.x < WorldMin.x)
            {
                WorldMin.x = Position.x;
                MinLink = O.G;
            }
            if (Position.z < WorldMin.y)
            {
                WorldMin.y = Position.z;
            }
            if (Position.x > WorldMax.x)
            {
                MaxLink = O.G;
                WorldMax.x = Position.x;
            }
            if (Position.z > WorldMax.y)
            {
                WorldMax.y = Position.z;
            }
        }

        // But we can use the asset manager to probe the Max and Min X,Y,Z values of the bound objects
        Bounds Extended = scriptperspective.GetAssetBounds();
        // When the asset bounds have a diagonal over 10 units, they replace the extents gathered
        // by the loop.
        if (Extended.size.magnitude > 10)
        {
            WorldMin = new Vector2(Extended.min.x, Extended.min.z);
            WorldMax = new Vector2(Extended.max.x, Extended.max.z);
        }

        Debug.Log("Total World Size: " + WorldMin + " / " + WorldMax + " = " + (WorldMax - WorldMin).magnitude);

        // Speed is set so that crossing the world's x/z diagonal takes SideToSideTiming seconds.
        // For example, a 200-unit diagonal with a timing of 20 gives 10, and the floor keeps it at
        // least 1. The orbital camera's speed is only ever lowered, never raised.
        float Spd = (WorldMax - WorldMin).magnitude / SideToSideTiming;
        if (Spd < 1) Spd = 1;
        OrbitalCamera OC = UnityEngine.Camera.main.transform.parent.GetComponent<OrbitalCamera>();
        if (OC != null)
        {
            if (Spd < OC.FlightSpeed)
            {
                OC.FlightSpeed = Spd;
            }
        }
        if (IglooController != null)
        {
            // With Spd 10, walking speed becomes 40 and running speed 80.
            IglooController.WalkSpeed = Spd * 4;       // No one walks SO fast...
            IglooController.RunSpeed = Spd * 8;
        }

        if (VR.Mode == VR.VRMode.steamvr)
        {
            VRNavigation Nav = VR.Cam.transform.parent.gameObject.GetComponentInChildren<VRNavigation>();
            // For example, a 200-unit diagonal with HumanScaling 4 gives MaxSpeed 200 / (25 * 2) =
            // 4, and MaxAcc 6.
            Nav.MaxSpeed = (WorldMax - WorldMin).magnitude / (25 * Mathf.Sqrt(HumanScaling));
            Nav.MaxAcc = Nav.MaxSpeed * 1.5f;
        }


        Debug.LogWarning("Starting Fade - Checking For Focus Object");
        // To Focus the camera the object will
        // be separate from the others
        foreach (ObjectIndex I in Created)
        {
            // The first created object whose ID equals AroundAsset becomes the focus.
            if (I.ID == AroundAsset)
            {
                Closest = I.G;
                break;
            }
        }

        FocusTarget = Closest;

        if (FocusTarget == null)
        {
            Debug.Log("Unable to locate Focus asset - focusing camera on the ASSETS instead");
            string LimitTo = "all";
            // With no created objects, the perspective is applied to "everything" instead of
            // "all".
            if (Created == null || Created.Count == 0) LimitTo = "everything"; 
            MaskMobileBehaviours();
            bool PerspOn = false;
            // An exception from ActivateDefaultCamera counts as no default camera being activated.
            try
            {
                PerspOn = UIPersp.ActivateDefaultCamera();
            }
            catch { }

            // The automatic perspective is applied only without a default or alternate camera, and
            // only when no VR mode is active.
            if (!PerspOn && !VRCameraState.AlternateCamera)
            {
                if (!Reloaded)
                {
                    if (VR.Mode == VR.VRMode.none)
                    {
                        scriptperspective.Apply(LimitTo, "auto");
                    }
                }
                else
                {
                    if (VR.Mode == VR.VRMode.none)
                    {
                        scriptperspective.Apply(LimitTo, "auto");
                    }
                }
            }
        }
        else
        {
            if (VR.Mode == VR.VRMode.none)
            {
                scriptperspective.Apply(FocusTarget, "auto");
            }
        }

        // No need to bother with this at all if there are no VR modes around
        if (VR.Mode != VR.VRMode.none)
        {
            Debug.Log("VR Active");
            bool SteamActive = true;
            if (SteamActive)
            {
                Debug.LogWarning("SteamVR is active - adjusting camera scale and size once it is available.");
                // The environment bounds, the Y flip and a height of 35 times HumanScaling go to
                // VRRestoreLost, which is enabled to adjust the rig.
                Transform Base = GetBaseTransform(VR.Cam.transform);
                VRRestoreLost Restoration = Base.gameObject.GetComponent<VRRestoreLost>();
                Restoration.enabled = true;
                Restoration.EnvironmentSize = EnvBoundSize;
                Restoration.EnvironmentMin = EnvBoundMin;
                Restoration.FlipY = InvertY;
                Restoration.Height = HumanScaling * 35;
            }
            else
            {
                VR.Cam.transform.parent.parent.localScale = new Vector3(HumanScaling, HumanScaling, HumanScaling);

                Transform Base = GetBaseTransform(VR.Cam.transform);
                Base.position = EnvBoundMin + EnvBoundSize / 2;
            }
        }

        ARDIServer MyServer = DataCore.GetCore().GetComponent<ARDIServer>();

        // Every service named "videofeed" connects the camera system. If there are several, the
        // last one's connect string is the one left in ConnectString.
        foreach (ARDIServer.Service S in MyServer.Services)
        {
            if (S.Name == "videofeed")
            {
                string ConnectString = S.Parameters["connect"];
                Debug.Log("Video Feed Detected: Connecting to " + ConnectString);
                CameraSystem CS = DataCore.GetCore().GetComponent<CameraSystem>();
                if (CS != null) 
                {
                    CS.ConnectString = ConnectString;
                    CS.Connect(ConnectString);
                    CS.enabled = true;
                    UIPersp.CamerasPresent = true;
                }
            }
        }

        ThreeSixtyBuilder.BuildScene(LoadingDoc);

        // The light sits above the asset bounds' centre by a sixth of the diagonal, with a range
        // of twice the diagonal. A 60-unit diagonal gives 10 units up and a range of 120.
        if (!LightingSet)
        {
            Bounds B = scriptperspective.GetAssetBounds();
            Lightbulb.transform.position = B.center + Vector3.up * (B.size.magnitude / 6);
            Lightbulb.GetComponent<Light>().range = B.size.magnitude * 2;
        }

        AdvancedLOD.GlobalRefresh();

        Debug.Log("About to enable ARDI Collaboration System");
        CollabUI.ARDIServer = MyServer.WebURL;
        // The stored "ARDICollabUser" preference is used, falling back to the machine name.
        CollabUI.UpdateUsername(PlayerPrefs.GetString("ARDICollabUser", System.Environment.MachineName));
        CollabUI.enabled = true;
        Debug.Log("ARDI Collaboration System enabled");

        // Each created object gets a base collider.
        foreach (ObjectIndex I in Created)
        {
            AddBaseCollider(I.G);
        }

        // FadeIn records when the scene was revealed.
        FadeIn = Time.time;
        AllDone = true;
        AwaitingFade = false;

        StartCoroutine(LoadTags());

        // A non-empty AutoScript is run through the main camera's DisplayUI once setup is
        // finished.
        if (AutoScript != null && AutoScript != string.Empty)
        {
            DisplayUI DU = Camera.main.GetComponent<DisplayUI>();
            DU.RunWebScript(AutoScript);
        }
    }

    /// <summary>
    /// Each behaviour is matched to its target asset by ID. A TargetAsset of 0 with no match falls
    /// back to the Environment object, and any other unmatched target is skipped. Follow-type
    /// behaviours get a single IgnorePosition component, so StartFade's extent loop leaves moving
    /// assets out of the world size.
    /// </summary>
    void MaskMobileBehaviours()
    {
        foreach (BehaviourDetails BD in Behaviours)
        {
            GameObject On = null;
            foreach (ObjectIndex O in Created)
            {
                if (O.ID == BD.TargetAsset)
                {
                    On = O.G;
                    break;
                }
            }

            if (On == null)
            {
                if (BD.TargetAsset == 0)
                {
                    Debug.Log("Applying Environmental Behaviours");
                    On = Environment;
                }
                else
                {
                    continue;
                }
            }

            switch (BD.Name)
            {
                case "FollowARelationship":
                case "FollowParent":
                case "FollowPosition":
                    IgnorePosition PossibleTrump = On.GetComponent<IgnorePosition>();
                    if (PossibleTrump == null)
                    {
                        On.AddComponent<IgnorePosition>();
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// First checks the direct children, skipping any child that has its own Identity. It then
    /// recurses into every child in order, including those with an Identity, and returns the first
    /// collider found, or null if there is none.
    /// </summary>
    Collider FindChildCollider(GameObject G)
    {
        foreach (Transform T in G.transform)
        {
            if (T.gameObject.GetComponent<Identity>() != null) continue;
            Collider C = T.gameObject.GetComponent<Collider>();

            if (C != null) return C;
        }

        foreach (Transform T in G.transform)
        {
            Collider C = FindChildCollider(T.gameObject);

            if (C != null) return C;
        }

        return null;
    }

    void OnGUI()
    {
        // Established becomes true once DSS exists and is either subscribed or has an empty
        // DataList; after that it is no longer re-checked.
        if (!Established)
        {
            if (DSS == null) Established = false;
            else if (!DSS.Subscribed && DSS.DataList.Count > 0)
                Established = false;
            else
            {
                Established = true;
            }
        }

        if (!Complete)
        {
            // InitialTotal tracks the largest number of objects seen outstanding, so progress is
            // measured against that peak.
            if (ObjectsPresent.Count > InitialTotal) InitialTotal = ObjectsPresent.Count;

            if (!Initialised)
            {
                GUI.Label(new Rect(40, Screen.height - 30, Screen.width - 40, 60), "Connecting...");
                return;
            }

            // PassOne tells the first stage ("Loading Assets") from the later one ("Building
            // Objects"). It is cleared once outstanding objects appear.
            if (ObjectsPresent.Count == 0)
            {
                if (PassOne)
                {
                    if (!Reloaded)
                    {
                        ConnectionDetails.SetMessage("Loading Assets");
                    }
                    VEText.text = "Loading Assets";
                }
                else
                {
                    if (!Reloaded)
                    {
                        ConnectionDetails.SetMessage("Building Objects");
                    }
                    VEText.text = "Building Objects";
                }
                GUI.Label(new Rect(40, Screen.height - 30, Screen.width - 40, 20), "Downloading Details");
            }
            else
            {
                PassOne = false;
                if (!Reloaded)
                {
                    ConnectionDetails.SetMessage("Downloading Assets");
                }
                GUI.Label(new Rect(40, Screen.height - 75, Screen.width - 40, 20), "Downloading Objects ( " + ObjectsPresent.Count + " / " + InitialTotal + " )");
                // Pct is the fraction already downloaded. For example, a peak of 40 with 10 still
                // outstanding gives 1 - 10/40 = 0.75.
                float Pct = 1 - (float)ObjectsPresent.Count / InitialTotal;

                // The bar is a white border with a black interior inset by 2 pixels, and a white
                // fill Pct of the interior wide.
                Rect Border = new Rect(40, Screen.height - 45, Screen.width - 80, 20);
                GUI.DrawTexture(Border, White);

                Rect Holder = new Rect(Border.x + 2, Border.y + 2, Border.width - 4, Border.height - 4);
                GUI.DrawTexture(Holder, Black);

                Holder = new Rect(Holder.x, Holder.y, Holder.width * Pct, Holder.height);
                GUI.DrawTexture(Holder, White);
                // The same fraction is reported to ConnectionDetails.
                ConnectionDetails.SetPercentage(Pct);
            }
        }
    }

}
