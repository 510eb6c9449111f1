/*
 * Spawns a 2D indicator prefab from Resources beside a target object, labels and colours it, and
 * sizes it from the target's meshes. Begin resolves the target, picks a prefab by Style, places
 * and scales it, then marks the step persistent. OnUpdate keeps the label facing the main camera
 * until Cleanup destroys it.
 */
using UnityEngine;
using UnityEngine.UI;

public class scriptindicator : ScriptStep
{
public GameObject Targ;
	public string Target=string.Empty;
	public string Text="HERE";
	public string Offset="1,0,0";
	public string Facing="-1,0,0";
	public string Scale="1";
	public string Style="Large 2D";
	public string Colour="0,1,0";
	public string LockToCamera="1";

	private Camera LockCam;
	Vector3 OffsetAngle=Vector3.zero;
	GameObject ActiveLabel;
		
public scriptindicator()
{}

public override void Begin()
{
base.Begin();

// A Targ assigned directly wins over the name lookup, and with no target the step finishes without
// spawning anything.
if (Targ==null) Targ=Parent.GetObjectByName(Target);
if (Targ==null)
{
	Finished();
	return;
}

string Which="LargeIndicator"; // Assume

// Case and spaces are ignored, so "Small Top 2D" matches "smalltop2d", and any unmatched style
// keeps LargeIndicator.
switch(Style.ToLower().Replace(" ",string.Empty))
{
case "smalltop2d": Which="SmallIndicatorTop"; break;
case "smallmid2d": Which="SmallIndicatorMid"; break;
case "speechmid": Which="BubbleIndicatorBottom"; break;
}

GameObject Ind=(GameObject) Resources.Load("ScriptSystem/Indicators/2D/"+Which);

if (Ind == null)
{
	Debug.LogError("Indicator object not found - please check your Resources folder");
	Finished();
	return;
}

GameObject Out=Object.Instantiate(Ind);


// Place according to offset
string []Tk=Offset.Split(',');
// Offset and Facing each need three comma-separated numbers, and these parses have no guard.
Vector3 Off=new Vector3(float.Parse(Tk[0]),float.Parse(Tk[1]),float.Parse(Tk[2]));
Out.transform.position=Targ.transform.position+Off;

Tk=Facing.Split(',');
OffsetAngle=new Vector3(float.Parse(Tk[0]),float.Parse(Tk[1]),float.Parse(Tk[2]));
Out.transform.localRotation=Quaternion.Euler(OffsetAngle);

Out.SetActive(true);

// Scale according to object bounds
Bounds B =new Bounds(Targ.transform.position,Vector3.zero);
MeshRenderer []Mrs=Targ.GetComponentsInChildren<MeshRenderer>();

foreach(Renderer R in Mrs)
		{
        B.Encapsulate(R.bounds);
		}

float Factor=1;
// A Scale that fails to parse leaves the factor at 1.
try { Factor=float.Parse(Scale); } catch {};

// The size comes from the smallest side of the box around all child meshes, so a box of (2,4,3)
// with Scale "1.5" gives 3 on each axis.
float Mult=Mathf.Min(Mathf.Min(B.size.x,B.size.y),B.size.z);
Out.transform.localScale=new Vector3(Mult,Mult,Mult)*Factor;

// Set label text
Text T=Out.GetComponentInChildren<Text>();
T.text=Text;

// The step is made persistent instead of calling Finished, so the label stays until Cleanup.
State=StepStyle.persistent;
ActiveLabel=Out;

	// Set Colour
	try
	{
	Tk=Colour.Split(',');
	Vector3 Col=new Vector3(float.Parse(Tk[0]),float.Parse(Tk[1]),float.Parse(Tk[2]));
	
	Image []Imgs=Out.GetComponentsInChildren<Image>();
	foreach(Image I in Imgs)
		{
		// Only images named Foreground are tinted, and a malformed Colour string is skipped by the
		// catch.
		if (I.gameObject.name=="Foreground")
		I.color=new Color(Col.x,Col.y,Col.z);
		}
	}
catch {}

	// Lock to camera
	switch(LockToCamera.ToLower())
	{
	case "1":
	case "y":
	case "yes":
	case "true":
		LockCam=Camera.main;
	break;
	default:
	{
	LockCam=Camera.main;
	}
	break;
	}
	
	OnUpdate();
}

public override void OnUpdate()
	{
	if (LockCam!=null && ActiveLabel!=null)
		{
		ActiveLabel.transform.LookAt(LockCam.transform ,LockCam.transform.up);
		
		// After LookAt, the label is turned 180 degrees about its own Y, then the Facing angles
		// are applied on top.
		ActiveLabel.transform.Rotate(0,180,0,Space.Self);
		ActiveLabel.transform.Rotate(OffsetAngle,Space.Self);
		}
	}
	
public override void Cleanup() 
	{
		base.Cleanup();
		
		if (ActiveLabel!=null)
			{
			Object.Destroy(ActiveLabel);
			ActiveLabel=null;
			}
	}
}
