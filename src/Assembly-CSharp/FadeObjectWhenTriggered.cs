/*
 * Drives the Target's tint alpha from a two-second timer started in Start. When a collider whose
 * hierarchy holds the main camera enters the trigger, a fresh timer runs down from full, and the
 * Target is destroyed once that timer reports low.
 */
using System;
using UnityEngine;

[Serializable]
public class FadeObjectWhenTriggered : MonoBehaviour
{
	private void Start()
	{
		this.Tmr = new LinearTimer(2f);
		this.Tmr.Start();
	}

	private void Update()
	{
		if (this.Tmr != null)
		{
			this.Tmr.Update();
			// Alpha equals the timer's percentage, so 0.5 gives a half-transparent white tint.
			// Target must have a Renderer.
			this.Target.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(1f, 1f, 1f, this.Tmr.Percentage));
			if (this.Tmr.State == Timer.TimerState.low)
			{
				UnityEngine.Object.Destroy(this.Target);
				this.Tmr = null;
				if (this.Navigator != null)
				{
					this.Navigator.Name = "Show Route To...";
				}
			}
			else if (this.Tmr.State == Timer.TimerState.high)
			{
				// Dropping the timer stops Update from rewriting the colour, so the last alpha
				// stays.
				this.Tmr = null;
			}
		}
	}

	/// <summary>
	/// Depth-first search that returns true if GO or any descendant is the main camera's object.
	/// </summary>
	private bool ObjectContainsCamera(GameObject GO)
	{
		if (GO == Camera.main.gameObject)
		{
			return true;
		}
		if (GO.transform.childCount > 0)
		{
			for (int i = 0; i < GO.transform.childCount; i++)
			{
				bool flag = this.ObjectContainsCamera(GO.transform.GetChild(i).gameObject);
				if (flag)
				{
					return true;
				}
			}
		}
		return false;
	}

	private void OnTriggerEnter(Collider Other)
	{
		if (this.ObjectContainsCamera(Other.gameObject))
		{
			this.Tmr = new LinearTimer(2f);
			// Starting at 1 and going down makes the fade-out begin fully opaque.
			this.Tmr.Percentage = 1f;
			this.Tmr.Downwards();
		}
	}

	public FindObjectViaNav Navigator;

	public GameObject Target;

	private LinearTimer Tmr;
}
