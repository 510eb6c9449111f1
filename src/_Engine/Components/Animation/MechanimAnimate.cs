/*
 * Turns Percentage (0 to 100) into a normalized time in StateName and jumps ToOperate there, with
 * Reverse mirroring it. Work is redone only when Percentage changes.
 */
using UnityEngine;

public class MechanimAnimate : MonoBehaviour {
	public string StateName;
	public int Layer = 0;
	public bool Reverse = false;
	public Animator ToOperate;
	private Animator Anm;
	public float Percentage = 0f;
	private int FrameDelay = 0;
	private SharedVariable Prop;
	private float Last = 0f;
	// Use this for initialization
	void Start () {
		Anm = gameObject.GetComponent<Animator>();
		PropertyUpdated();
	}
	
	// Update is called once per frame
	public void Update () {
		if (FrameDelay > 0) {
			FrameDelay -= 1;
		}
		if (Percentage != Last) {
			PropertyUpdated();
			Last = Percentage;
		}
	}
	
	public void PropertyUpdated () {
		// A NaN percentage leaves the animator where it is.
		if (float.IsNaN (Percentage) == true) { return; }
		float V = Percentage / 100f;
		if (Reverse) {
			V = 1f - V;
		}
		ToOperate.Play (this.StateName, -1, V);
		FrameDelay = 3;
	}
}
