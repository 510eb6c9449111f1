/*
 * Advances a playback fraction, Perc, between 0 and 1 each frame from Speed and the animation's
 * total time. It then pushes that fraction to every applier bound in Start through a
 * LanimationApplication. With Loop set, the fraction wraps to the opposite end; otherwise playback
 * stops at whichever end it reached.
 */
using UnityEngine;

public class Laminator : MonoBehaviour
{
	public Lamination anim;
	private Lamination Anim;
	public float Perc;
	private float LastPerc;

	public float Speed;
	private float LastSpeed;

	public bool Loop;
	private LanimationApplication Applies;
	private float InternalSpeed = 0.0f;

	void Start()
	{
		Applies = new LanimationApplication();
		anim.Apply(gameObject, ref Applies);
		Applies.Animate(Perc);
	}

	void Update()
	{
		if(anim == null)
		{
			return;
		}
		if(float.IsNaN(Perc))
		{
			return;
		}
		if(LastSpeed != Speed)
		{
			LastSpeed = Speed;
			// Converts Speed into a fraction per second: Speed 1 with TotalTime 4 gives 0.25, a
			// full pass in 4 seconds.
			InternalSpeed = Speed / anim.TotalTime;
		}
		if(InternalSpeed != 0.0f)
		{
			Perc += (InternalSpeed * Time.deltaTime);
		}
		if(Perc > 1.0f)
		{
			Perc = 1.0f;
			if(Loop)
			{
				Perc = 0;
			}
			else
			{
				// Only a speed pointing past this end is zeroed, so a reverse speed set afterwards
				// still plays.
				if(InternalSpeed > 0)
				{
					InternalSpeed = 0;
				}
				if(Speed > 0)
				{
					Speed = 0;
				}
			}
		}
		if(Perc < 0)
		{
			Perc = 0;
			if(Loop)
			{
				Perc = 1.0f;
			}
			else
			{
				if(InternalSpeed < 0)
				{
					InternalSpeed = 0;
				}
				if(Speed < 0)
				{
					Speed = 0;
				}
			}
		}
	
		// Skips re-applying when the fraction did not change this frame.
		if (Perc != LastPerc)
		{
			Applies.Animate(Perc);
			LastPerc = Perc;
		}
	}
}
