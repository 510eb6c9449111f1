/*
 * Each frame this turns the object about one hinge axis to face ConnectedTo and rescales Rod by
 * how far RodEnd has moved. Start records the fixed body length, the starting extension and Rod's
 * starting scale, and Update measures against them. Directions are taken in parent space, so a
 * parent transform is needed.
 */
using UnityEngine;
using System;

public class CylinderStretch : MonoBehaviour {
	public Transform ConnectedTo;
	public Transform Rod;
	public Transform RodEnd;
	public bool Invert = false;
	public Vector3 ScaleMultiplier = new Vector3(0f, 1f, 0f);
	public float RotationOffset = -90f;
	public Vector3 LocalReferenceVector = new Vector3(0f, 0f, 1f);
	public Vector3 HingeVector = new Vector3(0f, 1f, 0f);
	private Vector3 m_Target = Vector3.zero;
	private Vector3 m_OriginalScale = Vector3.zero;
	private float m_OriginalDist;
	private float CylLength;
	private float OffsetAngle;
	private int[] Neg;
	// Use this for initialization
	void Start () {
		Neg = new int[3];
		m_Target = ConnectedTo.InverseTransformPoint (RodEnd.position);
		// Fixed base length from this anchor to Rod; it is subtracted from every later
		// anchor-to-RodEnd distance so only the extension is scaled.
		CylLength = (this.Rod.transform.position - this.transform.position).magnitude;
		float mCyl = (this.RodEnd.transform.position - this.transform.position).magnitude - CylLength;
		m_OriginalScale = Rod.transform.localScale;
		m_OriginalDist = mCyl;
		//Work out the angle to compensate for "up" being slightly off if the anchors are not aligned with the ConnectedTo object's local axis alignment
		Vector3 XAxis = transform.parent.InverseTransformPoint (ConnectedTo.position) - transform.parent.InverseTransformPoint (transform.position);
		XAxis.Normalize ();
		Vector3 X = XAxis;
		if (HingeVector.x == 1f) { X.x = X.y; X.y = X.z; }
		if (HingeVector.y == 1f) { X.y = X.z; }
		OffsetAngle = Mathf.Rad2Deg * Mathf.Atan2 (X.y, X.x);
        Vector3 oA = transform.localRotation.eulerAngles;
        oA.x *= HingeVector.x; oA.y *= HingeVector.y; oA.z *= HingeVector.z;
        float oAL = oA.x + oA.y + oA.z;
        OffsetAngle = oAL - OffsetAngle;
        OffsetAngle = RotationOffset;
	}
	
	/// <summary>
	/// The swaps put the two axes perpendicular to the hinge into X.x and X.y: hinge x uses (y,z),
	/// hinge y uses (x,z), hinge z keeps (x,y). For example, direction (1,1,0) with hinge z gives
	/// 45, plus the default -90, so the local rotation becomes (0,0,-45).
	/// </summary>
	void SolveLockedAxisRotation () {
		Vector3 XAxis = transform.parent.InverseTransformPoint (ConnectedTo.position) - transform.parent.InverseTransformPoint (transform.position);
		XAxis.Normalize ();
		Vector3 X = XAxis;
		if (HingeVector.x == 1f) { X.x = X.y; X.y = X.z; }
		if (HingeVector.y == 1f) { X.y = X.z; }
		float oA = Mathf.Rad2Deg * Mathf.Atan2 (X.y, X.x);
		if (Invert)
			oA = -(oA + RotationOffset);
		else
			oA += RotationOffset;
		// Replaces the whole local rotation, so rotation about the other axes is dropped.
		transform.localRotation = Quaternion.Euler (HingeVector * oA);
	}
	
	void Update () {
		Vector3 Diff = RodEnd.transform.position - this.transform.position;
		float mCyl = Diff.magnitude - CylLength;
		// Ratio of the current extension to the one at Start. With base 1 and a start distance of
		// 3, the extension is 2; a distance of 2 now gives 0.5.
		float Percentage = (mCyl / m_OriginalDist);
		float Angle = Mathf.Acos (Vector3.Dot (LocalReferenceVector, Diff)) * Mathf.Rad2Deg;
		SolveLockedAxisRotation ();
		Vector3 NewScale = (m_OriginalScale * Percentage);
		// Each ScaleMultiplier component is a Lerp weight clamped to 0..1. A weight of 1 snaps
		// that axis to the new scale and 0 leaves it unchanged, so the default stretches only y.
		Rod.transform.localScale = new Vector3(
			Mathf.Lerp (Rod.transform.localScale.x, NewScale.x, ScaleMultiplier.x),
			Mathf.Lerp (Rod.transform.localScale.y, NewScale.y, ScaleMultiplier.y),
			Mathf.Lerp (Rod.transform.localScale.z, NewScale.z, ScaleMultiplier.z)
		);
	}
	
	void OnDrawGizmos () {
		Gizmos.color = Color.green;
		Gizmos.DrawLine (this.transform.position, this.transform.position + this.transform.parent.TransformVector(LocalReferenceVector).normalized);
		Gizmos.color = Color.red;
		Gizmos.DrawLine (this.transform.position, RodEnd.transform.position);
	}
}
