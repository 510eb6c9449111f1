/*
 * Shows a named camera feed on a panel beside a followed transform, fading it by viewing angle and
 * by how close the main camera is to a point in front of the panel, and stops or resumes the feed
 * by that distance. Start and Update both try to fetch the feed from CameraSystem and attach a
 * CameraSystemTexture to the Value renderer. The main camera is only cached once CameraSystem
 * exists, and until then Update returns early. During history playback the feed is seeked to the
 * playback time instead of played live.
 */
using UnityEngine;
using System;

public class FaderBillboardVideo : MonoBehaviour
{
	public string VideoFeedName = string.Empty;
	public MeshRenderer BG;
	public MeshRenderer Value;
	public Transform Follow;
	public string Style = "normal";
	public float SweetSpotOffset = 2.0f;
	public string Title = string.Empty;
	public Vector3 Offset = new Vector3(1.0f, 0.0f, 0.0f);
	Quaternion InitialObjectRotation = Quaternion.identity;
	public bool UseSweetSpot = true;
	float LastPerc = 0.0f;
	SharedVariable V;
	CameraFeed Feed;
	Camera MainCam;
	public Material StandardVid;
	public Material BWVid;
	DateTime LastDate = DateTime.MinValue;
	float Amount = 0.0f;
	CameraSystemTexture Tex;
	bool WasHistory = false;

	void Start()
	{
		if (Follow != null)
		{
			InitialObjectRotation = Follow.localRotation;
			transform.position = Follow.transform.position - Offset;

			Vector3 O  = new Vector3(Offset.x, 0.0f, Offset.z);

			Quaternion R = Quaternion.LookRotation(Follow.transform.TransformVector(O), Vector3.up);
			transform.rotation = R * Quaternion.Euler(90.0f, 90.0f, 0.0f);
		}

		if (Feed == null && CameraSystem.instance != null)
		{
			Feed = CameraSystem.instance.GetFeed(VideoFeedName);

			if (Feed != null)
			{
				Tex = Value.gameObject.AddComponent<CameraSystemTexture>();
				Tex.Feed = Feed;
			}
			MainCam = Camera.main;
		}

		float Perc = 0.0f;

		BG.material.SetColor("_TintColor", new Color(0.0f, 0.0f, 0.0f, Perc * 0.5f));

		// The bw style uses the BWVid material and keeps the background hidden.
		Material[] M = { StandardVid };

		if (Style == "bw")
		{
			M[0] = BWVid;
		}

		Value.materials = M;
		Value.material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, Perc));

		if (Style == "bw")
		{
			BG.enabled = false;
		}
	}


	void Update()
	{
		// Work out Distance from main camera
		float Distance = 0.0f;

		Vector3 SweetSpot = transform.position + (transform.forward * SweetSpotOffset);

		if (Feed == null && CameraSystem.instance != null)
		{
			Feed = CameraSystem.instance.GetFeed(VideoFeedName);

			if (Feed != null)
			{
				Tex = Value.gameObject.AddComponent<CameraSystemTexture>();
				Tex.Feed = Feed;
			}
			MainCam = Camera.main;

			if (Style == "bw")
			{
				BG.enabled = false;
			}
		}

		if (MainCam != null)
		{
			Vector3 D = MainCam.transform.position - gameObject.transform.position;
			Distance = D.magnitude;
		}
		else
		{
			return;
		}

		if (Follow != null)
		{
			Quaternion Store = Follow.localRotation;
			// Resetting to the stored local rotation keeps the screen's own spin out of the offset
			// direction; the real rotation is restored afterwards.
			Follow.localRotation = InitialObjectRotation; // We don't want to pick up any rotation of the screen
			transform.position = Follow.position + Offset;
			Vector3 O = Offset;
			O = Follow.transform.TransformVector(O);
			// Negating the absolute x and z and dropping y gives a level look direction whatever
			// the offset's signs.
			Quaternion R = Quaternion.LookRotation(new Vector3(-Mathf.Abs(O.x), 0.0f, -Math.Abs(O.z)), Vector3.up);
			transform.rotation = R * Quaternion.Euler(90.0f, 90.0f, 0.0f);
			Follow.localRotation = Store;
		}

		// Uses -forward, so Angle is 0 when the camera looks along the panel's forward axis; the
		// fade thresholds match the image billboard.
		float Angle = 180.0f - (Mathf.Acos(Vector3.Dot(MainCam.transform.forward, -transform.forward)) * Mathf.Rad2Deg);

		float Perc = 1.0f;

		if (Angle > 10.0f)
		{
			Perc = 1.0f - ((Angle - 10) / 20.0f);
		}

		if (UseSweetSpot == true)
		{
			Distance = (MainCam.transform.position - SweetSpot).magnitude;

			// The sweet spot caps opacity by distance: 4 units away caps it at 0.6, and 10 or more
			// hides the panel.
			if (Distance < 10.0f)
			{
				if (Perc > 1.0f - (Distance / 10.0f))
				{
					Perc = 1.0f - (Distance / 10.0f);
				}
			}
			else
			{
				Perc = 0.0f;
			}
		}

		if (Perc > 0.0f)
		{
			if (Perc != LastPerc)
			{
				LastPerc = Perc;
				BG.material.SetColor("_TintColor", new Color(0.0f, 0.0f, 0.0f, Perc * 0.5f));
				Value.material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, Perc));
			}
		}
		if (Perc <= 0.0f)
		{
			if (Value.enabled == true)
			{
				BG.enabled = false;
				Value.enabled = false;
			}
			// A hidden panel forces the distance past 40 so the feed below is stopped.
			Distance = 9999.0f;
		}
		else if (Value.enabled == false)
		{
			if (Style != "bw")
			{
				BG.enabled = true;
			}
			Value.enabled = true;
		}

		//video stream distance check
		if (Feed != null)
		{
			// With the sweet spot this is the sweet-spot distance, otherwise the camera-to-panel
			// distance.
			if (Distance > 40)
			{
				if (Feed.IsPlaying())
				{
					Debug.Log("Stopping Video Feed Playback due to Visibility Issues");
					Feed.Stop();
				}
			}
			else if (TimeControlUI.Instance.ARDIPlaybackEngine.Status == ARDIHistoryPlayback.HistorianStatus.playback)
			{
				if (LastDate != TimeControlUI.Instance.ARDIPlaybackEngine.CurrentViewTime)
				{
					Feed.SetCameraStreamPos(TimeControlUI.Instance.ARDIPlaybackEngine.CurrentViewTime);
					LastDate = TimeControlUI.Instance.ARDIPlaybackEngine.CurrentViewTime;
				}
			}
			else if (!Feed.IsPlaying())
			{
				Debug.Log("Resuming Video Feed");
				Feed.Start(null);
				// Clearing LastDate makes the next playback frame seek even if its time matches
				// the last one.
				LastDate = DateTime.MinValue;
			}
		}
	}
}
