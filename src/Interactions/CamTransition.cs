/*
 * Moves Camera1 smoothly over two seconds between its own pose and Camera2's pose, then swaps
 * which camera, parent object and control method is active. Toggle records the start and end poses
 * and the start time. Update eases Camera1 along that path each frame and does the swap when the
 * time runs out. Escaped reverses or cancels the move and releases any UI lock taken by Lock.
 * SecondCamera holds which side is active, and a StartTime of -1 means no move is under way.
 */
using UnityEngine;
using System;

public class CamTransition : MonoBehaviour, EscapableAction
{
	public GameObject Camera1 = null;
	public GameObject Camera2 = null;
	public bool SecondCamera = false;
	public GameObject[] EnableWhenFirstPerson;
	GameObject Mobile = null;

	Vector3 FromPosition;
	Vector3 ToPosition;
	Quaternion FromRotation;
	Quaternion ToRotation;

	/// <summary>
	/// Set by Lock so that Escaped releases the UI lock only once.
	/// </summary>
	bool Locked = false;

	/// <summary>
	/// -1 is the idle sentinel; Toggle opens a window of two seconds.
	/// </summary>
	float StartTime = -1.0f, EndTime = -1.0f;
	// Update is called once per frame
	void Update ()
	{
		if (StartTime == -1)
			return;

		// Fraction of the window elapsed; e.g. 0.5 s into the 2 s window gives 0.25, which
		// SmoothStep eases to 0.15625.
		float Perc = (Time.time - StartTime) / (EndTime - StartTime);

		if(Perc > 1.0f)
		{
			if (SecondCamera == false)
			{
				Camera2.active = true;
				Camera1.active = false;
				SecondCamera = true;
				StartTime = -1.0f;

				if (Camera2.transform.parent != null)
				{
					Camera2.transform.parent.gameObject.active = true;
				}
				if (Camera1.transform.parent != null)
				{
					Camera1.transform.parent.gameObject.active = false;
				}


				
				// Camera1 goes back to its starting pose, so the reverse move later reads that
				// pose as its target.
				Mobile.transform.position = FromPosition;
				Mobile.transform.rotation = FromRotation;

				ControlSystem.ActiveControlMethod(Camera2.transform.parent.GetComponent<CameraAndMovement>());
				ControlSystem.Tare();

				if (EnableWhenFirstPerson != null)
				{
					foreach (var O in EnableWhenFirstPerson)
					{
						if (O.GetComponent<Renderer>() != null)
						{
							O.GetComponent<Renderer>().enabled = true;
						}
					}
				}

			}
			else
			{
				
				SecondCamera = false;
				StartTime = -1.0f;

				// Toggle already re-enabled Camera1 and its control when the reverse move began;
				// the control is set again here once the move ends.
				ControlSystem.ActiveControlMethod(Camera1.transform.parent.GetComponent<OrbitalCamera>());
			}
		}
		else
		{
			Mobile.transform.position = Vector3.Lerp(FromPosition, ToPosition, Mathf.SmoothStep(0.0f, 1.0f, Perc));
			Mobile.transform.rotation = Quaternion.Slerp(FromRotation, ToRotation, Mathf.SmoothStep(0.0f, 1.0f, Perc));
		}
	}

	public void Lock()
	{
		ControlSystem.LockUI(this.gameObject);
		Locked = true;
	}

	public void Toggle()
	{
		if (SecondCamera == false)
		{
			Mobile = Camera1;
			FromRotation = Camera1.transform.rotation;
			ToRotation = Camera2.transform.rotation;
			FromPosition = Camera1.transform.position;
			ToPosition = Camera2.transform.position;

			Escapable.AddEscapable(this, true);
		}
		else
		{
			// On the way back Camera1 is switched on at once and placed at Camera2's pose, then
			// flies back to its own pose.
			Mobile = Camera1;
			FromRotation = Camera2.transform.rotation;
			ToRotation = Camera1.transform.rotation;
			FromPosition = Camera2.transform.position;
			ToPosition = Camera1.transform.position;

			Camera1.active = true;
			Camera2.active = false;

			if (EnableWhenFirstPerson != null)
			{
				foreach (var O in EnableWhenFirstPerson)
				{
					if (O.GetComponent<Renderer>() != null)
					{
						O.GetComponent<Renderer>().enabled = false;
					}
				}
			}

			if (Camera2.transform.parent != null)
			{
				Camera2.transform.parent.gameObject.active = false;
			}
			if (Camera1.transform.parent != null)
			{
				Camera1.transform.parent.gameObject.active = true;
			}

			Camera1.transform.position = FromPosition;
			Camera1.transform.rotation = FromRotation;

			ControlSystem.ActiveControlMethod(Camera1.transform.parent.GetComponent<OrbitalCamera>());
		}

		StartTime = Time.time;
		EndTime = Time.time + 2;
	}

	/// <summary>
	/// Sets the active flag on G and, recursively, on each of its descendants.
	/// </summary>
	void SetActive(GameObject G, bool Mode)
    {
        G.active = Mode;
        for (int i = 0; i < G.transform.childCount; i++)
        {
            SetActive(G.transform.GetChild(i).gameObject, Mode);
        }
    }

	public void Escaped()
	{
		Escapable.RemoveEscapable(this);
		if (SecondCamera)
		{
			// Leaving the second camera runs the reverse move; a failure is raised as an alert
			// instead of propagating.
			try
			{
				Toggle();
			}
			catch (Exception E)
			{
				AlarmManager.AddAlert("Failed To Toggle Camera: " + E.Message);
			}
		}
		else if (StartTime != -1.0f)
		{
			// Cancelling a move that has not yet reached Camera2 snaps Camera1 back to where it
			// started.
			StartTime = -1.0f;
			Mobile.transform.position = FromPosition;
			Mobile.transform.rotation = FromRotation;
		}

		if (Locked)
		{
			ControlSystem.UnlockUI(this.gameObject);
			Locked = false;
		}
	}
}
