using UnityEngine;

//A component on DataCore that computes extra properties for an asset.
public interface IVirtualProperty
{
	/// <summary>
	/// Returns the extra properties computed for G; ARDIID is passed through as given.
	/// </summary>
	VProp[] GetVProperty(GameObject G, int ARDIID);
}
