using UnityEngine;

public class PhysicsLerp
{
	public CharacterMotor RigidMotor;			//CharacterMotor to use, or null if none (this saves on calls to GetComponent over and over)
	public Rigidbody RigidSource;				//Rigidbody to use, or null if none.
	public GameObject Source;
	private bool isDone = false;
	public float MaxSpeed;

	public Vector3 TargetLocation = Vector3.zero;	//The target to reolve to.
	public Quaternion TargetOrientation = Quaternion.identity;
	public Vector3 TargetVelocity = Vector3.zero;

	//Constructor.
	public PhysicsLerp(GameObject G)
	{
		// Looked up once here. Either may be null when the object lacks that component.
		RigidMotor = G.GetComponent<CharacterMotor>();
		RigidSource = G.GetComponent<Rigidbody>();
		Source = G;
	}

	//Done?
	public bool Done
	{
		get
		{
			return isDone;
		}
	}

	//Initialise.
	private void Init ()
	{
        //We need to know if this is a character motor so we know what to limit us to speed-wise.
        if ( RigidMotor != null )
		    MaxSpeed = RigidMotor.movement.maxForwardSpeed;

		isDone = false;
	}
	
	// Update is called once per frame
	private void Update ()
	{
    }
}
