/*
 * Scrolls the main texture vertically; f wraps at 1 so the offset stays in range.
 */
using UnityEngine;

public class YTextureSlide : MonoBehaviour 
{
	private float f = 0.0f;
	public float Speed = 1f;
	
	
	
	void Update()
	{
		f = f+Time.deltaTime*Speed;
		f= f%1f;
		GetComponent<Renderer>().material.SetTextureOffset("_MainTex",new Vector2(0,-f));
	}
}
