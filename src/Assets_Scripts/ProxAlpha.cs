/*
 * Each frame, fades this object and all its descendants by their distance from the main camera. It
 * writes alpha into the _LineColor shader colour and turns renderers off once alpha reaches zero.
 */
using UnityEngine;

public class ProxAlpha : MonoBehaviour {

	private float Alpha = 0.0f;
	public float Min = 1.0f;	//Min rang to fade out
	public float Max = 2.0f;	//Max rang to fade out
	
	void Update() {
		
		float d = (transform.position-Camera.main.transform.position).magnitude;
		d -= Min;
		
		if (d < 0) {
			d = 0;
		}
		
		// Alpha is 1 up to Min; with Min 1 and Max 2, a distance of 1.5 gives 0.5, and past Max
		// alpha goes negative.
		float a = 1.0f - d/(Max - Min);
		
		Alpha = a;
		
		UpdateChildren(gameObject);
		
	}
	
	private void UpdateChildren(GameObject G) {
		if (G.GetComponent<Renderer>() != null) {
			if (Alpha > 0) {
				G.GetComponent<Renderer>().enabled = true;
			} else {
				G.GetComponent<Renderer>().enabled = false;
			}
			
			Color D = G.GetComponent<Renderer>().material.GetColor("_LineColor");
			G.GetComponent<Renderer>().material.SetColor("_LineColor", new Color(D.r, D.g, D.b, Alpha));
		}
		
		for (int I = 0 ; I < G.transform.childCount; I++) {
			UpdateChildren(G.transform.GetChild(I).gameObject);
		}
	}
}
