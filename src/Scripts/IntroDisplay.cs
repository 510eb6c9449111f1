using UnityEngine;

[System.Serializable]
public class ControlInfo
{
	public string Name;
	public string Key;
	public Texture2D Image;
	public bool AndroidOption;
}

public class IntroDisplay : MonoBehaviour
	,EscapableAction
{
	public float TimeToAppearance = 5.0f;
	public ControlInfo[] Controls;
	public GUISkin Skin;
	public Font HDPIFont;
	ScriptSystem2 Sys;
	/// <summary>
	/// Static so StartIt needs no instance; Update handles it once and clears it.
	/// </summary>
	static bool StartIntro;
	public static void StartIt()
	{
		StartIntro=true;
	}
	public Texture2D ControlLogo;
	private LinearTimer CountUp;
	int Mode = 0;
	private Vector3 CameraPos;
	private Quaternion CameraRot;
	private Camera Cam;
	private float LastStill;
	private GameObject PlantRuleObject;
	void Start()
	{
		Cam = Camera.main;
		CountUp = new LinearTimer (1.0f);
		CountUp.Start ();
		Mode = -1;
		
		PlantRuleObject = GameObject.Find("Plant Rules");
	}
	void OnGUI()
	{
	}
	
static IntroDisplay()
{
	StartIntro=false;
}
	
	
	void Update()
	{
		// Same release steps as Escaped, without destroying Sys, once playback ends.
		if(Sys!=null && !Sys.Playing)
		{
			Sys=null;
			ControlSystem.UnlockControl(gameObject);
			PlantRuleObject.active=true;
			Escapable.RemoveEscapable(this);
		}
		// LastStill holds the last time the camera moved or playback ran.
		if(CameraPos!=Cam.transform.position)
		{
			LastStill=Time.time;
			CameraPos=Cam.transform.position;
		}
		if(CameraRot!=Cam.transform.rotation)
		{
			LastStill=Time.time;
			CameraRot=Cam.transform.rotation;
		}
		if(Sys!=null && Sys.Playing)
		{
		LastStill=Time.time;
		}
		// After over five still seconds in mode 5, it returns to mode -1 and restarts the
		// one-second timer, e.g. last movement at t=10 triggers after t=15.
		if(Mode==5 && Time.time-LastStill>5)
		{
			Mode = -1;
			CountUp.Reset ();
			CountUp.Duration = 1.0f;
			CountUp.Start ();
		}
		if(Input.GetKeyDown(KeyCode.I)|| StartIntro)
		{
			StartIntro=false;
			// Does nothing while a script system exists, so control is not locked twice.
			if(Sys==null)
			{
				Mode=5;
				ControlSystem.LockControl(gameObject);

					DisplayModeBase Base = DataCore.GetCore().GetComponent<DisplayModeBase>();
					if(Base.ModeName!="None")
					{
						Base.ModeName="None";
					}
				
				Escapable.AddEscapable(this

                   	, true
                );
			}
		}
	}
	public void Escaped()
	{
		if(Sys!=null)
		{
			Destroy(Sys);
			Sys=null;
			ControlSystem.UnlockControl(gameObject);
			PlantRuleObject.active=true;
			DisplayModeBase Base = DataCore.GetCore().GetComponent<DisplayModeBase>();
			if(Base.ModeName!="None")
			{
				Base.ModeName="None";
			}
			Cursor.visible=true;
			Escapable.RemoveEscapable(this);
		}
	}
}
