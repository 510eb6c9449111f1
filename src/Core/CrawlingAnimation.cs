/*
 * Moves an object along its local z axis in proportion to falls in a shared numeric property.
 * Start subscribes to the property and an optional phase property, applies an estimated retraction
 * offset, finds a backward-linked neighbour and calls Prepare to set the first baseline. Update
 * retries a missing subscription and rebaselines after any outside move. Every translation here
 * writes CurrentPosition back, so only moves made elsewhere count as resets.
 */
using UnityEngine;
using UnityEngine.AI;

public class CrawlingAnimation : MonoBehaviour, ISharedPropertyUser
{
	public string PropertyName = string.Empty;
	public string IPhaseProperty = string.Empty;
	public float EstOffset = 700; // How far away do we think the retracted position is.  Not applied if another component has applied an offset.
	public float Multiplier = 0.001f; // How much is 1 unit of change per 'metre'
	public int PhaseOverride = -1;
	public bool Inverted = true;

	SharedVariable Var;
	SharedVariable PhaseProp;
	Vector3 CurrentPosition = Vector3.zero;
	Vector3 InitialPosition = Vector3.zero;
	float LastValue = 0;
	float ResetTime = 0;
	string NeighbourRelationship = "Sequence";
	MotionPhase Phase = MotionPhase.walking;
	CrawlingConstraints Constraints = null;
	float ExPoint = 0;

	public GameObject Neighbour = null;

	enum MotionPhase
	{
		walking,
		retracting
	}

	public void PropertyUpdated()
	{
		if (Var == null)
		{
			return;
		}

		// -9999 marks an unusable reading; it can become the baseline but never moves the object.
		float Value = -9999;

		if (Var.Value == "^") // This is how we identify things that will (not now) be OOS
		{
			Value = -9999;
		}
		else
		{
			Value = Var.AsFloat;
			if (Inverted)
			{
				Value = Var.Maximum - Value;
			}
			if (Value < 0)
			{
				Value = 0;
			}
		}

		// An outside move of the transform makes the current value the new baseline, and no
		// movement is applied for the rest of this frame.
		if (transform.position != CurrentPosition)
		{
			if (gameObject.name == "Roof Support #10")
			{
				Debug.Log("Object Repositioned @ " + Time.time + " with value " + Value);
			}
			CurrentPosition = transform.position;
			ResetTime = Time.time;
			LastValue = Value;
		}

		if (ResetTime == Time.time)
		{
			if (gameObject.name == "Roof Support #10")
			{
				Debug.Log("OOS Value Update");
			}
			LastValue = Value;
			return;
		}

		if (Value == -9999)
		{
			return;
		}

		if (LastValue == -9999)
		{
			LastValue = Value;
			return;
		}

		// Diff equals the raw change either way, so only a falling raw value moves the object;
		// inverted with Maximum 100, raw 40 to 30 gives Value 60 to 70, Diff -10, and a +0.01
		// local z step at Multiplier 0.001.
		float Diff = Value - LastValue;

		if (Inverted)
		{
			Diff = -Diff;
		}

		if (Diff < 0)
		{
			transform.Translate(new Vector3(0, 0, -(Diff * Multiplier)));
			CurrentPosition = transform.position;
		}
		
		LastValue = Value;
	}

	void Prepare()
	{
		if (Var == null)
		{
			return;
		}
		// ExPoint sits 20% into the range from Minimum, or from Maximum when inverted: 20 or 80
		// for a range of 0 to 100.
		ExPoint = Var.Minimum + ((Var.Maximum - Var.Minimum) * 0.2f);

		if (Inverted)
		{
			ExPoint = Var.Maximum - ((Var.Maximum - Var.Minimum) * 0.2f);
		}

		PropertyUpdated(); // Just to sync up our initial states
	}

	public void ForceForward(float Diff)
	{
		transform.Translate(new Vector3(0, 0, -(Diff * Multiplier)));
		CurrentPosition = transform.position;
	}
	
	// Use this for initialization
	void Start () 
	{
		Var = InteractionSystem.Depend(gameObject,this,PropertyName);
		if (IPhaseProperty != string.Empty)
		{
			PhaseProp = InteractionSystem.Depend(gameObject,this,IPhaseProperty);
		}

		if (PhaseProp != null)
		{
			// Phase "1" starts the object at its estimated retracted spot, 700 × 0.001 = 0.7 back
			// along local z by default.
			if (PhaseProp.Value == "1")
			{
				transform.Translate(new Vector3(0, 0, -(EstOffset * Multiplier)));
				CurrentPosition = transform.position;
			}
		}

		if (NeighbourRelationship != string.Empty)
		{
			RelatedTo[] RTs = GetComponentsInChildren<RelatedTo>();
			
			foreach (RelatedTo RT in RTs)
			{
				// Without a break, the last matching backward link among the children wins.
				if (RT.Relationship == NeighbourRelationship && RT.Forwards == false)
				{
					Neighbour = RT.Target;
				}
			}
		}

		InitialPosition = gameObject.transform.position; // Used to prevent drift and report tampering
		Prepare(); // Get VAR & First change applied
	}

	public Vector3 GetPosition()
	{
		if (Var != null)
		{
			return Var.gameObject.transform.position;
		}
		return Vector3.zero;
	}

	CrawlingConstraints GetBaseCrawlingAsset(CrawlingAnimation A)
	{
		CrawlingAnimation Base = A;
		CrawlingAnimation Here = A;
		while (Base != null)
		{
			RelatedTo[] RTs = Base.GetComponentsInChildren<RelatedTo>();
			Base = null;
			foreach (RelatedTo RT in RTs)
			{
				if (RT.Relationship == NeighbourRelationship && RT.Forwards == false)
				{
					Base = RT.Target.GetComponent<CrawlingAnimation>();
					if (Base != null)
					{
						Here = Base;
					}
					break;
				}
			}
		}

		return null;
	}

	// Update is called once per frame
	void Update () 
	{
		if (Var == null)
		{
			Var = InteractionSystem.Depend(gameObject,this,PropertyName);
			Prepare(); // Get VAR & First change applied
		}

		if (transform.position != CurrentPosition)
		{
			PropertyUpdated();
			CurrentPosition = transform.position;
		}
	}
}
