using UnityEngine;

public class SuperpipeSample : MonoBehaviour {
	
	/// <summary>
	/// Have different pipes, which can be toggled between (this is for a hotspot object)
	/// </summary>
	
	public Superpipe Electrical;
	public Superpipe LowVoltage;
	
	public GameObject Chiller;
	public GameObject Conveyor;
	public GameObject Aircon;
	
	// Update is called once per frame
	void Update () {
	
	}
}
