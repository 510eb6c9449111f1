using UnityEngine;
using System.Collections.Generic;

// Binding of a part of a model to an ARDI asset: the identity it takes and which of the
// model's own property names map to which ARDI property.
public class AssetBindingDetail : MonoBehaviour 
{
	public string NewIdentity;
	public List<PropertyBinding> PropBindings = new List<PropertyBinding>();

	[System.Serializable]
	public class PropertyBinding
	{
		public string FromName;
		public string ToName;
		/// <summary>
		/// ARDI property id. LoadObjectBindings never stores 0 here, because it skips those
		/// bindings.
		/// </summary>
		public int ARDIPropID;
	}
}
