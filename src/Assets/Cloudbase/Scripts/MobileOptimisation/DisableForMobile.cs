/*
 * A component that keeps an inspector-set array of behaviour name strings.
 */
using UnityEngine;

public class DisableForMobile : MonoBehaviour
{
    public string[] Behaviours;
    
	void Start ()
    {
	
	}
}
