/*
 * A UI Text subclass whose Awake only runs the base Text setup.
 */
using UnityEngine;
using UnityEngine.UI;

public class InvisButton : Text {

	protected override void Awake()
	{
		base.Awake();
		
	}

}
