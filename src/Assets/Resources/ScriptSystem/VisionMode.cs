/*
 * Base component whose empty Apply and Unapply hooks are left for derived effects to override.
 */
using UnityEngine;


public class VisionModeEffect : MonoBehaviour
{
public virtual void Apply()
	{}
	
public virtual void Unapply()
	{}
}
