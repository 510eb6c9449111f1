using UnityEngine;

public class GoOrbital : MonoBehaviour
{
	public GameObject OrbitalCam;
	
    // Use this for initialization
    void  Start ()
	{
	
	}

    // Update is called once per frame
    void  Update ()
	{
		if (Input.GetKeyDown(KeyCode.Space))
		{
			if (GetComponent<Camera>().enabled)
			{
				GetComponent<Camera>().enabled = false;
				OrbitalCam.active = true;
			}
		}

	}
}
