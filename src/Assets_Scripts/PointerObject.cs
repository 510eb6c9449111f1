/*
 * Holds label data that the pointer overlay shows for a related object.
 */
using UnityEngine;


public class PointerObject : MonoBehaviour
{
	public string Name = string.Empty;
	public string Desc = string.Empty;
	public string ID = string.Empty;
	public Color Colour = Color.white;
	public Vector3 Offset = Vector3.zero;
}
