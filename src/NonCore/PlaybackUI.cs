/*
 * Replays recorded data into the interaction system, driven by keys and a clickable on-screen
 * timeline. Start reads a batch XML file into a ViewConfig. Pressing R opens the recording and
 * scans it once for its first and last timestamps. Each frame, UpdateHistoryData then advances
 * Elapsed by frame time times PlaySpeed, moves HistoryA to its start plus Elapsed and pushes the
 * mapped field values. In differential mode a second history B runs at Elapsed plus
 * HistoryBOffset, and the values pushed are A minus B. Escape first leaves differential mode, then
 * history mode.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;

public class PlaybackUI : MonoBehaviour, EscapableAction
{
	public enum HistoryRunMode
	{
		none, normal, differential
	};

	public Texture2D TimelinePointerA;
	public Texture2D TimelinePointerB;

	/// <summary>
	/// EnableHistoryMode appends Config.Filename and ".txt" directly to this, so it must end with a
	/// path separator.
	/// </summary>
	public string BaseDirectory = @"c:\FENRIREL\Data\";
	public int Span = 1440;
	public Material DifferentialMaterial;
	public GameObject Simulator;
	public GUISkin HistorySkin;

	Historian.InterHistory HistoryA;
	Historian.InterHistory HistoryB;
	Historian.HistoryProvider HPA;
	Historian.HistoryProvider HPB;

	/// <summary>
	/// HistoryA's time is rebuilt every frame from this anchor plus Elapsed rather than
	/// accumulated, so a seek only has to change Elapsed.
	/// </summary>
	private DateTime HistoryAStartPoint;
	/// <summary>
	/// Seconds of recording time since the start, already scaled by PlaySpeed.
	/// </summary>
	private float Elapsed;
	/// <summary>
	/// Seconds that B leads (positive) or trails A; B sits at HistoryAStartPoint + Elapsed +
	/// HistoryBOffset.
	/// </summary>
	private float HistoryBOffset;
	public float PlaySpeed = 1.0f;
	public HistoryRunMode HistoryMode;

	private DateTime StartPoint;
	private DateTime EndPoint;
	private ViewConfig Config;
	private string SpeedDesc = "Normal Speed";

	private bool ButtonsShown;
	private bool AnyButtons;

	private float[] SpeedSequence;
	private string[] SpeedSequenceName;
	/// <summary>
	/// Maps each target property name to a column index in HPA.Fields; it is filled on the first
	/// UpdateHistoryData call.
	/// </summary>
	private Dictionary<string, int> HistoryLink = new Dictionary<string, int>();

	/// <summary>
	/// Hold the speed and label in use before a P pause, so a second P restores them.
	/// </summary>
	private string OldPlayDesc;
	private float OldPlaySpeed;

	void Start()
	{
		LoadBatchFile("c:\\FENRIREL\\Furnace\\Furnace.bxml");
		Initialise();
	}

	void Initialise()
	{
		// PlaySpeedUp and PlaySpeedDown step along this ladder. The exact float comparisons there
		// work because PlaySpeed is assigned from these same entries.
		SpeedSequence = new float[8];
		SpeedSequenceName = new string[8];

		SpeedSequence[0] = 0.5f;
		SpeedSequenceName[0] = "Half Speed";

		SpeedSequence[1] = 1.0f;
		SpeedSequenceName[1] = "Normal Speed";

		SpeedSequence[2] = 2.0f;
		SpeedSequenceName[2] = "Double Speed";

		SpeedSequence[3] = 10.0f;
		SpeedSequenceName[3] = "1s = 10s";

		SpeedSequence[4] = 60.0f;
		SpeedSequenceName[4] = "1s = 1m";

		SpeedSequence[5] = 600.0f;
		SpeedSequenceName[5] = "1s = 10m";

		SpeedSequence[6] = 1800.0f;
		SpeedSequenceName[6] = "1s = 30m";

		SpeedSequence[7] = 3600.0f;
		SpeedSequenceName[7] = "1s = 1h";

	}

	/// <summary>
	/// Reads only the root's direct children. For file, only the base name without directory or
	/// extension is kept. Granularity must parse as an integer, and each mapping element needs both
	/// from and to attributes.
	/// </summary>
	void LoadBatchFile(string S)
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(S);

		ViewConfig Bc = new ViewConfig();

		List<Mapping> mappings = new List<Mapping>();

		foreach (XmlNode N in doc.DocumentElement.ChildNodes)
		{
			if (N.Name == "name")
			{
				Bc.Name = N.InnerText;
			}
			if (N.Name == "file")
			{
				Bc.Filename = Path.GetFileNameWithoutExtension(N.InnerText);
			}
			if (N.Name == "granularity")
			{
				Bc.Granularity = Int32.Parse(N.InnerText);
			}

			if (N.Name == "mapping")
			{
				string From = N.Attributes["from"].InnerText;
				string To = N.Attributes["to"].InnerText;

				Mapping M = new Mapping();
				M.FromTag = From;
				M.ToProperty = To;
				mappings.Add(M);
			}
		}

		Bc.DataMapping = mappings.ToArray();

		Config = Bc;

	}
	
	// Update is called once per frame
	void Update()
	{
		{
			// Entering history mode also registers with Escapable, so Esc can later leave it
			// through Escaped.
			if (Input.GetKeyDown(KeyCode.R))
			{
				if (HistoryMode == HistoryRunMode.none)
				{
					Escapable.AddEscapable(this, true);
					EnableHistoryMode();
				}
				else
				{
					DisableHistoryMode();
				}
			}

			if (HistoryMode != HistoryRunMode.none)
			{
				if (Input.GetKeyDown(KeyCode.E))
					PlaySpeedUp();

				if (Input.GetKeyDown(KeyCode.Q))
					PlaySpeedDown();

				if (Input.GetKeyDown(KeyCode.P))
				{
					// Pausing saves the current speed and label so that unpausing restores them.
					if (PlaySpeed != 0.0f)
					{
						this.OldPlaySpeed = PlaySpeed;
						this.OldPlayDesc = SpeedDesc;
						PlaySpeed = 0.0f;
						SpeedDesc = "Paused";
					}
					else
					{
						PlaySpeed = this.OldPlaySpeed;
						SpeedDesc = this.OldPlayDesc;
					}
				}
			}
			if (HistoryMode != HistoryRunMode.none)
			{
				// This runs even while paused, so the values keep being pushed while Elapsed
				// stands still.
				UpdateHistoryData();
			}
		}
	}

	void OnGUI()
	{
		if (HistoryMode != HistoryRunMode.none)
		{
			if (!ButtonsShown)
			{
				GUI.skin = HistorySkin;

				if (HistoryMode == HistoryRunMode.normal)
				{
					GUI.Label(new Rect(Screen.width - 150, 10, 150, 25), HistoryA.CurrentTime.ToString());
					GUI.Label(new Rect(Screen.width - 150, 30, 150, 30), SpeedDesc);
				}
				else
				{
					GUI.Label(new Rect(Screen.width - 150, 8, 150, 25), HistoryA.CurrentTime.ToString());
					GUI.Label(new Rect(Screen.width - 150, 25, 150, 25), "vs " + HistoryB.CurrentTime.ToString());
					GUI.Label(new Rect(Screen.width - 150, 40, 150, 25), SpeedDesc);
				}


				// The bar starts at x=10 and leaves 170 px on the right for the time and speed
				// labels.
				Rect L = new Rect(10, 10, Screen.width - 180, 15);
				GUI.Box(L, string.Empty, GUI.skin.GetStyle("Timeline"));

				if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
				{
					// Input.mousePosition has its origin at the bottom-left, while GUI rects use
					// the top-left, so y is flipped first.
					if (L.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
					{
						// Fraction along the bar. With a 1180 px screen the bar is 1000 px wide; a
						// click at x=510 gives 0.5, and for a 7200 s recording that seeks to 3600
						// s.
						float P = (Input.mousePosition.x - 10) / L.width;
						var TS = this.EndPoint.Subtract(this.StartPoint);
						float Rs = (float)TS.TotalSeconds;

						if (Input.GetKey(KeyCode.LeftShift) || Input.GetMouseButtonDown(1))
						{
							// A shift-click or right-click places B at the clicked time by
							// choosing the offset so that Elapsed + offset equals it. If B already
							// exists, only the offset changes.
							HistoryBOffset = (Rs * P) - Elapsed;

							if (HistoryMode == HistoryRunMode.normal)
							{
								// Enable B
								HistoryMode = HistoryRunMode.differential;
								HPB = new Historian.TDHistoryProvider();
								// B reads the same recording as A through its own provider.
								HPB.Open(HPA.Address);

								HistoryB = new Historian.InterHistory(HPB);
								HistoryB.Granularity = HistoryA.Granularity;

								HistoryB.CurrentTime = HistoryB.CurrentTime.AddSeconds((double)Elapsed + (double)HistoryBOffset);
								HistoryB.Begin();

								DisplayModeBase Dmb = this.GetComponent<DisplayModeBase>();
								Dmb.Differential = true;
								Escapable.AddEscapable(this, true);
							}
						}
						else
						{
							if (HistoryMode == HistoryRunMode.differential)
							{
								// A plain click moves A but keeps B's absolute time. With Elapsed
								// 100 and offset 50, B is at 150; a click at 400 gives offset
								// -250, so B stays at 150.
								var OldDelta = Elapsed + HistoryBOffset;
								Elapsed = (Rs * P);
								this.HistoryBOffset = OldDelta - this.Elapsed;
							}
							else
								Elapsed = (Rs * P);

							// Seeking resumes a paused playback, including the pause set on
							// reaching the end, at normal speed.
							if (this.PlaySpeed == 0)
							{
								this.PlaySpeed = 1;
								SpeedDesc = "Normal Speed";
							}
						}
					}
				}
				var ETS = this.EndPoint.Subtract(this.StartPoint);
				float ERs = (float)ETS.TotalSeconds;

				float Rp;

				var CTS = this.HistoryA.CurrentTime.Subtract(this.StartPoint);
				Rp = (float)CTS.TotalSeconds / (ERs);
				// The 10 px pointer starts 5 px left of its position, so it is centred on the
				// bar's 10 px origin.
				Rect Rr = new Rect(5 + ((Screen.width - 180) * Rp), 25, 10, 20);

				GUI.DrawTexture(Rr, TimelinePointerA);

				if (HistoryMode == HistoryRunMode.differential)
				{
					Rp = (float)HistoryB.CurrentTime.Subtract(StartPoint).TotalSeconds / ERs;
					Rr = new Rect(5 + ((Screen.width - 180) * Rp), 25, 10, 20);
					GUI.DrawTexture(Rr, TimelinePointerB);
				}
			}
		}

		// ButtonsShown takes effect from the next OnGUI call, where it hides the whole overlay.
		if (AnyButtons)
			ButtonsShown = true;
		else
			ButtonsShown = false;
	}

	void PlaySpeedUp()
	{
		// The loop stops one short of the end so i+1 stays in range. From 3600 or from any speed
		// off the ladder, the speed doubles instead; 3600 becomes 7200, labelled "7200x Normal".
		for (int i = 0; i < SpeedSequence.Length - 1; i++)
		{
			if (PlaySpeed == SpeedSequence[i])
			{
				PlaySpeed = SpeedSequence[i + 1];
				SpeedDesc = SpeedSequenceName[i+1];
				return;
			}
		}

		PlaySpeed = PlaySpeed * 2;
		SpeedDesc = PlaySpeed + "x Normal";
	}

	void PlaySpeedDown()
	{
		// Starts at 1 so i-1 stays in range; below 0.5 the speed keeps halving, for example to
		// 0.25.
		for (int i = 1; i < SpeedSequence.Length; i++)
		{
			if (PlaySpeed == SpeedSequence[i])
			{
				PlaySpeed = SpeedSequence[i - 1];
				SpeedDesc = SpeedSequenceName[i-1];
				return;
			}
		}

		PlaySpeed = PlaySpeed / 2;
		SpeedDesc = PlaySpeed + "x Normal";
	}


	/// <summary>
	/// Deactivates the simulator object, opens the recording for A and, if Begin succeeds, scans
	/// the whole file to find the timeline's range. If Begin fails, StartPoint and EndPoint keep
	/// their earlier values, yet the mode still becomes normal.
	/// </summary>
	void EnableHistoryMode()
	{
		if (Simulator != null)
		{
			Simulator.gameObject.active = false;
		}
		Historian.HistoryProvider HP = new Historian.TDHistoryProvider();

		HP.Open(this.BaseDirectory + Config.Filename + ".txt");

		HistoryA = new Historian.InterHistory(HP);
		HistoryA.Granularity = Config.Granularity;

		HPA = HP;

		Elapsed = 0.0f;

		if (HistoryA.Begin())
		{
			// Grab the start and end points.
			Historian.HistoryProvider Hp2 = (Historian.HistoryProvider)Activator.CreateInstance(HPA.GetType());
			Hp2.Open(HPA.Address);

			Historian.HistoryRecord HR;

			HR = Hp2.Next();

			if (HR != null)
			{
				StartPoint = HR.Stamp;
				HistoryAStartPoint = StartPoint;
			}

			while (HR != null)
			{
				EndPoint = HR.Stamp;
				HR = Hp2.Next();
			}

			Hp2.Close();

			

			// The first frame's values are pushed at once, before the next Update.
			HistoryA.CurrentTime = StartPoint;
			HistoryA.Update();
			UpdateHistoryData();
		}

		Debug.Log("Recording Range: " + StartPoint + " - " + EndPoint);
		HistoryMode = HistoryRunMode.normal;
	}

	/// <summary>
	/// Leaves differential mode first so that DisplayModeBase.Differential is reset, then
	/// reactivates the simulator. Unregistering from Escapable happens in Escaped.
	/// </summary>
	void DisableHistoryMode()
	{
		if (HistoryMode == HistoryRunMode.differential)
		{
			DisableDifferentialMode();
		}
		HistoryMode = HistoryRunMode.none;
		if (Simulator != null)
		{
			Simulator.gameObject.active = true;
		}
	}

	void UpdateHistoryData()
	{
		// The mapping is built once. Tags not found in HPA.Fields are skipped, and B reuses A's
		// indices because it opens the same file.
		if (HistoryLink == null || HistoryLink.Count == 0)
		{
			if (HistoryLink == null)
				HistoryLink = new Dictionary<string, int>();
			// Do mapping if not done already
			foreach (var m in Config.DataMapping)
			{
				for (int i = 0; i < HPA.Fields.Length; i++)
				{
					if (m.FromTag == HPA.Fields[i].Name)
					{
						HistoryLink.Add(m.ToProperty, i);
						break;
					}
				}
			}
		}

		// At 60 fps with "1s = 1m", 0.0167 × 60 advances about 1 s of recording per frame.
		Elapsed += Time.deltaTime * this.PlaySpeed;

		HistoryA.CurrentTime = this.HistoryAStartPoint;
		HistoryA.CurrentTime = HistoryA.CurrentTime.AddSeconds(Elapsed);
		HistoryA.Update();

		// Past the end of the recording, playback pauses and no values are pushed that frame.
		if (HistoryA.State == Historian.InterHistory.RecordingState.after)
		{
			// Stop!
			if (PlaySpeed != 0.0f)
			{
				PlaySpeed = 0.0f;
				SpeedDesc = "Paused";
			}
			return;
		}
		if (HistoryMode == HistoryRunMode.normal)
		{
			// A only
			foreach (var M in HistoryLink)
			{
				InteractionSystem.SetValue(M.Key, HistoryA.Record.Values[M.Value].Value.ToString());
			}
			return;
		}

		if (HistoryMode == HistoryRunMode.differential)
		{
			// Delta to B
			HistoryB.CurrentTime = this.HistoryAStartPoint.AddSeconds((double)Elapsed + (double)this.HistoryBOffset);
			HistoryB.Update();

			if (HistoryB.State == Historian.InterHistory.RecordingState.after)
			{
				// Stop!
				if (PlaySpeed != 0.0f)
				{
					PlaySpeed = 0.0f;
					SpeedDesc = "Paused";
				}
				return;
			}

			foreach (var M in HistoryLink)
			{
				// For each mapped property, the value pushed is A's value minus B's at their two
				// times.
				InteractionSystem.SetValue(M.Key, (HistoryA.Record.Values[M.Value].Value - HistoryB.Record.Values[M.Value].Value).ToString());
			}
			return;
		}
	}

	/// <summary>
	/// Drops B and its offset and returns to single-history playback.
	/// </summary>
	public void DisableDifferentialMode()
	{
		if (HistoryMode == HistoryRunMode.differential)
		{
			DisplayModeBase Dmb = this.GetComponent<DisplayModeBase>();
			Dmb.Differential = false;
			HistoryMode = HistoryRunMode.normal;
			HistoryB = null;
			HistoryBOffset = 0;
		}
	}



	/// <summary>
	/// The first Esc in differential mode only drops B. The next one leaves history mode and
	/// unregisters.
	/// </summary>
	public void Escaped()
	{
		if (HistoryMode == HistoryRunMode.differential)
		{
			DisableDifferentialMode();
		}
		else
		{
			DisableHistoryMode();

			Escapable.RemoveEscapable(this);
		}
	}
}
