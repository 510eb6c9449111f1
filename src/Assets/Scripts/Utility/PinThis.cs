/*
 * Button target that adds or removes a PinList row for its property; Code is the key RemovePin
 * matches.
 */
using UnityEngine;
using UnityEngine.UI;

public class PinThis : MonoBehaviour 
{
    public string Code = string.Empty;
    public string PropertyName = string.Empty;
    public string Format = string.Empty;
    public string ARDIID = string.Empty;

	public void PinProperty () 
	{
        PinList.AddPin(PropertyName, Code, Format, ARDIID);
	}
    public void UnpinProperty()
    {
        PinList.RemovePin(Code);
    }
}
