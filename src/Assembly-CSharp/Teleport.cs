/*
 * Fades a full-screen texture in over a one-second timer. At full it moves the camera 2 units
 * above a navmesh point near Dest, steps back if that point is too close, faces Dest, resets the
 * camera controller and fades out. The component removes itself once the fade reaches low.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

[Serializable]
public class Teleport : MonoBehaviour
{
	private void Start()
	{
		this.Porting = new LinearTimer(1f);
		this.Porting.Start();
	}

	private void OnGUI()
	{
		GUI.color = new Color(1f, 1f, 1f, this.Porting.Percentage);
		GUI.DrawTexture(new Rect(0f, 0f, (float)Screen.width, (float)Screen.height), this.Tex);
		GUI.color = Color.white;
	}

	private void Update()
	{
		this.Porting.Update();
		if (this.Porting.State == Timer.TimerState.high)
		{
			NavMeshHit navMeshHit;
			if (NavMesh.SamplePosition(this.Dest.transform.position, out navMeshHit, 8f, 1))
			{
				Camera.main.transform.position = new Vector3(navMeshHit.position.x, navMeshHit.position.y + 2f, navMeshHit.position.z);
				// A point 1 unit from Dest gives num 2.5, which pushes it 2.5 further out, to 3.5
				// units away. The new spot is used only if a navmesh point lies within 1 unit of
				// it.
				if ((navMeshHit.position - this.Dest.transform.position).magnitude < 3f)
				{
					Vector3 vector = new Vector3(navMeshHit.position.x, navMeshHit.position.y, navMeshHit.position.z);
					Vector3 vector2 = new Vector3(this.Dest.transform.position.x, navMeshHit.position.y, this.Dest.transform.position.z);
					float magnitude = (vector - vector2).magnitude;
					float num = 2.5f / magnitude;
					vector += (vector - vector2) * num;
					// At zero distance num is infinite, so the magnitude test keeps that case from
					// being used.
					if (magnitude > 0f && NavMesh.SamplePosition(vector, out navMeshHit, 1f, 1))
					{
						Camera.main.transform.position = new Vector3(navMeshHit.position.x, navMeshHit.position.y + 2f, navMeshHit.position.z);
					}
				}
				Camera.main.transform.LookAt(this.Dest.transform);
			}
			Camera.main.GetComponent<CameraAndMovement>().Tare();
			// Reversing the timer here keeps the high branch from running again.
			this.Porting.Downwards();
		}
		if (this.Porting.State == Timer.TimerState.low)
		{
			UnityEngine.Object.Destroy(this);
		}
	}

	private LinearTimer Porting;

	public Texture2D Tex;

	public GameObject Dest;
}
