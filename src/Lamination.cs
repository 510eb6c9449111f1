/*
 * Holds a keyframed animation as flat channels, each naming a target object path, a transform
 * channel (Rotate, Scale or Translate) and a sub-channel. LanimBuilder collects keyframes per
 * unique channel string, can rescale their times with Normalise, and Create freezes them into a
 * Lamination whose TotalTime is the largest absolute key. Apply resolves each channel against a
 * GameObject hierarchy and adds its keyframes to a LanimationApplication, sharing one applier per
 * target object and channel name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Lamination
{
	public class Keyframe
	{
		public float TimeOffset;
		public float Value;

		public Keyframe(float a, float b)
		{
			TimeOffset = a;
			Value = b;
		}
	}

	public class Channel
	{
		public GameObject Obj;
		public string ObjectName = string.Empty;
		public string ChannelName = string.Empty;
		public string SubChannelName = string.Empty;
		public Keyframe[] Keyframes;
		/// <summary>
		/// NaN marks that no default value was given.
		/// </summary>
		public float Default = float.NaN;
	}

	public Channel[] Channels;
	public float TotalTime = 0.0f;

	private GameObject FindGO(string[] Bits, GameObject G, int indx = 0)
	{
		for (int i = 0; i < G.transform.childCount; i++)
		{
			if (G.transform.GetChild(i).name == Bits[indx])
			{
				if (indx == Bits.Length - 1)
				{
					return G.transform.GetChild(i).gameObject;
				}
				else
				{
					return FindGO(Bits, G.transform.GetChild(i).gameObject, indx + 1);
				}
			}
		}

		MeshRenderer[] MRTargets = G.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer MR in MRTargets)
		{
			if (MR.gameObject.name == Bits[Bits.Length - 1])
			{
				return MR.gameObject;
			}
		}



		return null;
	}

	public void Apply(GameObject GO, ref LanimationApplication BS)
	{
		foreach (Channel C in Channels)
		{
			GameObject TargetObject = null;
			// AddChannel leaves ObjectName null for channel strings without a slash; those target
			// GO itself.
			if (C.ObjectName == null || C.ObjectName == string.Empty)
			{
				TargetObject = GO;
			}
			else
			{
				string[] Bits = C.ObjectName.Split('/');
				TargetObject = FindGO(Bits, GO);
			}
			if (TargetObject == null)
			{
				continue;
			}
			LanimationApplication.Application A = null;
			// Reusing the application for the same name and object lets e.g. Rotate:X and Rotate:Y
			// share one applier with separate key sets.
			foreach (LanimationApplication.Application a in BS.Applications)
			{
				if (a.Name == C.ChannelName && a.GO == TargetObject)
				{
					A = a;
					break;
				}
			}
			// Only Rotate, Scale and Translate create appliers; other names leave A null and the
			// channel is skipped.
			if (A == null)
			{
				if (C.ChannelName == "Rotate")
				{
					A = new LanimationApplication.Application(new LAnim.RotationApplier(TargetObject));
					BS.Applications.Add(A);
				}
				if (C.ChannelName == "Scale")
				{
					A = new LanimationApplication.Application(new LAnim.ScaleApplier(TargetObject));
					BS.Applications.Add(A);
				}
				if (C.ChannelName == "Translate")
				{
					A = new LanimationApplication.Application(new LAnim.TranslationApplier(TargetObject));
					BS.Applications.Add(A);
				}
			}
			if (A != null)
			{
				A.Name = C.ChannelName;
				A.GO = TargetObject;
				LanimationApplication.KeySet NewSet = new LanimationApplication.KeySet();
				// Unknown sub-channel names map to -1 in the appliers shown.
				NewSet.ChannelID = A.Applier.MapName(C.SubChannelName);
				NewSet.KFArray = C.Keyframes;
				NewSet.Default = C.Default;
				A.KeyframeSets.Add(NewSet);
				// Each touched application takes the whole animation's TotalTime, not its own
				// channel's last key.
				A.Duration = TotalTime;
			}
		}


	}

	public class ChannelBuilder
	{
		public string ObjectName;
		public string ChannelName;
		public string SubchannelName;

		public Dictionary<float, float> Keyframes = new Dictionary<float, float>();
		public float Default = float.NaN;
	}

	public class LanimBuilder
	{
		public List<ChannelBuilder> Channels = new List<ChannelBuilder>();

		public ChannelBuilder AddChannel(string Chan)
		{
			ChannelBuilder NewChannel = new ChannelBuilder();
			int SlashIndex = Chan.LastIndexOf('/');
			if (SlashIndex == -1)
			{
				NewChannel.ChannelName = Chan;
			}
			else
			{
				NewChannel.ObjectName = Chan.Substring(0, SlashIndex);
				NewChannel.ChannelName = Chan.Substring(SlashIndex + 1);
			}

			string[] Bits = NewChannel.ChannelName.Split(':');
			if (Bits.Length > 1)
			{
				NewChannel.ChannelName = Bits[0];
				NewChannel.SubchannelName = Bits[1];
			}
			foreach (ChannelBuilder CB in Channels)
			{
				if (NewChannel.ObjectName == CB.ObjectName &&
				   NewChannel.ChannelName == CB.ChannelName &&
				   NewChannel.SubchannelName == CB.SubchannelName)
				{
					return CB;
				}
			}
			Channels.Add(NewChannel);
			return NewChannel;
		}

		public Lamination Create()
		{
			Lamination L = new Lamination();
			L.Channels = new Channel[Channels.Count];
			L.TotalTime = 0.0f;
			int CCount = 0;
			foreach (ChannelBuilder CB in Channels)
			{
				Channel C = new Channel();
				C.ChannelName = CB.ChannelName;
				C.ObjectName = CB.ObjectName;
				C.SubChannelName = CB.SubchannelName;
				C.Default = CB.Default;
				L.Channels[CCount] = C;
				C.Keyframes = new Keyframe[CB.Keyframes.Count];
				int KFC = 0;
				foreach (KeyValuePair<float, float> KVP in CB.Keyframes)
				{
					Keyframe KF = new Keyframe(KVP.Key, KVP.Value);
					C.Keyframes[KFC] = KF;
					if (Math.Abs(KVP.Key) > L.TotalTime)
					{
						L.TotalTime = Mathf.Abs(KVP.Key);
					}
					KFC++;
				}
				CCount++;
			}
			return L;
		}

		public void Normalise(float Multiplier = 1.0f)
		{
			float Small = float.MaxValue;
			float Large = float.MinValue;
			foreach (ChannelBuilder CB in Channels)
			{
				foreach (float Key in CB.Keyframes.Keys)
				{
					if (Key < Small)
					{
						Small = Key;
					}
					if (Key > Large)
					{
						Large = Key;
					}
				}
			}
			float Range = Large - Small;
			foreach (ChannelBuilder CB in Channels)
			{
				Dictionary<float, float> AdjustKeyframes = new Dictionary<float, float>();
				foreach (KeyValuePair<float, float> KV in CB.Keyframes)
				{
					float NewKey = Range > 0.0f ? ((KV.Key - Small) / Range) * Multiplier : 0.0f;
					AdjustKeyframes.Add(NewKey, KV.Value);
				}
				CB.Keyframes = null;
				CB.Keyframes = AdjustKeyframes;
			}
		}
	}
}
