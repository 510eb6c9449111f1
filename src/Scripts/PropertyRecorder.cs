/*
 * Records numeric shared properties into one fixed-size ring buffer per channel. PropertyUpdated
 * parses each channel's current shared value into Incoming. Every SampleTime seconds, Update
 * copies Incoming into the slot at RecordingPoint and raises Updated. GetData turns a time window
 * into an array, oldest value first, by walking the ring back from RecordingPoint. Slots that were
 * never filled read as -9999.
 */
using UnityEngine;
using System.Collections.Generic;

public class PropertyRecorder : MonoBehaviour, ISharedPropertyUser {
	[System.Serializable]
	public class PropertyRecorderChannel
	{
		public string Property;
		
		[HideInInspector]
		public float Incoming;
		[HideInInspector]
		public float[] Values;
		[HideInInspector]
		public SharedVariable Variable;
	}

	public Material ChartBG;
	public Material ChartLine;

	/// <summary>
	/// SampleTime is the number of seconds between samples. RecordingLength is how many seconds the
	/// ring holds.
	/// </summary>
	public float SampleTime = 1f;
	public float RecordingLength = 600f;

	private float StartTime = -1;
	private float LastRecord = -1;

	/// <summary>
	/// RecordingPoint is the next slot Update will write, so the slot just before it holds the
	/// newest sample.
	/// </summary>
	int RecordingPoint = 0;
	int TotalRecords = 0;
	bool FirstBatch = false;
	bool WasUpdated = false;

	public bool Updated = true;

	public List<PropertyRecorderChannel> Channels = new List<PropertyRecorderChannel>();

	// Use this for initialization
	void Start () {
		// Example: 600 seconds at 1 second per sample gives 600 slots. Channels set in the
		// inspector start with zeros, not with -9999.
		TotalRecords = (int)Mathf.Ceil(RecordingLength * (1f / SampleTime));
		foreach(PropertyRecorderChannel C in Channels)
		{
			SharedProperty V = InteractionSystem.Depend (gameObject, this, C.Property);
			SharedVariable V2 = (SharedVariable)V;
			C.Variable = V2;
			C.Values = new float[TotalRecords];
		}
	}

	public void AddChannel(string Property)
	{
		PropertyRecorderChannel Channel = new PropertyRecorderChannel();
		Channel.Property = Property;
		
		SharedProperty V = InteractionSystem.Depend (gameObject, this, Channel.Property);
		SharedVariable V2 = (SharedVariable)V;
		Channel.Variable = V2;
		Channel.Values = new float[TotalRecords];
		// Seeds Incoming with the current value, so the first sample is real even before any
		// PropertyUpdated call. If parsing fails it leaves 0.
		float.TryParse(V2.Value, out Channel.Incoming);

		for (int i = 0; i < TotalRecords; i++)
		{
			// -9999 marks a slot that was never recorded. GetData and DisplayRecording treat it as
			// no data.
			Channel.Values[i] = -9999f;
		}
		
		Channels.Add(Channel);
	}

	// Update is called once per frame
	void Update () {
		if(Time.time - LastRecord > SampleTime)
		{
			LastRecord = Time.time;

			foreach(PropertyRecorderChannel C in Channels)
			{
				C.Values[RecordingPoint] = C.Incoming;
			}

			RecordingPoint++;
			// Wraps around to overwrite the oldest sample once the ring is full.
			if(RecordingPoint >= TotalRecords)
			{
				RecordingPoint = 0;
				FirstBatch = false;
			}

			WasUpdated = false;
			Updated = true;
		}

		// Updated stays true for the rest of the recording frame and is cleared by the next
		// frame's Update. Readers that run after Update in the recording frame see it set once.
		if(Updated)
		{
			if(!WasUpdated)
			{
				WasUpdated = true;
			}
			else
			{
				Updated = false;
				WasUpdated = false;
			}
		}
	}

	public float[] GetData(string Property, float StartTime, float EndTime, float Grain)
	{
		// Returns null when EndTime is later than the last sample or the window is reversed. Grain
		// is the number of seconds covered by each output slot.
		if(EndTime > LastRecord)
		{
			return null;
		}
		if(EndTime < StartTime)
		{
			return null;
		}

		PropertyRecorderChannel Channel = null;

		foreach (PropertyRecorderChannel C in Channels)
		{
			// If several channels share a name, the last one wins.
			if(C.Property == Property)
			{
				Channel = C;
			}
		}

		if(Channel == null)
		{
			Debug.Log ("Property Not Found!");
			return null;
		}
		
		int Spaces = (int)Mathf.Ceil((EndTime - StartTime) / Grain);
		
		float[] Data = new float[Spaces];
		
		for(int i = 0; i < Data.Length; i++)
		{
			Data[i] = -9999f;
		}
		
		int WriteIndex = 0;
		// Example: SampleTime 1, 600 slots, RecordingPoint 10, and StartTime 60 seconds before
		// LastRecord. Index becomes -50, which wraps to 550, so Data[i] reads slot (550 + i) mod
		// 600.
		int Index = (int)((RecordingPoint - (LastRecord - StartTime) / SampleTime));
		if(Index < 0)
		{
			// With FirstBatch set, a negative index starts reading at slot 0 and skips the leading
			// output slots. Otherwise it wraps to the end of the ring.
			if(FirstBatch)
			{
				Index = 0;
				WriteIndex = (int)Mathf.Ceil((EndTime - LastRecord) / Grain);
			}
			else
			{
				Index += TotalRecords;
			}
		}

		int BaseIndex = Index;
		float Step = Grain / SampleTime;

		for(int i = WriteIndex; i < Data.Length; i++)
		{
			// The slot at RecordingPoint is the next one to be overwritten, so the newest sample
			// is read from the slot before it. At 0 that is the last slot.
			if(Index == RecordingPoint)
			{
				if(RecordingPoint > 0)
				{
					Data[i] = Channel.Values[Index - 1];
				}
				else
				{
					Data[i] = Channel.Values[TotalRecords - 1];
				}
			}
			else
			{
				Data[i] = Channel.Values[Index];
			}
			// Step converts output slots to ring slots. A 2-second grain with 1-second samples
			// advances two slots per output value.
			Index = (BaseIndex + (int)((i + 1 - WriteIndex) * Step)) % TotalRecords;
			if(Index >= TotalRecords)
			{
				Index = 0;
			}
		}

		return Data;
	}

	public void Clear()
	{
		// Drops this recorder's subscription, for both the component and the GameObject, before
		// the channels are discarded. TotalRecords and the ring position are kept.
		foreach (PropertyRecorderChannel P in Channels)
		{
			P.Variable.Unsubscribe(this);
			P.Variable.Unsubscribe(gameObject);
		}
		Channels.Clear();
	}

	public void PropertyUpdated()
	{
		// TryParse sets Incoming to 0 when a value is not numeric.
		foreach(PropertyRecorderChannel P in Channels)
		{
			float.TryParse(P.Variable.Value, out P.Incoming);
		}
	}
}
