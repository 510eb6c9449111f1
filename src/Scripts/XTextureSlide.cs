/*
 * Scrolls the main texture left, wrapping f at 1: one full cycle per second at Speed 1.
 */
using UnityEngine;

public class XTextureSlide : MonoBehaviour
{
	private float f = 0.0f;
	float Speed = 1f;
	
	void Update()
	{
		f = f+Time.deltaTime*Speed;
		f = f%1f;
		GetComponent<Renderer>().material.SetTextureOffset("_MainTex",new Vector2(-f,0));
	}
}
