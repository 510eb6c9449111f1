using UnityEngine;

public class ControlLerp
{
	public CharacterMotor Mtr;			//CharacterMotor to use, or null if none (this saves on calls to GetComponent over and over)
	public CharacterController Ctrl;	//CharacterController to use, or null if none.
	public Rigidbody Rb;				//Rigidbody to use, or null if none.
	public Transform T;					//The transform to move.

	public Vector3 Destination;			//Where we want to go.

	public bool Complete = false;		//Set to true when we reach the destination.

	/// <summary>
	/// Components are looked up once here, so any added to G later are not seen.
	/// </summary>
	public ControlLerp(GameObject G)
	{
		Mtr = G.GetComponent<CharacterMotor>();
		Ctrl = G.GetComponent<CharacterController>();
		Rb = G.GetComponent<Rigidbody>();
		T = G.transform;
	}
	
	public void Update ()
	{
		Vector3 diff = T.position - Destination;

		// Within 0.08 units counts as arrived; this sets Complete and writes no input.
		if (diff.magnitude < 0.08f)
		{
			Complete = true;
			return;
		}

		//This formula calculates the distance required to stop based on input deceleration.
		//This works in the same way as the formula in the CharacterMotor class, except our deceleration
		//is not an input axis (because there isn't one).
		float CurrentVelocity;
		float DecelDist;

		// Ctrl and Mtr are used without null checks, so G needs both a CharacterController and a
		// CharacterMotor.
		CurrentVelocity = Ctrl.velocity.magnitude;
		// Stopping distance is v²/(2a): at 4 units/s with acceleration 8, that is 16/16 = 1 unit.
		DecelDist = CurrentVelocity * CurrentVelocity / (2.0f * Mtr.movement.maxGroundAcceleration);

		//Time to stop moving?
		if (diff.magnitude <= Mathf.Abs(DecelDist))
		{
			Mtr.inputMoveDirection = Vector3.zero;
		} 
		else
		{
			//Apply velocity towards the destination.
			Mtr.inputMoveDirection = -diff.normalized;
		}
    }
}
