/*
 * Keeps an object at a fixed offset in Parent's local space, turned toward Parent with the same
 * relative twist it had when set up.
 */
using UnityEngine;

public class MaintainFlatVector : MonoBehaviour
{
	public GameObject Parent;
	Quaternion BaseOffset = Quaternion.identity;

	Vector3 RelativeVector;
	float Distance = 0.0f;


	void Start()
	{
		Initialise();
	}


	public void Initialise()
	{
		// A non-zero Distance marks it as set up, so calling this before Start makes Start's call
		// do nothing; an object at Parent's origin is set up again.
		if (Distance != 0.0f)
		{
			return;
		}
		Vector3 Orig = Parent.transform.position - transform.position;
		RelativeVector = Parent.transform.worldToLocalMatrix.MultiplyPoint(gameObject.transform.position);
		BaseOffset = transform.rotation;
		Distance = RelativeVector.magnitude;
		Debug.Log("Setting Up Vector Maintenance - " + Orig.ToString() + " away ( " + RelativeVector.ToString() + " in local terms )");

		Quaternion O = Quaternion.LookRotation(Orig, Vector3.up);
		// Stored relative to the look-at-Parent rotation so Update's R * BaseOffset reproduces the
		// starting rotation.
		BaseOffset = Quaternion.Inverse(O) * transform.rotation;
	}

	void Update()
	{
		if (Parent == null)
		{
			enabled = false;
			return;
		}

		Vector3 RelativeWorldPosition = Parent.transform.localToWorldMatrix.MultiplyPoint(RelativeVector);

		transform.position = RelativeWorldPosition;

		Quaternion R = Quaternion.LookRotation(Parent.transform.position - RelativeWorldPosition, Vector3.up);
		transform.rotation = R * BaseOffset;
	}

	void OnDrawGizmos()
	{
	}
}
