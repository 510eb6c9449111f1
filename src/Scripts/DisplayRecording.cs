/*
 * Shows a one-minute line chart and a value-range label for a single recorded property. Setting
 * Property starts it. Each frame Update compares Property with LastProperty. On a change it
 * registers with Escapable, finds or creates the matching channel on the shared PropertyRecorder,
 * and reads its minimum and maximum. OnGUI draws the range label. OnPostRender reloads the samples
 * whenever the recorder reports new data and draws them with immediate-mode GL. Escaped undoes all
 * of this and clears every recorder channel.
 */
using UnityEngine;

public class DisplayRecording : MonoBehaviour, EscapableAction {
	public PropertyRecorder Recorder;

	public string Property;
	public string Title;

	/// <summary>
	/// Holds the Property value last handled by Update, so the channel setup runs once per change
	/// and not every frame.
	/// </summary>
	private string LastProperty = string.Empty;
	private string Range;
	private float Min;
	private float Max = 100;

	private bool Active;
	private bool Esc;
	private float[] Samples;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (Property != LastProperty)
		{
			if (Property == string.Empty)
			{
				Active = false;
				Samples = null;
			}
			else
			{
				// Esc keeps the component from being registered with Escapable more than once
				// while Property keeps changing.
				if (!Esc)
				{
					Escapable.AddEscapable(this, true);
					Esc = true;
				}
				// This asks for the last 60 seconds at a 1-second grain, which gives 60 values
				// with the oldest first. It can be null when the recorder has no sample at
				// Time.time yet; OnPostRender fetches the data again once Recorder.Updated is set.
				Samples = Recorder.GetData(Property, Time.time - 60, Time.time, 1);
				Active = true;

				bool Found = false;

				foreach(PropertyRecorder.PropertyRecorderChannel C in Recorder.Channels)
				{
					if(C.Property == Property)
					{
						// Get Range
						Min = C.Variable.Minimum;
						Max = C.Variable.Maximum;
						// The channel's Min and Max are written into the shared variable in turn
						// so that AsString formats them the same way it formats live values. The
						// original value is put back afterwards.
						string Temp = C.Variable.Value;
						C.Variable.Value = Min.ToString();
						Range = C.Variable.AsString();
						C.Variable.Value = Max.ToString();
						Range = Range + " - " + C.Variable.AsString();
						C.Variable.Value = Temp;

						Found = true;
						break;
					}
				}

				if(!Found)
				{
					// AddChannel appends to Channels, so the last entry is the channel just
					// created.
					Recorder.AddChannel(Property);
					PropertyRecorder.PropertyRecorderChannel C = Recorder.Channels[Recorder.Channels.Count - 1];

					// Get Range
					Min = C.Variable.Minimum;
					Max = C.Variable.Maximum;
					string Temp = C.Variable.Value;
					Range = C.Variable.AsString();
					C.Variable.Value = Min.ToString();
					Range = C.Variable.AsString();
					C.Variable.Value = Max.ToString();
					Range = Range + " - " + C.Variable.AsString();
					C.Variable.Value = Temp;
				}
			}
			LastProperty = Property;
		}
	}

	void OnGUI()
	{
		if(Active)
		{
			// Builds "Title (min - max)", or only "min - max" when Title is empty. The label sits
			// 15 pixels below two-thirds of the screen height.
			string L = string.Empty;
			if(Title != string.Empty)
			{
				L = Title + " (";
			}
			L += Range;
			if(Title != string.Empty)
			{
				L += ")";
			}
			GUI.Label(new Rect(10, (Screen.height / 3 * 2) + 15, Screen.width - 20, 30), L);
		}
	}

	void OnPostRender()
	{
		if(Active)
		{
			if(Recorder.Updated)
			{
				Samples = Recorder.GetData(Property, Time.time - 60, Time.time, 1);
			}

			if(Samples == null)
			{
				return;
			}

			// Draw Background
			float ChartTop = 0.3f;
			
			// LoadOrtho maps the viewport to 0..1, so the background covers the bottom 30% of the
			// screen. Values are plotted between 0.025 and 0.25.
			float ChartValueHeight = ChartTop - 0.075f;
			
			GL.PushMatrix();
			GL.LoadOrtho();

			Recorder.ChartBG.SetPass(0);
			GL.Begin(GL.QUADS);
			GL.Color(Color.black);
			GL.Vertex3(0, 0, -2);
			GL.Vertex3(0, ChartTop, -2);
			GL.Vertex3(1, ChartTop, -2);
			GL.Vertex3(1, 0, -2);
			GL.End();

			// This local float hides the string field Range inside this method.
			float Range = Max - Min;

			// Top Border
			GL.Begin(GL.LINES);
			GL.Color(Color.black);
			GL.Vertex3(0, ChartValueHeight + 0.025f, -1);
			GL.Vertex3(1, ChartValueHeight + 0.025f, -1);

			// Bottom Border
			GL.Vertex3(0, 0.025f, -1);
			GL.Vertex3(1, 0.025f, -1);
			GL.End();

			// Draw Data
			Recorder.ChartLine.SetPass(0);
			GL.Begin(GL.LINES);
			GL.Color(Color.white);

			// Dividing by 61 puts sample 0 at x = 1 and sample 59 at about 0.033.
			long SampleSpan = 61;

			float LastX = 0;
			float LastY = 0;
			for(int i = 0; i < Samples.Length; i++)
			{
				long X = i;

				float NewX = 1f - (float)X / (float)SampleSpan;
				float NewY;
				if(Samples[i] != -9999f)
				{
					// Example: with Min 0 and Max 100, a sample of 50 maps to 0.5 * 0.225 + 0.025
					// = 0.1375. A zero range puts every point on the bottom border.
					NewY = (Range != 0f ? (Samples[i] - Min) / Range : 0f) * ChartValueHeight + 0.025f;
				}
				else
				{
					NewY = LastY;
				}

				// For a missing sample (-9999), the line is first drawn flat from the previous
				// value up to that x. LastY is then set to the -999999 marker, so no segment
				// starts from it and the line breaks until the next real sample.
				if(i > 0 && LastY != -999999)
				{
					GL.Vertex3(LastX, LastY, 0.5f);
					GL.Vertex3(NewX, NewY, 0.5f);
				}
				if(Samples[i] == -9999f)
				{
					NewY = -999999;
				}

				LastX = NewX;
				LastY = NewY;
			}

			GL.End();

			GL.PopMatrix();
		}
	}

	public void Escaped()
	{
		// Resets every field that Update checks, so setting Property again registers afresh and
		// rebuilds the channel.
		Active = false;
		Samples = null;
		Property = string.Empty;
		Escapable.RemoveEscapable(this);
		Esc = false;
		LastProperty = string.Empty;
		Recorder.Clear();
	}
}
