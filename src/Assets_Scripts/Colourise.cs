/*
 * Applies the configured colour to this renderer's material shader property once, at start.
 */
using UnityEngine;

public class Colourise : MonoBehaviour {
	
	
	public Color Colour;
	public string ShaderProperty = "_Color";
	
	void Start () {
		
		GetComponent<Renderer>().material.SetColor(ShaderProperty, Colour);
		
	}
}
