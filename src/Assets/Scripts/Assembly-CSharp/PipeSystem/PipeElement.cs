using UnityEngine;
using System;
using System.Xml.Serialization;

namespace PipeSystem {
	[Serializable]
	/// <summary>
	/// A definition of a given object in a pipeline.
	/// </summary>
	public class PipeElement {
		/// <summary>
		/// The actual object itself.
		/// </summary>
        public GameObject Element;
		/// <summary>
		/// The children of the given object in a pipeline.
		/// </summary>
		public PipeElement[] Children;
		[HideInInspector]
		/// <summary>
		/// The parent element.
		/// </summary>
		public PipeElement Parent = null;
	}
}
