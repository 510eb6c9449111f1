/*
 * Four visibility steps. disablevision and enablevision walk the target and all its descendants,
 * setting SharedVariable.Visible and enabling or disabling every DisplayMode component.
 * refreshvision asks the DisplayModeBase on DataCore to recompute visibility. risingindicator
 * spawns an active copy of an inactive prefab at the target's render centre, scales it to the
 * target's largest renderer dimension, and raises it by the target hierarchy's height over
 * Duration seconds. Its green alpha fades in over the first tenth and out over the last tenth.
 */
using UnityEngine;
using System;

using static ScriptSystem2;

public class disablevision : ScriptStep 
{
	public string Target;
	
	public override void Begin() 
	{
		GameObject theObject = Parent.GetObjectByName (Target);

		if (theObject == null)
		{
			Debug.LogError ("UNABLE TO FIND TARGET: " + Target);
		}
		else
		{
			DisableVision(theObject);
		}

		Finished ();
	}

	/// <summary>
	/// Depth-first recursion over the whole hierarchy; every descendant is affected, not only the
	/// named object.
	/// </summary>
	void DisableVision(GameObject GO)
	{
		SharedVariable[] list = GO.GetComponents<SharedVariable> ();
		foreach (SharedVariable SV in list) 
		{
			SV.Visible = false;
		}

		// Stop display mode disable components
		DisplayMode[] DMs = GO.GetComponents<DisplayMode> ();
		foreach (DisplayMode DM in DMs) 
		{
			DM.enabled = false;
		}
		
		for (int i=0; i < GO.transform.childCount; i++) 
		{
			DisableVision(GO.transform.GetChild(i).gameObject);
		}
	}
}

public class enablevision : ScriptStep 
{
	public string Target;
	
	public override void Begin() 
	{
		GameObject theObject = Parent.GetObjectByName (Target);
		
		if (theObject == null)
		{
			Debug.LogError ("UNABLE TO FIND TARGET: " + Target);
		}
		else
		{
			EnableVision(theObject);
		}

		Finished ();
	}
	
	/// <summary>
	/// Mirror of DisableVision with the values reversed.
	/// </summary>
	void EnableVision(GameObject GO)
	{
		SharedVariable[] list = GO.GetComponents<SharedVariable> ();
		foreach (SharedVariable SV in list) 
		{
			SV.Visible = true;
		}

		DisplayMode[] DMs = GO.GetComponents<DisplayMode> ();
		foreach (DisplayMode DM in DMs) 
		{
			DM.enabled = true;
		}
		
		for (int i=0; i < GO.transform.childCount; i++) 
		{
			EnableVision(GO.transform.GetChild(i).gameObject);
		}
	}

}

public class refreshvision : ScriptStep
{
	public string Target;

	public override void Begin() 
	{
		// Only the DataCore's DisplayModeBase is refreshed.
		DisplayModeBase dmb = DataCore.GetCore().GetComponent<DisplayModeBase>();
		dmb.RefreshVisible();

		Finished ();
	}
}

public class risingindicator : ScriptStep 
{
	public string Target;
	public string With;
	GameObject Targ;
	GameObject Clone;

	/// <summary>
	/// Duration is in seconds; if it fails to parse, the empty catch leaves Timing at 1.0.
	/// </summary>
	public string Duration = "1";
	float Timing = 1.0f;

	Vector3 PositionFrom = Vector3.zero;
	Vector3 PositionTo = Vector3.zero;

	float StartTime = -1.0f;

	public override void Begin() 
	{
		Targ = Parent.GetObjectByName (Target);
		GameObject Prefab = Parent.GetInactiveObjectByName (With);

		try
		{
				Timing = float.Parse (Duration);
		}
		catch
		{
		}


		// The prefab comes from an inactive object, so Activate turns on the clone and all its
		// children.
		Clone = UnityEngine.Object.Instantiate(Prefab);		
		Activate (Clone);

		Vector2 TargetExtent = GetObjectVerticalExtent (Targ);
		// Adjust is the hierarchy's total height; bounds spanning y 0.5 to 2.5 make the clone rise
		// 2 units.
		float Adjust = TargetExtent.y - TargetExtent.x;


		PositionFrom = Targ.GetComponent<Renderer> ().bounds.center;
		PositionTo = new Vector3 (PositionFrom.x, PositionFrom.y + Adjust, PositionFrom.z);

		Clone.transform.position = PositionFrom;

		float Size = GetObjectSize (Targ);
		Clone.transform.localScale = new Vector3(Size,Size,Size);


		StartTime = Time.time;


	}

	Vector2 GetObjectVerticalExtent(GameObject G)
	 {
			// x holds the lowest y and y the highest; starting at +∞/−∞ lets the first bounds
			// replace both, and a hierarchy with no renderers returns (+∞, −∞).
			Vector2 HighLow = new Vector2 (float.PositiveInfinity, float.NegativeInfinity);
			// Check for Y highest and lowest
			if (G.GetComponent <Renderer> () != null) 
			{
				Bounds BL = G.GetComponent <Renderer> ().bounds;
				
				if (BL.center.y + BL.extents.y > HighLow.y) 
				{					
					HighLow = new Vector2 (HighLow.x, BL.center.y + BL.extents.y);				
				}
				
				if (BL.center.y - BL.extents.y < HighLow.x) 
				{
					HighLow = new Vector2 (BL.center.y - BL.extents.y, HighLow.y);
				}
			}
				
				for (int i=0; i < G.transform.childCount; i++) {
						Vector2 HighLow2 = GetObjectVerticalExtent (G.transform.GetChild (i).gameObject);
						
						if (HighLow2.y > HighLow.y) {
								HighLow = new Vector2 (HighLow.x, HighLow2.y);
						}
						
						if (HighLow2.x < HighLow.x) {
								HighLow = new Vector2 (HighLow2.x, HighLow.y);
						}
				}
				
				return HighLow;
		}

	/// <summary>
	/// If the object itself has a renderer, its largest bound axis is returned and children are
	/// ignored; otherwise it returns the maximum over children, or 0 if there are none.
	/// </summary>
	float GetObjectSize(GameObject G)
	{
		if (G.GetComponent <Renderer> () != null) 
		{
			Bounds BL = G.GetComponent <Renderer> ().bounds;

			float HighDiff = BL.size.x;
			if(BL.size.y > HighDiff)
			{
				HighDiff = BL.size.y;
			}

			if(BL.size.z > HighDiff)
			{
				HighDiff = BL.size.z;
			}

			return HighDiff;

		}

		float Size = 0.0f;
		
		for (int i=0; i < G.transform.childCount; i++) 
		{
			float Size2 = GetObjectSize(G.transform.GetChild(i).gameObject);
			if(Size2 > Size)
			{
				Size = Size2;
			}
		}
		
		return Size;
	}

	void Activate(GameObject G)
	{
		G.active = true;
		for(int i=0; i < G.transform.childCount; i++)
		{
			Activate(G.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Skip removes the clone immediately and finishes without finishing the rise.
	/// </summary>
	public override void Skip()
	{
		if (Clone != null) 
		{
			UnityEngine.Object.Destroy(Clone);
			Clone = null;
		}

		Finished ();
	}

	public override void Cleanup() {

		if (Clone != null) 
		{
			UnityEngine.Object.Destroy(Clone);
		}
	}

	public override void OnUpdate() 
	{
		if (Clone == null) {
			return;
		}
	
		// Progress runs 0 to 1 over Timing; with Timing 2, one second in gives 0.5.
		float Progress = (Time.time - StartTime) / Timing;

		if (Progress >= 1) 
		{
			// At full progress the step finishes and the clone is destroyed, so later updates
			// return early.
			Progress = 1;
			Finished();
			UnityEngine.Object.Destroy(Clone);
			Clone = null;
			return;
		}

		if (Progress < 0.1f) 
		{
			// Fade in: Progress 0.05 gives alpha 0.5; symmetrically, Progress 0.95 below gives 0.5
			// while fading out.
			float Blend = Progress * 10;
			Clone.GetComponent <Renderer> ().material.SetColor ("_Color", new Color (0.0f, 1.0f, 0.0f, Blend));
		}

		if (Progress > 0.9f) 
		{
			float Blend = 1 - ((Progress - 0.9f) * 10);
			Clone.GetComponent <Renderer> ().material.SetColor ("_Color", new Color (0.0f, 1.0f, 0.0f, Blend));
		}

		Clone.transform.position = Vector3.Lerp (PositionFrom, PositionTo, Progress);
	}
}
