/*
 * Creates sphere markers for every element of a superpipe hierarchy when the component is enabled,
 * and destroys them when it is disabled. Elements are gathered breadth-first from the pipe's base
 * element. Each element then gets a kinematic sphere on the Editor layer, parented to it.
 * ControlPointLinks maps each sphere back to its element.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PipeSystem {
	public class PipeEditor : MonoBehaviour {
		/// <summary>
		/// The material displayed for control points.
		/// </summary>
		public Material CPMaterial;
		/// <summary>
		/// The material displayed for the primary control point.
		/// </summary>
		public Material PrimaryCPMaterial;
		/// <summary>
		/// The material displayed for selected control points.
		/// </summary>
		public Material SelectedCPMaterial;
		/// <summary>
		/// The material displayed on the pipeline.
		/// </summary>
		public Material PipeMaterial;
		
		/// <summary>
		/// The CP mesh.
		/// </summary>
		public Mesh CPMesh;
		public PipeSystem_Superpipe Pipe;
		
		private MeshCollider MC;
		
		private List<PipeSystem_SuperpipeElement> ControlPoints = new List<PipeSystem_SuperpipeElement>();
		/// <summary>
		/// The control point links.
		/// </summary>
		public Dictionary<GameObject, PipeSystem_SuperpipeElement> ControlPointLinks = new Dictionary<GameObject, PipeSystem_SuperpipeElement>();
		
		/// <summary>
		/// Clears the control points.
		/// </summary>
		public void ClearControlPoints(){
			// Unity defers Destroy to the end of the frame, so the spheres still exist until then;
			// both collections are emptied here regardless.
			foreach(KeyValuePair<GameObject, PipeSystem_SuperpipeElement> KVP in ControlPointLinks) {
				Destroy(KVP.Key);
			}
			
			if(MC != null) {
				Destroy(MC);
			}
			
			ControlPoints.Clear();
			ControlPointLinks.Clear();
		}
		
		/// <summary>
		/// Regenerates the control points.
		/// </summary>
		public void RegenerateControlPoints() {
			ClearControlPoints();
			
			if(Pipe == null)
				return;
			
			List<PipeSystem_SuperpipeElement> ProcessStack = new List<PipeSystem_SuperpipeElement>();
			
			ProcessStack.Add(Pipe.SuperBaseElement);
			// The list works as a queue: its head is removed only after the head's children are
			// appended. This gives breadth-first order, so the base element comes first and is
			// numbered 1.
			while(ProcessStack.Count > 0) {
				PipeSystem_SuperpipeElement output = ProcessStack[0];
				ControlPoints.Add(output);
				if(output.Children != null) {
					foreach(GameObject child in output.Children) {
						PipeSystem_SuperpipeElement element2 = child.GetComponent<PipeSystem_SuperpipeElement>();
						// Children without a PipeSystem_SuperpipeElement component are skipped,
						// and so are all of their descendants.
						if(element2 != null) {
							ProcessStack.Add(element2);
						}
					}
				}
				ProcessStack.RemoveAt(0);
			}
			
			int i = 0;
			foreach(PipeSystem_SuperpipeElement PSE in ControlPoints) {
				GameObject cp = GameObject.CreatePrimitive(PrimitiveType.Sphere);
				cp.name = "Pipe Control Point " + (++i);
				cp.layer = LayerMask.NameToLayer("Editor");
				cp.transform.SetParent(PSE.transform);
				cp.transform.position = PSE.transform.position;
				// A unit sphere has a diameter of 1, so an element with radius 0.5 gets a marker 2
				// units across.
				cp.transform.localScale = PSE.Radius * 4f * (Vector3.one);
				
				cp.AddComponent<Rigidbody>().isKinematic = true;
				
				ControlPointLinks.Add(cp,PSE);
				if(PSE.gameObject.GetComponent<PipeSystem_Superpipe>() != null) {
					cp.GetComponent<MeshRenderer>().material = PrimaryCPMaterial;
				}
				else {
					cp.GetComponent<MeshRenderer>().material = CPMaterial;
				}
				
				if(CPMesh != null) {
					// Only the visible mesh is replaced; the SphereCollider added by
					// CreatePrimitive stays.
					cp.GetComponent<MeshFilter>().sharedMesh = CPMesh;
				}
			}
		}
		
		private void OnEnable() {
			RegenerateControlPoints();
		}
		
		private void OnDisable() {
			// The collections are left as they are here; re-enabling calls
			// RegenerateControlPoints, which clears them first.
			foreach(KeyValuePair<GameObject, PipeSystem_SuperpipeElement> KVP in ControlPointLinks) {
				Destroy(KVP.Key);
			}
			
			if(MC != null) {
				Destroy(MC);
			}
		}
	}
}
