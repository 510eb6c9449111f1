/*****************************************************************************

Live Data Feed

This script feeds subscribed live data points into shared properties.
The DataList table contains the subscribed codes and their values,
which are copied to the linked properties whenever new data arrives.

The point codes are posted to the 'subscribe' service, which returns a
subscription id. Updates are then polled through 'update?id=...'; the server
responds with XML holding 'point' and 'message' elements.

When 'AnimateIncoming' is set, numeric changes are eased in over the measured
interval between updates. Smoothing is switched off for a while when the
frame rate drops below 'SmoothingThreshold'.

*****************************************************************************/

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;

public class DynamicServerSource : MonoBehaviour
{

	#region Data Structures

		// This enum describes possible status types for the
		// dynamic source.

		public enum Status
		{
			/// <summary>
			/// Disconnected is set while subscribing, Waiting while an update poll is out,
			/// Processing once a response is being read. Error makes Update resubscribe.
			/// </summary>
			Disconnected,
			Waiting,
			Processing,
			Error
		}

		// An animated properties entry records the properties to be updated,
		// the value they move from and to, and the time the change arrived.
		// Values that can't be read as numbers are set directly instead.

		private class AnimatedProperties
		{
			public SharedProperty[] Prop;
			public float FromValue;
			public float ToValue;
			public float UpdateTime;

			public AnimatedProperties (SharedProperty[] P, string Target, string Origin, float Tm)
			{
				// If either value won't parse (an empty LastValue, for example), the target is
				// written straight to every property and Prop stays null. Callers test Prop to
				// tell the two cases apart.
				try
				{
					FromValue = float.Parse (Origin);
					ToValue = float.Parse (Target);
				}
				catch
				{
					foreach (SharedProperty Pc in P)
						Pc.Set (Target, true);

					return;
				}

				Prop = P;
				UpdateTime = Tm;
			}
		}

		// One entry per subscribed data code, holding all properties linked
		// to it, the last value received and any matching history point.

		public class DynamicData
		{
			public SharedProperty[] Prop;
			public string Source;
			public ARDIHistoryPlayback.HistoryPoint HPoint;
			public bool Animatable = true;
			public string LastValue = string.Empty;
		}

		[HideInInspector]
		public List<DynamicData> DataList = new List<DynamicData>();

		// Data index is a quick map from field name to DataList position.

		private Dictionary<string, int> DataIndex = new Dictionary<string, int>();

		// Maps a data code to its entry while a subscription is active.

		private Dictionary<string, DynamicData> CodeLookup = new Dictionary<string, DynamicData>();

#endregion

#region Member Variables

	public UnityEngine.UI.Image Heartbeat;
	private ARDIHistoryPlayback.HistoryStream HStream;
	private ARDIHistoryPlayback AHP;

		// Optional recorder that receives every incoming value.

		public DataChangeRecorder Recorder;

		// Set once the server has accepted a subscription.

		[HideInInspector]
		public bool Subscribed;

		private Dictionary<string, bool> Animatable = new Dictionary<string, bool>();

		public Status Stat;

		// If true, new state updates ease-in over a time, unless the system
		// performance falls below a configurable low threshold.

		public bool AnimateIncoming;
		public bool SmoothUpdates;
		private bool Scanning;
		private int refreshes;
		private int LiveTimingIndex;

		[HideInInspector]
		public bool GotData;

		private bool PublicDataChanged;
		private bool NewDataArrived;

		// System server contact details.

		private ARDIServer ARDI;

		// If set, live data is fetched from this host instead.

		public string RedirectLiveData = string.Empty;

		// True if sent to background

		public bool Paused;
		private bool Working;

		// Animations in progress, by data code. Finished entries are
		// removed by the update loop.

		private Dictionary<string, AnimatedProperties> AnimationSet = new Dictionary<string, AnimatedProperties>();
		private float SmoothingShutdown = -1f;

		// Subscription id given by the server; empty when not subscribed.

		private string Subscription = string.Empty;

		private float updateRate = 2f;
		private float AnimationTiming = 1f;

		// Monitoring forwards data change events to registered subscribers.

		public List<IDSSSubscriber> Monitoring = new List<IDSSSubscriber>();

		public void ObjectDestroyed (GameObject G)
		{
			foreach (DynamicData D in DataList)
				foreach (SharedProperty P in D.Prop)
				{
					// Users are walked backwards so that RemoveAt does not shift entries that have
					// not been checked yet.
					for (int n = P.Users.Count - 1; n >= 0; n--)
					{
						if (P.Users [n].Obj == G)
							P.Users.RemoveAt (n);
					}
				}
		}

		public void Clear ()
		{
			if (ARDI == null) ARDI = DataCore.GetCore ().GetComponent<ARDIServer> ();   // set in Update, which may not have run yet
			UnsubPort = ARDI.SubscriptionPortNumber;
			UnsubHost = ARDI.SubscriptionHostName;

			StartCoroutine (Unsubscribe (Subscription));

			DataList.Clear ();
			AnimationSet.Clear ();
			Subscription = string.Empty;
		}

		public bool ActiveSubscription
		{
			get
			{
				return Subscription != string.Empty;
			}
		}

		// Subscribers registered here are told about every data change.

		public void RegisterMonitor (IDSSSubscriber Sub)
		{
			if (!Monitoring.Contains (Sub))
				Monitoring.Add (Sub);
		}

		public void UnregisterMonitor (IDSSSubscriber Sub)
		{
			Monitoring.Remove (Sub);
		}

		// Injection is used to set a value directly on a particular
		// variable, as if it had come from the server.

		public void Inject (string Name, float Value)
		{
			if (Monitoring.Count > 0)
				foreach (IDSSSubscriber Sub in Monitoring)
					try
					{
						// Monitors are told about the change before the properties are set. An
						// unknown name throws before any property changes.
						Sub.DataChange (DataList [DataIndex [Name]].Prop, Value.ToString ());
					}
					catch (System.Exception Ex)
					{
						Debug.LogWarning ("Exception in data monitoring - " + Ex.Message + " / " + Ex.StackTrace);
					}

			foreach (SharedProperty S in DataList [DataIndex [Name]].Prop)
				S.SetNumeric (Value, true);
		}

		public void Inject (string Name, string Value)
		{
			if (Monitoring.Count > 0)
				foreach (IDSSSubscriber Sub in Monitoring)
					try
					{
						Sub.DataChange (DataList [DataIndex [Name]].Prop, Value.ToString ());
					}
					catch (System.Exception Ex)
					{
						Debug.LogWarning ("Exception in data monitoring - " + Ex.Message + " / " + Ex.StackTrace);
					}

			foreach (SharedProperty S in DataList [DataIndex [Name]].Prop)
				S.Set (Value, true);
		}

		public void InjectEvent (string MessageType, string Value)
		{
			CallOOBHandler (MessageType, Value);
		}

		// Get is used to fetch the value of a dynamic property as either a string
		// or a floating point value that is tracked in the database.

		public float GetAsFloat (string Name)
		{
			// This returns the value of the first linked property, or NaN if the code has no
			// properties.
			foreach (SharedProperty P in DataList [DataIndex [Name]].Prop)
				return P.AsFloat;

			return float.NaN;
		}

		public string GetAsString (string Name)
		{
			foreach (SharedProperty P in DataList [DataIndex [Name]].Prop)
				return P.Value;

			return null;
		}

		// Return a snapshot recordset of all known data from the
		// subscription list.

		public System.Collections.Generic.Dictionary<string, string> GetSnapshot ()
		{
			System.Collections.Generic.Dictionary<string, string> Ret = new System.Collections.Generic.Dictionary<string, string> ();

			// Codes are unique because AddData merges properties under an existing code, so Add
			// never meets a duplicate key.
			foreach (DynamicData Dx in DataList)
				Ret.Add (Dx.Source, Dx.LastValue);

			return Ret;
		}

		// This changes the source host and port for all currently acquired
		// properties. If the new host is empty, the current host is kept.

		public void ChangeContext (string Host, short PortNo)
		{
			// The old host and port are captured before they are changed, so the unsubscribe
			// request still goes to the server that issued the subscription.
			UnsubPort = ARDI.SubscriptionPortNumber;
			UnsubHost = ARDI.SubscriptionHostName;

			StartCoroutine (Unsubscribe (Subscription));

			if (Host != null && Host != string.Empty)
				ARDI.SubscriptionHostName = Host;

			ARDI.SubscriptionPortNumber = PortNo;

			Debug.LogWarning ("DSS Switching Servers: " + ARDI.SubscriptionHostName + ":" + ARDI.SubscriptionPortNumber);
			Resubscribe ();
		}

		/* 
			The unsubscribe function accepts a subscription code, which
			is used by the server to discontinue monitoring.
		*/

		private int UnsubPort = -1;
		private string UnsubHost = string.Empty;

		private IEnumerator Unsubscribe (string Sub)
		{
			// A port of -1 and an empty host mean none was captured, so the current server
			// settings are used. Both are reset after the request.
			if (UnsubPort == -1)
				UnsubPort = ARDI.SubscriptionPortNumber;

			if (UnsubHost == string.Empty)
				UnsubHost = ARDI.SubscriptionHostName;

			if (RedirectLiveData != string.Empty)
				UnsubHost = RedirectLiveData;

			string url = "http://" + UnsubHost + ":" + UnsubPort + "/unsubscribe";

			WWW query = null;

			try
			{
				Debug.Log ("UnSub: " + url);
				query = new WWW (url + "?id=" + Sub);
			}
			catch { }

			if (query != null)
				yield return query;

			Subscription = string.Empty;
			UnsubPort = -1;
			UnsubHost = string.Empty;
			// Completing an unsubscribe frees the link for the next scan.
			Working = false;
		}

		// Returns the number of times data has been refreshed.

		public int RefreshCount
		{
			get
			{
				return refreshes;
			}
		}

		// True while smoothing is temporarily shut down.

		public bool AnimationActive
		{
			get
			{
				return SmoothingShutdown != -1f;
			}
		}

		private int frameCount;
		private float dt = 0;
		private float fps = 0;

		public int SmoothingThreshold = 20;
		private bool Interrupted = true;
		private float ScanningTimeout = -1f;

		// We try to sync up animations using a smoothed history

		private float[] LiveTiming = new float[5];
		private float LiveTimingStamp = -1f;

		#endregion


		public string GetAddressForProperty (SharedProperty P)
		{
			foreach (DynamicData D in DataList)
				foreach (SharedProperty Pr in D.Prop)
				if (Pr == P)
					return D.Source;

			return string.Empty;
		}

	public void Start ()
	{
		SmoothingThreshold = PlayerPrefs.GetInt ("SmoothingThreshold", 20);
	}

	public static void Suspend ()
	{
		DynamicServerSource Source = DataCore.GetCore ().GetComponent<DynamicServerSource> ();
		Source.Pause ();
	}

	public static void Resume ()
	{
		DynamicServerSource Source = DataCore.GetCore ().GetComponent<DynamicServerSource> ();
		Source.Unpause ();
	}

	public void Pause ()
	{
		// Unsubscribing lets the server stop tracking while in the background.
		if (Subscription != string.Empty)
		{
			StartCoroutine (Unsubscribe (Subscription));
			Debug.Log ("Pausing Live Data Feed");
			Working = false;
		}

		Paused = true;
	}

	public void Unpause ()
	{
		Debug.Log ("Resuming Live Data Feed...");

		// Resuming is refused while a request is running. Paused stays set and a scan starts only
		// if there is data.
		if (!Working)
		{
			if (DataList.Count > 0)
			{
				Working = true;
				StartCoroutine (ChangeScan ());
			}

			Paused = false;
		}
		else
			Debug.Log ("Unable to resume live data feed - there is already a job in progress.");
	}

	public void SetHistoryStream (ARDIHistoryPlayback.HistoryStream Strm)
	{
		HStream = Strm;

		Unpause ();

		Debug.LogWarning ("Installing Live History Stream!");

		System.DateTime Now = AHP.ComparisonTime;

		foreach (DynamicData Data in DataList)
		{
			Data.HPoint = null;

			// The first history point that shares any property with this entry is used.
			foreach (ARDIHistoryPlayback.HistoryPoint Pt in Strm.Points)
			{
				foreach (SharedProperty P in Pt.Prop.Prop)
				{
					for (int i = 0; i < Data.Prop.Length; i++)
						if (P == Data.Prop [i])
						{
							Data.HPoint = Pt;
							break;
						}
					if (Data.HPoint != null)
						break;
				}

				if (Data.HPoint != null)
					break;
			}

			foreach (SharedProperty t in Data.Prop)
			{
				// Running animations are finished first, so the offset below is not overwritten by
				// a later animation step.
				ApplyAllAnimations ();

				try
				{
					// The shown value becomes the live value minus the history value at the
					// comparison time. An unparsable LastValue is skipped.
					if (Data.HPoint != null)
						t.SetValue (float.Parse (Data.LastValue) - (float) Data.HPoint.GetValueAt (Now));
				}
				catch { }
			}
		}
	}

	public void ReleaseHistoryStream (bool Revert = false)
	{
		HStream = null;

		if (Revert)
		{
			// Reverting puts the raw last received value back, without any history offset.
			foreach (DynamicData Data in DataList)
			{
				Data.HPoint = null;

				foreach (SharedProperty t in Data.Prop)
					t.Set (Data.LastValue, true);
			}
		}
	}

	// All active bound properties are collected as a list and transferred to the server
	// for processing, then the result is retrieved and new values parsed from the
	// result text.

	#region coroutines

		private IEnumerator ChangeScan ()
		{
			Working = true;
			Scanning = true;

			// Request
			string Function = "update?id=" + Subscription;

			WWWForm Frm = null;

			bool HadSubscription = false;

			if (Subscription == string.Empty)
			{
				CodeLookup.Clear ();

				string SourceString = string.Empty;

				foreach (DynamicData D in DataList)
				{
					if (SourceString != string.Empty)
						SourceString += ",";

					if (D.Source != null)
					{
						SourceString += D.Source;
						CodeLookup.Add (D.Source, D);
					}
				}

				Function = "subscribe";

				Frm = new WWWForm ();
				Frm.AddField ("codes", SourceString);

				Stat = Status.Disconnected;
				Subscribed = false;

				// Find the history playback component, used to offset
				// values while a history stream is playing.

				if (AHP == null)
					AHP = gameObject.GetComponent<ARDIHistoryPlayback> ();
			}
			else
			{
				Stat = Status.Waiting;
				HadSubscription = true;
			}

			string url;

			url = ARDI.SubscriptionHostName + ":" + ARDI.SubscriptionPortNumber + "/" + Function;

			if (RedirectLiveData != string.Empty)
				url = RedirectLiveData + ":" + ARDI.SubscriptionPortNumber + "/" + Function;

			// A scheme is added only when the host doesn't already carry one. RedirectLiveData
			// replaces the host but keeps the configured port.
			if (url.ToLower ().IndexOf ("http") == -1)
				url = "http://" + url;

			if (Function == "subscribe")
				Debug.Log ("Resubscribing To " + url);

			WWW query;

			if (Frm != null)
				query = new WWW (url, Frm);
			else
				query = new WWW (url);

			// Wait

			yield return query;

			// If the feed was paused while the request was out, the response is dropped and
			// Working is left for Pause to reset.
			if (Paused)
				yield break;

			XmlDocument Doc = null;

			try
			{
				if (query.error != null && query.error != string.Empty)
				{
					Debug.Log ("Error Response: " + query.error);

					Stat = Status.Error;

					Working = false;
					yield break;
				}
				else
				{
					Stat = Status.Processing;
					Doc = new XmlDocument ();
					// With no resolver, the parser fetches no external DTDs or entities named in
					// the response.
					Doc.XmlResolver = null;
					Doc.LoadXml (query.text);
				}
			}
			catch
			{
				Stat = Status.Disconnected;
				Subscription = string.Empty; 
			}

			if (Paused)
			{
				Debug.Log ("Discarding Data - Paused");
				Working = false;
				yield break;
			}

			yield return null;

			// Process

			float TotalTime = Time.time - LiveTimingStamp;

			if (Doc != null && this.enabled && !Paused)
			{
				try
				{
					HeartbeatTiming = Time.time + 0.25f;

					XmlNodeList Result;

					Result = Doc.GetElementsByTagName ("id");

					// The id is taken only from a subscribe response. Update responses are never
					// allowed to replace the subscription.
					if (Result.Count > 0 && Function == "subscribe")
					{
						Subscription = Result [0].InnerText;
						Subscribed = true;

						Debug.Log ("New Subscription to " + DataList.Count + " Points!");
					}

					// Get frame time for smoothing update calculations
					float FrameTime = Time.time;
					DateTime Now = AHP.ComparisonTime;

					bool GotResult = false;
					string Content = string.Empty;

					Result = Doc.GetElementsByTagName ("point");

					DynamicData Dx = null;

					foreach (XmlNode Node in Result)
					{
						string Code = Node.Attributes ["code"].Value;

						// Points for codes outside this subscription are skipped. CodeLookup is
						// rebuilt only when subscribing, so codes added later are ignored until
						// the next resubscribe.
						if (!CodeLookup.ContainsKey (Code))
							continue;

						Dx = CodeLookup [Code];

						if (!GotResult)
							GotResult = true;

					// If we are animating history playback, we need
					// to adjust the delta for the position of the animation
					// so that the first value delta is zero.

						float HVal = 0f;

						if (HStream != null && Dx.HPoint != null)
							try
							{
								HVal = (float) Dx.HPoint.GetValueAt (Now);
							}
							catch
							{
							}

						Content = Node.Attributes ["value"].Value;

						if (Recorder != null)
							Recorder.NewData (Code, Content, 1f);

						// Interrupted starts true, so the first batch after startup is written
						// directly rather than eased in from an empty LastValue.
						if (AnimateIncoming && !Interrupted && Dx.Animatable)
						{
							float ParsedValue = 0f;

							if (float.TryParse (Content, out ParsedValue))
							{		
							SharedProperty[] Target = Dx.Prop;
							// The new value is offset by the history value at the current
							// comparison time, so a playing history stream and live data line up.
							AnimatedProperties Ag = new AnimatedProperties (Target, (ParsedValue - HVal).ToString (), Dx.LastValue, FrameTime);

							if (Ag.Prop != null)
							{
								if (AnimationSet.ContainsKey (Code))
								{
									// A code that is already animating is restarted from the value
									// its first property shows now, not from LastValue, so the bar
									// keeps moving from where it is instead of jumping back.
									AnimationSet [Code].FromValue = AnimationSet [Code].Prop [0].AsFloat;
									AnimationSet [Code].ToValue = ParsedValue - HVal;
									AnimationSet [Code].UpdateTime = Time.time;
								}
								else
									AnimationSet.Add (Code, Ag);

								if (Monitoring.Count > 0)
								{
									foreach (IDSSSubscriber Sub in Monitoring)
										try
										{
											Sub.DataChange (Dx.Prop, ParsedValue);
										}
										catch (System.Exception Ex)
										{
											Debug.LogWarning ("Exception in data monitoring - " + Ex.Message + " / " + Ex.StackTrace);
										}
								}
							}
							}
							else
							{
								if (Dx.Animatable)
									Dx.Animatable = false;

								if (Monitoring.Count > 0)
									foreach (IDSSSubscriber Sub in Monitoring)
										try
										{
											Sub.DataChange (Dx.Prop, Node.Attributes ["value"].Value);
										}
										catch (System.Exception Ex)
										{
											Debug.LogWarning ("Exception in data monitoring - " + Ex.Message + " / " + Ex.StackTrace);
										}

								foreach (SharedProperty P in Dx.Prop)
									P.Set (Node.Attributes ["value"].Value, true);
							}
						}
						else
						{
							if (HStream != null)
							{
								if (!Dx.Animatable)
								{
									if (Monitoring.Count > 0)
										foreach (IDSSSubscriber Sub in Monitoring)
											try
											{
												Sub.DataChange (Dx.Prop, Node.Attributes ["value"].Value);
											}
											catch (System.Exception Ex)
											{
												Debug.LogWarning ("Exception in data monitoring - " + Ex.Message + " / " + Ex.StackTrace);
											}

									foreach (SharedProperty P in Dx.Prop)
										P.Set (Node.Attributes ["value"].Value, true);
								}
								else
								{
									float OutVal = 0f;

									if (float.TryParse (Node.Attributes ["value"].Value, out OutVal))
									{
										if (Monitoring.Count > 0)
											foreach (IDSSSubscriber Sub in Monitoring)
												try
												{
													Sub.DataChange (Dx.Prop, OutVal - HVal);
												}
												catch (System.Exception Ex)
												{
													Debug.LogWarning ("Exception in data monitoring - " + Ex.Message + " / " + Ex.StackTrace);
												}

										foreach (SharedProperty P in Dx.Prop)
											P.SetNumeric (OutVal - HVal, true);
									}
									else
									{
										Dx.Animatable = false;

										if (Monitoring.Count > 0)
											foreach (IDSSSubscriber Sub in Monitoring)
												try
												{
													Sub.DataChange (Dx.Prop, Node.Attributes ["value"].Value);
												}
												catch (System.Exception Ex)
												{
													Debug.LogWarning ("Exception in data monitoring - " + Ex.Message + " / " + Ex.StackTrace);
												}

										foreach (SharedProperty P in Dx.Prop)
											P.Set (Node.Attributes ["value"].Value, true);
									}
								}
							}
							else
							{
								if (Monitoring.Count > 0)
									foreach (IDSSSubscriber Sub in Monitoring)
										try
										{
											Sub.DataChange (Dx.Prop, Node.Attributes ["value"].Value);
										}
										catch (System.Exception Ex)
										{
											Debug.LogWarning ("Exception in data monitoring - " + Ex.Message + " / " + Ex.StackTrace);
										}

								foreach (SharedProperty P in Dx.Prop)
									P.Set (Node.Attributes ["value"].Value, true);
							}
						}

						// LastValue holds the raw server value without the history offset.
						// SetHistoryStream subtracts the offset from it again later.
						Dx.LastValue = Node.Attributes ["value"].Value;
					}

					// Messages are all gathered before any handler runs. The bounce buffer is
					// cleared once per batch, so it only ever holds this batch's calls.
					List<OOBCall> Calls = new List<OOBCall> ();

					Result = Doc.GetElementsByTagName ("message");

					foreach (XmlNode Node in Result)
					{
						Calls.Add (new OOBCall (Node.Attributes ["code"].Value, Node.Attributes ["value"].Value));
					}

					ClearOOBBuffer ();

					foreach (OOBCall Ex in Calls)
					{
						CallOOBHandler (Ex.Type, Ex.Value);
					}

					// Timing Update after all properties updated

					if (SmoothUpdates)
					{
						// Ignore spurious events

						if (TotalTime > 0.5f)
						{
							// LiveTiming is a five-slot ring of measured intervals between
							// updates. The average is clamped to 1..6 seconds. The slots start at
							// zero, so early averages run low: a first interval of 3s gives 3/5 =
							// 0.6, clamped to 1.
							LiveTiming [LiveTimingIndex] = TotalTime;

							float TotalOut = 0;

							for (int i = 0; i < 5; i++)
								TotalOut += LiveTiming [i];

							AnimationTiming = TotalOut / 5f;

							if (AnimationTiming > 6f)
								AnimationTiming = 6f;

							if (AnimationTiming < 1f)
								AnimationTiming = 1f;

							LiveTimingIndex++;

							if (LiveTimingIndex > 4)
								LiveTimingIndex = 0;

							LiveTimingStamp = Time.time;
							updateRate = AnimationTiming;
						}

						// Smoothing Speed Testing

						if (SmoothingShutdown != -1f || fps < SmoothingThreshold)
						{
							// A zero fps means no frame window has closed yet, so nothing is
							// judged. The first low reading only logs a warning; smoothing is shut
							// down only if the rate is still below the threshold on a later
							// update. Each further low reading pushes the restart time 5 seconds
							// ahead, and smoothing returns only after that time has passed with
							// the rate back at or above the threshold.
							if (fps != 0f)
								if (!SmoothingWarning)
								{
									SmoothingWarning = true;
									Debug.Log ("Smoothing FPS Warning: " + fps);
								}
								else if (fps < SmoothingThreshold)
								{
									if (SmoothingShutdown == -1f)
										Debug.LogWarning ("Smoothing Disabled to Preserve Frame Rate");
									SmoothingShutdown = Time.time + 5f;
								}
								else if (SmoothingShutdown < Time.time)
								{
									SmoothingShutdown = -1f;
								}
						}
						else if (fps >= SmoothingThreshold)
							SmoothingWarning = false;
					}
					else
						LiveTimingStamp = Time.time;

					NewDataArrived = true;
					GotData = true;
				Interrupted = false;

					// Only batches that held at least one known point are counted as refreshes.
					if (GotResult)
						refreshes++;
				}
				catch
				{
					Stat = Status.Error;
					Subscription = string.Empty;

					// After a processing failure, no new scan starts for 5 seconds.
					ScanningTimeout = Time.time + 5f;
					Working = false;
				}
			}

			// Scanning stays set for one more second, so a poll never starts less than a second
			// after the last one finished.
			yield return new WaitForSeconds (1f);

			Scanning = false;
			Working = false;
		}

	#endregion

		// Data Update OOB Calls

		public delegate bool OOBHandlerFunction (string Type, string Code);

		private List<OOBHandlerFunction> OOBHandlers = new List<OOBHandlerFunction> ();
		private List<string> OOBBuffer = new List<string> ();

		// The listener function is: bool OOBHandler (string Type, string Code)
		// Return true from the function if the handler has resolved the event, preventing it
		// from being dispatched to other listeners. A listener that throws is removed.

		public void RegisterOOBHandler (OOBHandlerFunction Fn)
		{
			OOBHandlers.Add (Fn);
		}

		public void UnregisterOOBHandler (OOBHandlerFunction Fn)
		{
			try
			{
				OOBHandlers.Remove (Fn);
			}
			catch { }
		}

		private class OOBCall
		{
			public string Type;
			public string Value;

			public OOBCall (string C, string V)
			{
				Type = C;
				Value = V;
			}
		}

		// The OOB bounce filter reports whether a call has already been made
		// since the OOB buffer was last cleared. The OOB buffer is cleared once
		// per set of calls.

		private bool FilterOOBBounce (string Type, string Code)
		{
			if (!OOBBuffer.Contains (Type + ":" + Code))
				return true;

			return false;
		}

		private void ClearOOBBuffer ()
		{
			OOBBuffer.Clear ();
		}

		private void CallOOBHandler (string Type, string Code)
		{
			OOBBuffer.Add (Type + ":" + Code);

			for (int i = 0; i < OOBHandlers.Count; i++)
				try
				{
					// A handler that returns true stops the event from reaching the handlers
					// registered after it.
					if (OOBHandlers [i] (Type, Code))
						break;
				}
				catch
				{
					// A handler that throws is dropped, and the index steps back so the handler
					// that moves into its place is not skipped.
					OOBHandlers.RemoveAt (i);
					i--;
				}
		}

		// Here we add or remove a property from the dynamic data recordset. When a
		// data code is added or dropped, the connection is reset for it to take effect.

		public void RemoveData (SharedProperty Prop, string Name)
		{
			int pos = 0;

			for (int i = 0; i < DataList.Count; i++)
				if (DataList [i].Source == Name)
				{
					int SubPos = -1;

					for (int p = 0; p < DataList [i].Prop.Length; p++)
						if (Prop == DataList [i].Prop [p])
						{
							SubPos = p;
							break;
						}

					// A property not linked to this code leaves the list unchanged.
					if (SubPos == -1)
						return;

					// When the last property for a code goes, the code itself is dropped and a
					// resubscribe is flagged. Removing one of several properties keeps the
					// subscription as it is.
					if (DataList [i].Prop.Length == 1)
					{
						DataList.RemoveAt (i);
						PublicDataChanged = true;
						return;
					}

					int pos2 = -1;
					SharedProperty [] P = new SharedProperty [DataList [i].Prop.Length - 1];

					for (int p = 0; p < DataList [i].Prop.Length; p++)
					{
						if (p == SubPos)
							continue;

						pos2++;
						P [pos2] = DataList [i].Prop [p];
					}

					DataList [i].Prop = P;
				}
		}

		public void AddData (SharedProperty Prop, string Name, bool Animate = true)
		{
			int pos = -1;

			foreach (DynamicData D in DataList)
			{
				pos++;

				// A code that already exists gets the new property appended and seeded with the
				// last received value, with no resubscribe. The same property is never added
				// twice.
				if (D.Source == Name)
				{
					int j;

					for (j = 0; j < D.Prop.Length; j++)
					{
						if (Prop == D.Prop [j])
							return;
					}

					SharedProperty[] temp = new SharedProperty[D.Prop.Length + 1];
				
					for (int i = 0; i < D.Prop.Length; i++)
						temp [i] = D.Prop [i];

					temp [D.Prop.Length] = Prop;

					DataList [pos].Prop = temp;

					Prop.SetValue (D.LastValue);

					return;
				}
			}

			DynamicData CData = new DynamicData ();

			try
			{
				// Variables whose format starts with '|' are never animated. A non-variable
				// property or an empty format ends up in the catch and keeps the given setting.
				SharedVariable S = Prop as SharedVariable;

				if (S.Format [0] == '|')
					Animate = false;
			}
			catch { }

			CData.Prop = new SharedProperty[1];
			CData.Prop [0] = Prop;

			CData.Source = Name;
			CData.Animatable = Animate;

			CData.HPoint = null;
				
			DataList.Add (CData);

			PublicDataChanged = true;
		}

		public float FPS
		{
			get
			{
				return fps;
			}
		}

		public float DUR
		{
			get
			{
				return updateRate;
			}
		}

		// Completes all running animations at once.

		private void ApplyAllAnimations ()
		{
			foreach (KeyValuePair<string, AnimatedProperties> Set in AnimationSet)
				foreach (SharedProperty Prop in Set.Value.Prop)
					Prop.SetNumeric (Set.Value.ToValue, true);

			AnimationSet.Clear ();
		}

		// Rebuilds the data index, drops the current subscription and starts
		// a new one for all known data codes.

		private void Resubscribe ()
		{
			// DataIndex is filled only here. Inject and the Get methods throw on names added since
			// the last resubscribe.
			DataIndex.Clear ();

			int pos = -1;

			foreach (DynamicData D in DataList)
			{
				pos++;

				if (D.Source != null)
					DataIndex.Add (D.Source, pos);
			}

			if (Subscription != string.Empty)
				StartCoroutine (Unsubscribe (Subscription));

			Subscription = string.Empty;

			if (DataList.Count > 0)
			{
				Working = true;
				StartCoroutine (ChangeScan ());
			}
		}

		// The core update loop measures the frame rate, starts fetch/update cycles
		// when due and steps the running animations.

		// Smoothing is rather heavy on the renderer; the fps of the system is checked
		// and if it falls below a certain threshold, smoothing is disabled temporarily.

		// This flag is set to true when a Smoothing FPS Threshold Warning has been issued.
		// If performance returns to normal, the warning may be repeated again
		// and animation resumed.

		private bool SmoothingWarning = false;

	// Time at which the heartbeat indicator peaks after new data arrived.

	private float HeartbeatTiming = -1;

	private void Update ()
	{
		if (HeartbeatTiming != -1f)
		{
			// The indicator fades in over the 0.25s before HeartbeatTiming and out after it. With
			// 0.1s left, 1 - 0.4 gives 0.6; 0.1s after the peak gives 0.4. SmoothStep holds the
			// result to 0..1.
			float dvOut = HeartbeatTiming - Time.time;

			if (dvOut > 0)
				dvOut = 1f - (dvOut * 4f);
			else
				dvOut = (-dvOut) * 4f;

			dvOut = Mathf.SmoothStep (0f, 1f, dvOut);

			Heartbeat.color = new Color (0f, 0f, 0f, (1f - dvOut) * 0.45f);

			if (dvOut < -0.25f)
				HeartbeatTiming = -1f;
		}
		else
			Heartbeat.color = new Color (0f, 0f, 0f, 0f);

		if (NewDataArrived)
			GotData = true;

		// Find the server settings

		if (ARDI == null)
			ARDI = DataCore.GetCore ().GetComponent<ARDIServer> ();

		// Check frame update for FPS (For Mode Switching)

		// Count frames
		frameCount++;
		dt += Time.deltaTime;
		// Frames are counted over a window of 1/updateRate seconds, and the overshoot is carried
		// into the next window. With updateRate 2 the window is 0.5s, so 30 frames in 0.5s gives
		// 60 fps.
		if (dt > 1.0 / updateRate)
		{
			fps = frameCount / dt;
			frameCount = 0;
			dt -= 1.0f / updateRate;
		}

		// While paused, no requests are made.

		if (Paused)
		{
			// While paused, the fps window is fixed at one second.
			updateRate = 1f;
			return;
		}

		// If the set of subscribed properties has changed, resubscribe

		if (PublicDataChanged && ARDI != null && ARDI.WebServerURL != string.Empty)
		{
			PublicDataChanged = false;
			Debug.Log ("Resubscribing...");
			Resubscribe ();
		}

		// If the server has failed, resubscribe

		if (Stat == Status.Error && !Working)
		{
			PublicDataChanged = false;
			Working = true;

			Debug.Log ("Error / Server Unavailable - Resubscribing...");

			Resubscribe ();
			return;
		}

		// If the scanner is ready and the scanning timeout has passed,
		// start a new request.

		if (!Scanning && DataList.Count > 0)
		{
			if (Time.time > ScanningTimeout)
			{
				if (!Working)     // Forces a pause if something else is using the link
				{
					Working = true;
					StartCoroutine (ChangeScan ());
				}
			}
		}

		// Animation Routine - apply animations to update levels and bars in real time.

		List<string> Completed = new List<string> ();

		if (AnimateIncoming)
		{
			float framestamp = Time.time;

			foreach (KeyValuePair<string, AnimatedProperties> Set in AnimationSet)
			{
				if (Set.Value.UpdateTime != -1)
				{
					// Animstate is the fraction of AnimationTiming that has passed since the value
					// arrived. With a timing of 2s, 1s after arrival gives 0.5, halfway between
					// the two values. Properties that don't animate jump straight to the target.
					float Animstate = ((framestamp - Set.Value.UpdateTime) / AnimationTiming);

					if (Animstate > 1f)
					{
						foreach (SharedProperty Prop in Set.Value.Prop)
							Prop.SetNumeric (Set.Value.ToValue, true);

						Completed.Add (Set.Key);
					}
					else
					{
						foreach (SharedProperty Prop in Set.Value.Prop)
							if (Prop.Animatable)
							{
									Prop.SetNumeric (Mathf.Lerp (Set.Value.FromValue, Set.Value.ToValue, Animstate), true);
							}
							else
								Prop.SetNumeric (Set.Value.ToValue, true);
					}
				}
			}

			foreach (string comp in Completed)
				AnimationSet.Remove (comp);
		}
	}
}
