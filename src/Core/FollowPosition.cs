/*
 * Each frame puts this object at a target's position plus Offset and, if Rotation is set, at the
 * target's rotation pre-multiplied by ROffset; Apply does this at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class FollowPosition : MonoBehaviour 
{
	public Transform ToFollow;
	public bool Rotation = false;
	public Vector3 Offset = Vector3.zero;
	public Vector3 ROffset = Vector3.zero;

	void Start() 
	{

	}
	public void Apply()
	{
		Update();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (ToFollow == null)
		{
			return;
		}
		transform.position = ToFollow.position + Offset;
		if (Rotation)
		{
			transform.rotation = Quaternion.Euler(ROffset) * ToFollow.rotation;
		}
	}
}
