/*
 * Shows the VRUI object once the hand has a controller and hides it when this component is
 * disabled; a touchpad press only logs the axis.
 */
using UnityEngine;
using Valve.VR;

public class VRMenu : MonoBehaviour {
	public Valve.VR.InteractionSystem.Hand Hand;
	public VRUI UI;

	// Use this for initialization
	void Start () {
	}
	void OnDisable()
	{
        UI.gameObject.SetActive(false);
    }

	// Update is called once per frame
	void Update ()
    {
		var Controller = Hand.controller;
		if (Controller == null)
			return;

		if (Controller != null)
		{
			UI.gameObject.SetActive(true);
        }
		if(Controller.GetPressDown(EVRButtonId.k_EButton_Axis0 ))
        {
			var axis = Controller.GetAxis(EVRButtonId.k_EButton_Axis0);
			Debug.Log(axis);
        }
	}
}
