using UnityEngine;

/// <summary>
/// Walks the player to a start pose, then plays Clip on him while control is taken.
/// </summary>
public class PlayerAnimationInteraction : Interaction
{
	public AnimationClip Clip;		//The animation clip to 'move stuff'.
	public GameObject On;			//The player character.
	public Vector3 StartingPosition;	//Where the player must animate from.
	public Quaternion StartingRotation;	//What rotation the player should be in when animation starts.
	public Quaternion CameraStartingRotation;	//What rotation the player's camera should be in when animation starts.
	public float AnimationWalkSpeed = 3.0f;		//An estimation of speed during animation, used to calculate how long walking will take to get there.
	public float AnimationTurnSpeed = 40.0f;		//An estimation of turning speed during animation, used to calculate how long walking will take to get there.

	//Stuff we need to record before animating the player.
    private AnimationState Watching;
    private int Step;					//If we have not started the animation (i.e. we are still walking) this is 1.  If we are animating this is 2.
	private float TotalTime;			//The tiem it will take to walk to the start point.
	private float InitialDist;				//The distance to walk.
	private ControlLerp Cont;			//A class to use to help the player walk.
	private Vector3 FromPosition;		//Where the player is now.
	private Quaternion FromRotation;	//The rotation of the player.
	private Quaternion CameraFromRotation;		//The rotation of the player's camera.
	private CameraAndMovement CM;		//The cam and move component of the player (if any).

	// Use this for initialization
	void Start ()
	{
	}	
	
	// Update is called once per frame
	void Update ()
	{
		//Player is walking and being interpolated to the correct position and rotation.
		if (Step == 1)
		{
			// The fraction of the first distance covered, e.g. 4 units at start and 1 left gives
			// 0.75. Moving away makes it negative, which SmoothStep clamps to 0.
			float percentage = (InitialDist - (On.transform.position - StartingPosition).magnitude) / InitialDist;

			//If the player has reached the destination, we're done walking, let him play our animation!
			if (Cont.Complete)
			{
				// Clearing Cont stops FixedUpdate from driving the walk.
				Cont = null;

				On.GetComponent<Animation>().Play(Clip.name);
				// The state is kept so its normalizedTime can be polled each frame.
				Watching = On.GetComponent<Animation>()[Clip.name];

				Step = 2;
			} else {
				//Assume same destination for rotation lerping.
				On.transform.rotation = Quaternion.Lerp(FromRotation, StartingRotation, Mathf.SmoothStep(0.0f, 1.0f, percentage));

				//Also orient the camera so he is not staring up at the roof as he takes those last few steps.
				if (CM.RedirectY != null)
					CM.RedirectY.transform.localRotation = Quaternion.Lerp(CameraFromRotation, CameraStartingRotation, Mathf.SmoothStep(0.0f, 1.0f, percentage));
			}
		}

		//If we are playing the animation
		if (Step == 2)
		{
			if (Watching != null)
			{
				//Player has finished an animation.
				if (Watching.normalizedTime >= 0.98f)
				{
					// Ends at 98% so the last frames are not waited for.
					Watching = null;
					Running = false;
					Step = 0;
					// Time scale and control are given back on every way out of the animation.
					Time.timeScale = 1.0f;
					ControlSystem.EndControl();
				}

				//The animation stopped playing before reaching its end.
				if (!On.GetComponent<Animation>().isPlaying)
				{
					Watching = null;
					Running = false;
					Step = 0;
					Time.timeScale = 1.0f;
					ControlSystem.EndControl();
				}
			}
		}
	}

	//Take control of the player and walk him to the starting point.
	public override void Interact (Interactor I)
	{
		// CM is used without a null check here and in Update, so On must have a CameraAndMovement.
		CM = On.GetComponent<CameraAndMovement>();
		ControlSystem.StartControl();

		FromPosition = On.transform.position;
		FromRotation = On.transform.rotation;
		if (CM.RedirectY != null)
			CameraFromRotation = CM.RedirectY.transform.localRotation;

		//Estimate how long walking and turning to the start point will take.
		TotalTime = (StartingPosition - FromPosition).magnitude / AnimationWalkSpeed;
		float TurnTime = Mathf.Acos(Quaternion.Dot(FromRotation, StartingRotation)) * Mathf.Rad2Deg;
		TurnTime /= AnimationTurnSpeed;
		if (TurnTime > TotalTime)
			TotalTime = TurnTime;

		Step = 1;

		Cont = new ControlLerp(On);
		Cont.Destination = StartingPosition;
		// Measured again here because Update divides by it for the walk's progress.
		InitialDist = (On.transform.position - StartingPosition).magnitude;

		Running = true;
	}

	//Drive the walking in step with physics.
	void FixedUpdate ()
	{
		// Runs in physics steps; Cont is null once the walk is done.
		if (Cont != null)
			Cont.Update();
	}
}
