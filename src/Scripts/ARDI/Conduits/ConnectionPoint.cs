/*
 * Describes a named attachment point on an object. Its serializable detail holds position, normal
 * and size, which default to origin, up and unit size, or are copied from a GameObject's local
 * position, up direction and local scale.
 */
using System;
using UnityEngine;

public class ConnectionPoint : MonoBehaviour {
	public string Name;
	public PointInfo Detail;
	
	[Serializable]
	public class PointInfo {
		
		public Vector3 Position;
		public Vector3 Base;
		public Vector3 Normal;
		public Vector3 Size;
		
		public PointInfo()
		{
			Position = Vector3.zero;
			Normal = Vector3.up;
			Size = Vector3.one;
		}
		public PointInfo(Vector3 P, Vector3 N, Vector3 S)
		{
			Position = P;
			Normal = N;
			Size = S;
		}
		public PointInfo(GameObject G)
		{
			Position = G.transform.localPosition;
			Normal = G.transform.up;
			Size = G.transform.localScale;
			
		}
	}
}
