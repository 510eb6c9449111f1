/*
 * Draws an on-screen label over the world position of each registered Alerter, with a fade in and
 * out, a per-alert colour and optional action buttons. AddAlerter, RemoveAlerter and Clear edit
 * the list, which Awake must create before any of them run. OnGUI walks the list on each GUI pass
 * and writes timing and placement state back into each Alerter (Transition, PreviousState and
 * PreviousAngle). It can also destroy self-destructing alerters once their fade-out ends. With
 * TryToFit set, a GUI matrix mirrors the label's background so it stays on screen, and
 * PreviousAngle keeps that choice sticky between frames.
 */
using UnityEngine;
using System.Collections.Generic;

public class AlertOverlayCamera : MonoBehaviour
{
	public class Alert
	{
		public GameObject Obj;
		public Alerter A;
		
		public Alert(Alerter Al)
		{
			A = Al;
			Obj = A.gameObject;
		}
	}
	
	public GUISkin Skin;
	public string AlertOverlayTag;
	public bool LiveData;
	public bool TryToFit = true;
	public Material UsedMaterial;
	
	private List<Alert> Alerts;
	
	
    void Awake()
    {
        Alerts = new List<Alert>();
    }
	
	void OnGUI()
	{
		if (Alerts == null) return;
		if (Alerts.Count > 0)
		{
			if (UsedMaterial!=null) UsedMaterial.SetPass(0);
			
			GUI.depth = 100;
			if (Skin!=null) GUI.skin = Skin;
			
			GUIStyle ActionStyle = GUI.skin.GetStyle("ActionButton");
			GUIStyle BackgroundStyle = GUI.skin.GetStyle("AlarmBackground");
			GUIStyle NameStyle = GUI.skin.GetStyle("AlarmName");
			
			for (int i = 0; i < Alerts.Count; i++)
			{
				Alert CurAlert = Alerts[i];
				bool Show = false;
				float Alpha = 1;
				
				// An alerter whose colour has zero alpha gets a default translucent green before
				// drawing.
				if (CurAlert.A.Colour.a==0) CurAlert.A.Colour = new Color(0,0.9f,0,0.9f);				
				
				if (CurAlert.A.State!=Alerter.AlertState.OK)
				{
					// Transition stores the time the alert left OK, so Alpha fades in over one
					// second; 0.4 s after the change, Alpha is 0.4.
					if (CurAlert.A.PreviousState!=CurAlert.A.State)
					{
						CurAlert.A.Transition = Time.time;
						CurAlert.A.PreviousState = CurAlert.A.State;
					}

					Alpha = (Time.time-CurAlert.A.Transition);
					if (Alpha>1) Alpha = 1;
					Show = true;
				}
				else
				{
					if (CurAlert.A.PreviousState!=CurAlert.A.State)
					{
						// The fade-out start is stored negated and shifted by one, which sets it
						// apart from a fade-in time; leaving OK at time 10 stores -11, the alpha
						// step below recovers 10, and Alpha is 0.5 at time 10.5.
						CurAlert.A.Transition = -(Time.time+1);
						CurAlert.A.PreviousState = CurAlert.A.State;
					}					
					
					Alpha = 1 - (Time.time-(-(CurAlert.A.Transition+1)));
					if (Alpha<0) 
					{
						// -1 marks a finished fade-out, and such an alert is hidden; a
						// self-destructing one has its Alerter component destroyed and is dropped,
						// with i stepped back so the next entry is not skipped.
						CurAlert.A.Transition = -1;
						if (CurAlert.A.SelfDestruct)
						{
							Destroy(CurAlert.A);
							Alerts.RemoveAt(i);
							i--;
							continue;
						}
					}
				}
								
				if (CurAlert.A.Transition!=-1) Show = true;
				// Inactive objects are hidden unless the alerter asks to be shown even when
				// disabled.
				if (!CurAlert.Obj.active && !CurAlert.A.EvenWhenDisabled) Show = false;
						
				if (Show)
				{			
					Vector3 Where = Camera.main.WorldToScreenPoint(CurAlert.Obj.transform.position);
					
					// Positive z means the point is in front of the camera; GUI y runs top-down,
					// hence Screen.height minus Where.y.
					if (Where.z>0)
					{	
						Matrix4x4 Orig = GUI.matrix;
						GUI.color = new Color(CurAlert.A.Colour.r,CurAlert.A.Colour.g,CurAlert.A.Colour.b,Alpha*CurAlert.A.Colour.a);
						int Num = 0;
										
						if (CurAlert.A.Interactions!=null) Num = CurAlert.A.Interactions.Length;

						Vector2 NameTextSize = NameStyle.CalcSize(new GUIContent(CurAlert.A.Name));

						// Width is the name width plus 25, and height grows by 18 per interaction,
						// so two interactions give 86; x is shifted left by the background's left
						// border.
						Rect Pos = new Rect(Where.x - BackgroundStyle.border.left,Screen.height-Where.y,NameTextSize.x+25,50+(Num*18));
						Rect RightWay = Pos;
						
						float XFlip = 1;
						float YFlip = 1;
						
						if (TryToFit)
						{
							// Re-orient as necessary to fit on the screen
							if (Pos.x+Pos.width>Screen.width) XFlip = -1;
							if (Pos.y+Pos.height>Screen.height) YFlip = -1;
							
							// PreviousAngle remembers the last orientation (1 mirrored in x, 2 in
							// y, 3 both) and keeps it while the mirrored box still clears the left
							// or top edge, so the label does not flip back and forth at a screen
							// border; mode 3 drops to 1 or 2 when only one axis fails.
							if (CurAlert.A.PreviousAngle==1)
							{
								XFlip = -1;
								if (RightWay.x-RightWay.width<0)
								{
									XFlip = 1;
									CurAlert.A.PreviousAngle = 0;
								}
							}
							
							if (CurAlert.A.PreviousAngle==2)
							{
								YFlip = -1;
								if (RightWay.y-RightWay.height<0)
								{
									YFlip = 1;
									CurAlert.A.PreviousAngle = 0;
								}
							}
							
							if (CurAlert.A.PreviousAngle==3)
							{
								XFlip = -1;
								YFlip = -1;
								
								if (RightWay.x-RightWay.width<0)
								{
									XFlip = 1;
									CurAlert.A.PreviousAngle = 0;
								}
								if (RightWay.y-RightWay.height<0) YFlip = 1;
								
								if (XFlip==1 && YFlip==-1) CurAlert.A.PreviousAngle = 1;
								if (XFlip==-1 && YFlip==1) CurAlert.A.PreviousAngle = 2;
							}
													
							if (XFlip==-1 || YFlip==-1)
							{
								// Move to 0,0
								Matrix4x4 move1 = Matrix4x4.TRS(new Vector3(-Pos.x,-Pos.y,0), Quaternion.identity, new Vector3(1.0f, 1.0f, 1.0f));
								Matrix4x4 matrix;
								
								if (XFlip==1) matrix = Matrix4x4.TRS(new Vector3(Pos.x,Pos.y,0), Quaternion.identity, new Vector3(1.0f, 1.0f, 1.0f));
								else
								{
									matrix = Matrix4x4.TRS(
										new Vector3(Pos.x+BackgroundStyle.border.left*2,Pos.y,0), Quaternion.identity, new Vector3(1.0f, 1.0f, 1.0f));
								}
										
								// The matrix moves the box to the origin, mirrors it by the flip
								// signs and moves it back; an x flip adds twice the left border so
								// the mirrored border still meets the anchor.
								GUI.matrix = matrix * Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 0, 0), new Vector3(XFlip, YFlip, 1f)) * move1;   

								if (XFlip==-1 && YFlip==1) 
								{
									// RightWay is the unmirrored rect covering the same area as
									// the mirrored background, so the text can be drawn readable
									// once the matrix is restored.
									RightWay = new Rect(Pos.x-Pos.width+BackgroundStyle.border.left*2,Pos.y,Pos.width,Pos.height);
									CurAlert.A.PreviousAngle = 1;
								}
								
								if (XFlip==-1 && YFlip==-1) 
								{
									RightWay = new Rect(Pos.x-Pos.width+BackgroundStyle.border.left*2,Pos.y-Pos.height-10,Pos.width,Pos.height);
									CurAlert.A.PreviousAngle = 3;
								}
								
								if (XFlip==1 && YFlip==-1) 
								{
									RightWay = new Rect(Pos.x,Pos.y-Pos.height-10,Pos.width,Pos.height);
									CurAlert.A.PreviousAngle = 2;
								}
							}
						}

						// Only the background is drawn mirrored; the name and buttons use the
						// restored matrix.
						GUI.Label(Pos, string.Empty, BackgroundStyle);
						GUI.color = new Color(1,1,1,Alpha);
						Pos = RightWay;
						GUI.matrix = Orig;
								
						GUI.Label(Pos, CurAlert.A.Name, NameStyle);
						if (UsedMaterial!=null) UsedMaterial.color = Color.white;
						
						if (!LiveData)
						{
							// Interaction buttons start 45 below the label top and step down 15
							// each.
							float OffsetY = Pos.y+45;
							if (CurAlert.A.Interactions!=null)
							{
								foreach (string s in CurAlert.A.Interactions)
								{
									float TextWidth = ActionStyle.CalcSize(new GUIContent(s)).x;
									
									if (GUI.Button(new Rect(Pos.x+10,OffsetY,TextWidth,20),s,ActionStyle))
									{
										Debug.Log("Launching An Interaction!");
									}
									OffsetY += 15;
								}
							}
						}
						else
						{
							// This button is placed from the anchor's screen y, not from the
							// re-oriented rect.
							if (GUI.Button(new Rect(Pos.x+10,Screen.height-((Where.y)-45),220,20),"Acknowledge Alarm",Skin.GetStyle("ActionButton")))
							{
								Debug.Log("Acknowledge Alarm");
							}
						}
						
						GUI.color = Color.white;
					}
				}
				else
				{
					Debug.Log("Not Drawing "+CurAlert.A.Name);
				}
			}
		}
	}
	
	
	public void AddAlerter(Alerter A)
	{
		// Awake must have run first; nothing stops the same alerter being added twice.
		Alerts.Add(new Alert(A));
	}
	
	public void RemoveAlerter(Alerter A)
	{
		// Stepping i back after a removal keeps the next entry from being skipped, so every
		// matching entry, duplicates included, is removed.
		for (int i = 0; i < Alerts.Count; i++)
		{
			if (Alerts[i].A==A)
			{
				Alerts.RemoveAt(i);
				i--;
			}
		}
	}
	
	public void Clear()
	{
		Alerts.Clear();
	}
}
