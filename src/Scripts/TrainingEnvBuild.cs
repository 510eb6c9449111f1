using UnityEngine;
using UnityEngine.SceneManagement;

public partial class TrainingEnvBuild : MonoBehaviour
{
	void StartFade()
	{
		if (AllDone) return;
		Faded = true;
		GameObject FocusOn = null;

		if (AwaitingFade == false && Created.Count > 0)
		{
			Debug.Log("Ready for display. Item #0 is at " + Created[0].G.transform.position);
		}
		AwaitingFade = true;

		if (DSS != null && !IgnoreNoLive)
		{
			if (LoadWaitTimeout > 0 && Time.time - LoadWaitTimeout < 5)
			{
				// Only for the first 5 seconds
				if (!DSS.GotData)
				{ 
					if (DSS.Stat != DynamicServerSource.Status.Waiting && 
						DSS.Stat != DynamicServerSource.Status.Processing)
					{
						ConnectionDetails.SetMessage("Waiting For Live Data");
                        VEText.text = "Waiting for Live Data";
						WaitingForLiveData = true;
						return;
					}
				}
			}
			else if (LoadWaitTimeout > 0)
			{
				LoadWaitTimeout = -1f;
			}
		}

		AwaitingFade = false;
		ConnectionDetails.SetMessage(string.Empty);

        FadeVEUI();

        Debug.Log("Calculating Camera Speed");
		Vector2 Mins = new Vector2( float.MaxValue, float.MaxValue );
		Vector2 Maxs = new Vector2( float.MinValue, float.MinValue );
		GameObject MinHolder = null, MaxHolder = null;
		foreach (ObjectIndex OI in Created)
		{
			Vector3 V = OI.G.transform.position;

			// 1.0.9.4
			IgnorePosition P = OI.G.GetComponent<IgnorePosition>();
			if (P != null) continue;
			Identity[] IL = OI.G.GetComponentsInChildren<Identity>();
			if (IL.Length <= 1)		// If length == 1 this is an asset placement (which we need to set properly)
			{
				MeshRenderer[] MRs = OI.G.GetComponentsInChildren<MeshRenderer>();
				if (MRs.Length > 1)     // If 0 or 1 remember that the node itself also has a Mesh Renderer on it
				{
					Bounds B = MRs[0].bounds;
					for (int i = 1; i < MRs.Length; i++)
						B.Encapsulate(MRs[i].bounds);
				}
			}

			Component C;
			C = OI.G.GetComponent<DynamicPath>();
			if (C != null) continue;
			C = OI.G.GetComponent<FollowPosition>();
			if (C != null) continue;

			// 1.0.8.6 - This object is a node under a behaviour
			if (OI.G.transform.parent.parent != null)
			{
				// Behaviour node so skip it when creating BB
				continue;
			}

			if (V.x < Mins.x)
			{
				Mins.x = V.x;
				MinHolder = OI.G;
			}
			if (V.z < Mins.y)
			{
				Mins.y = V.z;
			}

			if (V.x > Maxs.x)
			{
				MaxHolder = OI.G;
				Maxs.x = V.x;
			}
			if (V.z > Maxs.y)
			{
				Maxs.y = V.z;
			}
		}

		// 1.0.9.6
		Bounds WorldBB = scriptperspective.GetAssetBounds();

		if (WorldBB.size.magnitude > 10)
		{
			Mins = WorldBB.min;
			Maxs = WorldBB.max;
		}

        Debug.Log("Total World Size: " + Mins + " / " + Maxs + " = " + (Maxs - Mins).magnitude);
        float CameraDistance = (Maxs - Mins).magnitude / SideToSideTiming;

        // 1.0.10.0
        OrbitalCamera Oc = Camera.main.transform.parent.GetComponent<OrbitalCamera>();
		if (Oc != null)
		{
			if (CameraDistance < Oc.FlightSpeed)
				Oc.FlightSpeed = CameraDistance;
		}
		{
			// 1.0.9.6 - Adjust VR parameters (based on environment MAX speed not initial!)
			if (VR.Mode == VR.VRMode.steamvr)
			{
				VRNavigation Nav = VR.Cam.transform.parent.gameObject.GetComponentInChildren<VRNavigation>();
                Nav.MaxSpeed = (Maxs - Mins).magnitude / (25.0f * Mathf.Sqrt(HumanScaling));
                Nav.MaxAcc = Nav.MaxSpeed * 1.5f;
			}
		}

		{
			// Create a default camera FOR NOW (Loading Position + View with Focus if required)
			Debug.LogWarning("Starting Fade - Checking For Focus Object");
            
            // 1.0.10.0 - Find the item to attach the camera to
            foreach (ObjectIndex ix in Created)
            {
                if (ix.ID == AroundAsset)
                {
                    FocusOn = ix.G;
                    break;
                }
            }

            {
                FocusTarget = FocusOn;

                if (FocusTarget == null)
                {
                    Debug.Log( "Unable to locate Focus asset - focusing camera on the ASSETS instead" );

					string F = "all";
					if (Created == null || Created.Count == 0)
						F = "everything";

					// 1.0.10.1 - Mask mobile objects when transitioning to their following assets
					MaskMobileBehaviours();
					if (UIPersp.ActivateDefaultCamera() == false)
					{
                        if (Reloaded == false)
						{
							if (VR.Mode == VR.VRMode.none) scriptperspective.Apply(F, "auto");
						}
						else
						{
							if (VR.Mode == VR.VRMode.none) scriptperspective.Apply(F, "auto");
						}
					}
                }
                else
                {
                    if (VR.Mode == VR.VRMode.none) scriptperspective.Apply(FocusTarget, "auto");
                }
            }

			if (VR.Mode != VR.VRMode.none)
			{
				// Deal abrupt movement - try to put the user on the ground
				Debug.Log("VR Active");
				Debug.LogWarning("SteamVR is active - adjusting camera scale and size once it is available.");
				// Get the base transform of the VR Camera
				Transform T = GetBaseTransform(VR.Cam.transform);

				VRRestoreLost Lost = T.gameObject.GetComponent<VRRestoreLost>();

				Lost.enabled = true;
				Lost.EnvironmentSize = EnvBoundSize;
				Lost.EnvironmentMin = EnvBoundMin;
				Lost.FlipY = InvertY;
				Lost.Height = HumanScaling * 35;
			}

			AdvancedLOD.GlobalRefresh();
			foreach (ObjectIndex OI in Created)
			{
				AddBaseCollider(OI.G);
			}

			FadeIn = Time.time;
			AllDone = true;
			AwaitingFade = false;

			StartCoroutine(LoadTags());

			if (AutoScript != null && AutoScript != string.Empty)
			{
				DisplayUI DU = Camera.main.GetComponent<DisplayUI>();
				DU.RunWebScript(AutoScript);
			}
		}
	}


	// Objects with a Follow Position are dynamic objects they CANNOT be
	// used to locate the parent environment
	void MaskMobileBehaviours()
	{
		foreach (BehaviourDetails B in Behaviours)
		{
			string T = B.Name;
			GameObject G = null;

			foreach (ObjectIndex Ox in Created)
			{
				if (Ox.ID == B.TargetAsset)
				{
					G = Ox.G;
					break;
				}
			}

			if (G == null)
			{
				if (B.TargetAsset == 0)
				{
					// 1.0.10.1 - Can modify the Environment
					Debug.Log("Applying Environmental Behaviours");
					G = Environment;
				}
				else
				{
					continue;
				}
			}
				

			switch (T)
			{
			case "FollowARelationship":
			case "FollowParent":
			case "FollowPosition":
				IgnorePosition IPX = G.GetComponent<IgnorePosition>();
				if (IPX == null)
				{
					G.AddComponent<IgnorePosition>();
				}
				break;
			}
		}
	}

	Collider FindChildCollider(GameObject G)
	{
		// Find the top most collider in this hierarchy
		foreach (Transform T in G.transform)
		{
			if (T.gameObject.GetComponent<Identity>() == null)
			{
				Collider Cd = T.gameObject.GetComponent<Collider>();
				if (Cd != null) return Cd;
			}
		}

		// Not directly ples - try another level down
		foreach (Transform T in G.transform)
		{
			Collider C = FindChildCollider(T.gameObject);
			if (C != null) return C;
		}

		return null;
	}

	void OnGUI()
	{
		// Ignore the status of the connection for a few frames until it gets setup properly!
		bool WebOk = true;
		if (Established == false)
		{
			if (DSS == null) 
			{
				// Will use JSON on startup
				WebOk = false;
			}
			else
			{
				if (DSS.Subscribed == false && DSS.DataList.Count > 0)
				{
					WebOk = false;
				}
				else
				{
					Established = true;
				}
			}
		}
		
		// Still loading stuff to the scene - if initialised display the
		// 'Loading' Message

		if (Complete == false)
		{
			if (ObjectsPresent.Count > InitialTotal)
			{
				InitialTotal = ObjectsPresent.Count;
			}

			if (Initialised == false)
			{
				GUI.Label(new Rect(40, Screen.height - 30, Screen.width - 40, 60), "Connecting...");
				return;
			}

			if (ObjectsPresent.Count == 0)
			{
				if (PassOne)
				{
					if (Reloaded == false)
        			{
						ConnectionDetails.SetMessage("Loading Assets");
	                    VEText.text = "Loading Assets";
        			}
					else
					{
	                    VEText.text = "Loading Assets";
					}
				}
				else
				{
					if (Reloaded == false)
        			{
						ConnectionDetails.SetMessage("Building Objects");
	                    VEText.text = "Building Objects";
        			}
					else
					{
	                    VEText.text = "Building Objects";
					}
				}

				GUI.Label(new Rect(40, Screen.height - 30, Screen.width - 40, 20), "Downloading Details");
			}
			else
			{
				PassOne = false;
				if (Reloaded == false)
        		{
					ConnectionDetails.SetMessage("Downloading Assets");
        		}

				GUI.Label(new Rect(40, Screen.height - 75, Screen.width - 40, 20), "Downloading Objects ( " + ObjectsPresent.Count + " / " + InitialTotal + " )");
				// Progress...
				float Progress = 1 - ((float)ObjectsPresent.Count/(float)InitialTotal);
				
				Rect Border = new Rect(40, Screen.height - 45, Screen.width - 80, 20);
				GUI.DrawTexture(Border, White);
				Rect NewBorder = new Rect(Border.x + 2, Border.y + 2, Border.width - 4, Border.height - 4);
				GUI.DrawTexture(NewBorder, Black);
				NewBorder = new Rect(NewBorder.x, NewBorder.y, NewBorder.width * Progress, NewBorder.height);
				GUI.DrawTexture(NewBorder, White);
			}
			return;
		}
	}
}
