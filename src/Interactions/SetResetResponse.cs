/*
 * Polls every frame as a two-state latch: while unset it waits for OnSetVariable to read
 * OnSetValue and writes SetValue, then waits for the reset pair and writes ResetValue.
 */
using UnityEngine;


/** Sets a variable and only resets it when another variable is set
 * 
 */
public class SetResetResponse : MonoBehaviour
{
	public string VariableName;
	public string SetValue = string.Empty;
	public string ResetValue = string.Empty;
	public string OnSetVariable = string.Empty;
	public string OnSetValue = string.Empty;
	public string OnResetVariable = string.Empty;
	public string OnResetValue = string.Empty;
	bool IsSet = false;

	void Update ()
    {

		if (IsSet)
		{
			// While set, only the reset pair is checked, so repeated set signals write nothing.
			if (InteractionSystem.GetValue(OnResetVariable) == OnResetValue)
			{
				InteractionSystem.SetValue(VariableName, ResetValue);
				IsSet = false;
			}
		}
		else
		{
			if (InteractionSystem.GetValue(OnSetVariable) == OnSetValue)
			{
				InteractionSystem.SetValue(VariableName, SetValue);
				IsSet = true;
			}
		}
    }
}
