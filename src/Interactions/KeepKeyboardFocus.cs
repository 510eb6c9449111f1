/*
 * Every frame marks keyboard input as consumed in the core ControlSystem.
 */
using UnityEngine;


public class KeepKeyboardFocus : MonoBehaviour
{
	ControlSystem IS;

	private void Update()
	{
		if (IS == null)
		{
			IS = DataCore.GetCore().GetComponent<ControlSystem>();
		}

		IS.Consumed = ControlSystem.ConsumeType.keyboard;
	}
}
