/*
 * Scales the object by Value while the effect is applied and restores the saved scale afterwards.
 */
using UnityEngine;

public class Magnification : VisionModeEffect
{		
	public Vector3 OriginalScale;
	
	public float Value=1f;
	
	public override void Apply()
	{
		// Apply and Unapply must alternate, or the saved scale becomes the magnified one.
		OriginalScale = transform.localScale;
		transform.localScale*=Value;
		base.Apply();
	}
	
	public override void Unapply()
	{
		transform.localScale  = OriginalScale;
		base.Unapply();
	}


}
