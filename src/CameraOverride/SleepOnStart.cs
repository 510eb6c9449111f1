/*
 * At Start, hides this object and its active children by disabling every Renderer that
 * GetComponentsInChildren returns.
 */
using UnityEngine;

public class SleepOnStart : MonoBehaviour
{
    // Use this for initialization
    void  Start ()
	{
		Shush(this.gameObject,false);
	}
	
	void  Shush (GameObject G,bool Dir)
	{
		Renderer[] Rends = G.GetComponentsInChildren<Renderer>();
		
		foreach (Renderer R in Rends)
		{
			R.enabled = false;
		}
	}
}
