using UnityEngine;

/// <summary>
/// Both Unity callbacks are empty, so this component does nothing.
/// </summary>
public class SmoothAnimationStart : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}	
	
	// Update is called once per frame
	void Update ()
	{
	}
}
