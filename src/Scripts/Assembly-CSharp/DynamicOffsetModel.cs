/*
 * Parses its string settings into an OffsetMesh added to the same object: comma-separated position
 * and rotation offsets, a random Y rotation flag and a variance number.
 */
using System;
using UnityEngine;

public class DynamicOffsetModel : DynamicBehaviour
{
	public String PositionOffset="0,0,0";
    public String RotationOffset="0,0,0";
    public String RandomRotation = "false";
    public String Variance = "0";


    public override Created Apply()
    {
        OffsetMesh Offset = gameObject.AddComponent<OffsetMesh>();
        Offset.Offset = ParseVector3(PositionOffset);
        Offset.ROffset = ParseVector3(RotationOffset);
        Offset.RandomRotateY=ParseBool(RandomRotation, String.Empty, null);
        Offset.Variance = ParseFloat(Variance, String.Empty, null, String.Empty);
        
        return new Created(Internals.ToArray(), null);	   
    }

}
