/*
 * Marks one node of a pipe's path tree: Children lists the next nodes, and Radius sizes the ring
 * there. When its position or rotation changes, it sets the owning pipe's UpdateNeeded, so the
 * pipe rebuilds on its next Update.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PipeSystem {
	public class PipeSystem_SuperpipeElement : MonoBehaviour {
		public PipeSystem_Superpipe Pipe = null;
		private Vector3 LastPosition;
		private Quaternion LastRotation;
		public float Radius = 1;
		public int ControlPointIndex = 0;
		public Identity ConnectedAssetID = null;
		public List<GameObject> Children = null;

		void Start() {
			LastPosition = this.transform.position;
			LastRotation = this.transform.rotation;
		}

		void Update() {
			if (LastPosition != transform.position || LastRotation != transform.rotation) {
				Pipe.UpdateNeeded = true;
				LastPosition = this.transform.position;
				LastRotation = transform.rotation;
			}
		}
	}
}
