/*
 * Adds a Bounce to the hierarchy object named by Target, setting it up from string fields, then
 * finishes the step at once.
 */
using UnityEngine;
public class scriptbounceeffect : ScriptStep
{
	
	public string Target = string.Empty;
	public string Amount = "1";
	
	public string UpperAmount = string.Empty;
	
	public string LowerAmount = string.Empty;

	
	public string Speed = "1";
	
	public string Axis = "0,1,0";
	
	public string Local = "true";
	
	public override void Begin()
	{
		base.Begin();

		GameObject O = VEAssetHierarchy.Find(Target);
		// A missing target still calls Finished, so the script goes on without the effect.
		if (O == null) {
			Finished ();
			return;
		}
	
		Bounce BounceRef = O.AddComponent<Bounce> ();
		
		// Both bounds must be non-empty to be used; otherwise Amount becomes the upper bound and 0
		// the lower bound.
		if (UpperAmount != string.Empty && LowerAmount != string.Empty) {
			BounceRef.UpperAmount = ParseFloat (UpperAmount);
			BounceRef.LowerAmount = ParseFloat (LowerAmount);
		}else{
			BounceRef.UpperAmount = ParseFloat(Amount);
			BounceRef.LowerAmount = 0f;
		}
		BounceRef.Speed = ParseFloat (Speed);
		
		BounceRef.Axis = ParseVector3 (Axis);
		
		BounceRef.Local = ParseBool (Local);
		Finished ();
	}
}
