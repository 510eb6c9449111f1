/*
 * Turns TargetLight's Light on while the main camera's collider is inside this trigger, and off
 * again when it leaves.
 */
using UnityEngine;

public class TorchHit : MonoBehaviour {

public GameObject TargetLight;

void OnTriggerEnter (Collider Other)
{
if (Other.gameObject==Camera.main.gameObject) 
	{
	TargetLight.GetComponent<Light>().enabled=true;
	}
}

void OnTriggerExit (Collider Other)
{
if (Other.gameObject==Camera.main.gameObject) 
	{
	TargetLight.GetComponent<Light>().enabled=false;
	}
}
}
