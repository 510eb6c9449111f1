/*
 * Each frame, moves this object to Offset in ConnectedTo's local space and sets its rotation to
 * ConnectedTo's rotation times ROffset; Apply runs this immediately.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectAssets : MonoBehaviour 
{
	public Transform ConnectedTo;
	public Vector3 Offset = Vector3.zero;
	public Vector3 ROffset = Vector3.zero;
	public Vector3 BaseOffset = Vector3.zero;

	void Start () 
	{
	}

	public void Apply()
	{
		Update();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (ConnectedTo != null)
		{
			transform.position = ConnectedTo.transform.localToWorldMatrix.MultiplyPoint(Offset);
			transform.rotation = ConnectedTo.transform.rotation * Quaternion.Euler(ROffset);
		}
	}
}
