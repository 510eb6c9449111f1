/*
 * Fades a full-screen overlay in or out over about one second while blocking script progress;
 * ScriptSystemUI only holds assets. Each step records Time.time in Begin and sets the overlay's
 * alpha from elapsed seconds on every OnUpdate.
 */
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;

public class ScriptSystemUI : MonoBehaviour
{
	public GUISkin	Skin;
	public Texture2D Black;
	public Texture2D NextImage;
	public MovieTexture[]	Movies;
}

class scriptfadeto : ScriptStep
{
	float Timing=-1;
	Color	BaseColor = Color.black;
	public string Colour = "black";
	public override void Begin()
	{
		State = StepStyle.blocking;
		Timing = Time.time;
		Parent.UI.FadeTo.gameObject.SetActive(true);
		// The parent is activated too, because a child stays hidden while its parent is inactive.
		Parent.UI.FadeTo.gameObject.transform.parent.gameObject.SetActive(true);

		// Any other Colour, including "White", keeps black.
		if (Colour=="white")
			BaseColor = Color.white;
	}

	public override void OnUpdate ()
	{
		float t = Time.time-Timing;
		
		// Alpha equals elapsed seconds, so 0.5 s gives half opacity.
		Parent.UI.FadeTo.color = new Color(BaseColor.r,BaseColor.g,BaseColor.b,t);
		if (t>1)
			Finished();
	}

	public override void Cleanup ()
	{
		Parent.UI.FadeTo.gameObject.SetActive(false);
		base.Cleanup ();
	}
}

class scriptfadefrom : ScriptStep
{
	float Timing=-1;
	Color	BaseColor = Color.black;
	public string Colour = "black";
	public override void Begin()
	{
		State = StepStyle.blocking;
		Timing = Time.time;
		Parent.UI.FadeTo.gameObject.SetActive(true);
		Parent.UI.FadeTo.gameObject.transform.parent.gameObject.SetActive(true);

		if (Colour=="white")
			BaseColor = Color.white;
	}

	
	public override void OnUpdate ()
	{
		float t = Time.time-Timing;
		
		// Alpha is 1 - t, so 0.25 s gives 0.75 opacity.
		Parent.UI.FadeTo.color = new Color(BaseColor.r,BaseColor.g,BaseColor.b,1.0f-t);
		if (t>1)
		{
			// Hides the overlay and its parent once it is fully transparent.
			Parent.UI.FadeTo.gameObject.SetActive(false);
			Parent.UI.FadeTo.gameObject.transform.parent.gameObject.SetActive(false);
			
			
			Finished();
		} 
	}
	
	public override void Cleanup ()
	{
		Parent.UI.FadeTo.gameObject.SetActive(false);
		base.Cleanup ();
	}
}
