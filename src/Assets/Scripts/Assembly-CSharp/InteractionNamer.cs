/*
 * Component that holds a Name string and has no behaviour of its own.
 */
using UnityEngine;

public class InteractionNamer : MonoBehaviour
{
	public string Name;
}
