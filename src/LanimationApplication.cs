/*
 * Holds one Application per animated applier and forwards a playback fraction to each. An
 * Application snapshots its applier's channels as base values. On each Animate, it looks through
 * every KeySet for each channel to find the keyframes around the target time. It interpolates
 * between them, writes the result with SetChannel, and then calls Apply once.
 */
using System.Collections.Generic;
using UnityEngine;

public class LanimationApplication
{
	public class KeySet
	{
		public Lamination.Keyframe[] KFArray;
		public int ChannelID;
		public float Default;
	}

	public class Application
	{
		public string Name;

		public GameObject GO;
		public float Duration = 1.0f;
		public ILAnimationApplier Applier;
		public float[] BaseChannelValues;
		public float[] PreviousChannelValues;
		public float Default = float.NaN;

		public List<KeySet> KeyframeSets = new List<KeySet>();

		public float AnimLength = 1.0f;

		public Application(ILAnimationApplier App)
		{
			Applier = App;
			// Base values are read once here and act as the endpoint value wherever a channel has
			// no keyframe on one side of the target time.
			BaseChannelValues = new float[App.GetChannelCount()];
			PreviousChannelValues = new float[App.GetChannelCount()];
			for (int i = 0; i < BaseChannelValues.Length; i++)
			{
				BaseChannelValues[i] = App.GetChannel(i);
				PreviousChannelValues[i] = BaseChannelValues[i];
			}
		}

		public void Animate(float Perc)
		{
			
			// Scales the fraction into keyframe time: Perc 0.5 with Duration 2 gives 1.
			float TargetTime = Perc * Duration;
			for (int i = 0; i < BaseChannelValues.Length; i++)
			{
				float LastFrameTime = -1.0f;
				float LastFrameValue = BaseChannelValues[i];
				float NextFrameTime = -1.0f;
				float NextFrameValue = BaseChannelValues[i];

				float GlobalDefault = BaseChannelValues[i];
				
				foreach (KeySet KS in KeyframeSets)
				{
					if (KS.ChannelID != i)
					{
						continue;
					}
					if (float.IsNaN(KS.Default) == false)
					{
						GlobalDefault = KS.Default;
					}
					// Relies on keyframes sorted by TimeOffset, since the scan stops at the first
					// one at or after the target time.
					foreach (Lamination.Keyframe KF in KS.KFArray)
					{
						if (KF.TimeOffset < TargetTime)
						{
							LastFrameTime = KF.TimeOffset;
							LastFrameValue = KF.Value;
						}
						else
						{
							NextFrameTime = KF.TimeOffset;
							NextFrameValue = KF.Value;
							break;
						}
					}
					// Mathf.Lerp clamps t to 0..1: keyframes 10 at time 0 and 30 at time 2 give 20
					// at time 1. With no later keyframe, NextFrameTime stays -1, t goes negative
					// and the last value holds.
					float NewFrame = Mathf.Lerp(LastFrameValue, NextFrameValue, (TargetTime - LastFrameTime) / (NextFrameTime - LastFrameTime));
					Applier.SetChannel(i, NewFrame);
				}
			}
			Applier.Apply();
		}
	}

	public List<Application> Applications = new List<Application>();

	/// <summary>
	/// Despite its name, the argument is the playback fraction, passed unchanged to each
	/// Application.
	/// </summary>
	public void Animate(float Time)
	{
		foreach(Application A in Applications)
		{
			A.Animate(Time);
		}
	}
}
